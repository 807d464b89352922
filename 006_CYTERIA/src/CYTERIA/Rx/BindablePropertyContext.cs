/*
 * Keeps a per-instance table of typed bindable values keyed by type name plus property name, and
 * lets property wrappers use the caller's member name as the key. SetProp creates an entry on
 * first write and raises PropertyChanged; GetProp only reads. The static constructor runs Init,
 * which picks a TaskScheduler once per process and decides whether bindable work is tied to the
 * thread that first used the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace CYTERIA.Rx
{
	public class BindablePropertyContext : IDisposable, INotifyPropertyChanged
	{
		public static bool ExecuteBindableInMainThread = true;
		/// <summary>
		/// Captured during type initialization, so this is the id of whichever thread first touches
		/// this class.
		/// </summary>
		public static int MainThreadID = Thread.CurrentThread.ManagedThreadId;
		static BindablePropertyContext ()
		{
			Init ();
		}

		bool disposed = false;
		SortedDictionary<string,BindableProperty> _bindDict = new SortedDictionary<string, BindableProperty>();

		public BindablePropertyContext() 
		{

		}

		public static void Init()
		{
			if (BindablePropertyContext.MainScheduler == null) {
				InitializeContext ();
			}
		}
			
		public static bool ShouldExecuteInCurrentThread (TaskScheduler propScheduler)
		{
			// The result depends only on the flag and the calling thread: it is true only while
			// the flag is set and the caller is the thread stored in MainThreadID.
			return ExecuteBindableInMainThread && MainThreadID == Thread.CurrentThread.ManagedThreadId;
		}

		public static TaskScheduler MainScheduler { get; private set;}

		public static void InitializeContext(TaskScheduler scheduler = null)
		{

			// A supplied scheduler wins and turns off main-thread execution. Otherwise, if the
			// thread has no SynchronizationContext, a plain one is installed so that
			// FromCurrentSynchronizationContext below does not throw, and main-thread execution is
			// also turned off.
			if (scheduler != null) 
			{
				ExecuteBindableInMainThread = false;
			}

			// If there is no SynchronizationContext
			else if (SynchronizationContext.Current == null)
			{
				// If the user does not pass a TaskScheduler that may interact w/ the main thread
				SynchronizationContext.SetSynchronizationContext (new SynchronizationContext());
				ExecuteBindableInMainThread = false;
			}

			BindablePropertyContext.MainScheduler = scheduler ?? TaskScheduler.FromCurrentSynchronizationContext ();
		}			

		~BindablePropertyContext()
		{
			Dispose (false);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged ([CallerMemberName] string property = null)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged (this, new PropertyChangedEventArgs (property));
		}	

		public virtual void Dispose(bool disposing) {
			if (!disposed) 
			{
				disposed = true;

				// Each stored property is disposed before the table is cleared and dropped.
				_bindDict.Values.ToList().ForEach((bp) => 
				{
					bp.Dispose();
				});

				_bindDict.Clear ();
				_bindDict = null;
			}
		}

		public void Dispose() {
			Dispose (true);
			//Tell the Garbage Collector not to call the finalizer
			GC.SuppressFinalize(this);
		}

		public void SetProp<T>(T value, [CallerMemberName] string propname = "") 
		{
			// Creates the entry with value as its initial value when it is absent, then assigns
			// Value either way; PropertyChanged is raised on every call.
			var propref = AsBindable<T>(propname, value);

			propref.Value = value;
			RaisePropertyChanged (propname);
		}

		public T GetProp<T>([CallerMemberName] string propname = "")
		{
			T result = default(T);
			// Uses the same key scheme as AsBindable: for example, GetProp<int>("Count") looks up
			// "Int32_Count". A missing key yields default(T) without creating an entry.
			string hash = string.Format ("{0}_{1}", typeof(T).Name, propname);

			if(_bindDict.ContainsKey(hash))
			{
				result = (_bindDict[hash] as BindableProperty<T>).Value;
			}

			return result;
		}				

		public BindableProperty<T> AsBindable<T>(string propname, T initialValue = default(T))
		{
			//get hash key for bind dictionary property lookups
			string hashKey = string.Format("{0}_{1}", typeof(T).Name, propname);

			// The key combines type name and property name, so the same name used with two types
			// gives two separate entries.
			if (!_bindDict.ContainsKey (hashKey)) {
				_bindDict.Add (hashKey, new BindableProperty<T> (initialValue, null));
			}

			return (BindableProperty<T>)_bindDict [hashKey];
		}		

		public T get<T>([CallerMemberName] string propname = "")
		{
			return GetProp<T> (propname);
		}

		public void set<T>(T value, [CallerMemberName] string propname = "")
		{
			SetProp (value, propname);
		}

		public EventHandler BindProperty<T>(string propname, System.Linq.Expressions.Expression<Func<T>> predicate)
		{
			return AsBindable<T> (propname).Bind (predicate);
		}

	}
}
