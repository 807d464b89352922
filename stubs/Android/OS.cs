// Stand-in for Android.OS: the main looper (one UI thread with its SynchronizationContext), Handler and Bundle.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper
	{
		static Looper s_main;
		public static Looper MainLooper => s_main ?? (s_main = new Looper ());
		/// <summary>
		/// Any thread other than the UI thread gets null here, because only the main looper exists;
		/// Android gives each thread that prepared a looper its own.
		/// </summary>
		public static Looper MyLooper () => MainLooper.IsCurrentThread ? MainLooper : null;

		readonly object _lock = new object ();
		readonly List<(long due, long seq, Action action)> _queue = new List<(long, long, Action)> ();
		long _seq;
		readonly Thread _thread;
		public DateTime LastActivity { get; private set; } = DateTime.UtcNow;
		public bool Busy { get; private set; }
		/// <summary>Exceptions that reached the looper: on a phone, each would end the app.</summary>
		public List<Exception> Crashes { get; } = new List<Exception> ();
		public SynchronizationContext Context { get; }

		Looper ()
		{
			Context = new LooperContext (this);
			_thread = new Thread (loop) { IsBackground = true, Name = "main" };
			_thread.Start ();
		}

		public bool IsCurrentThread => Thread.CurrentThread == _thread;

		public void Post (Action action, long delayMillis = 0)
		{
			lock (_lock) {
				_queue.Add ((Environment.TickCount64 + delayMillis, _seq++, action));
				_queue.Sort ((a, b) => a.due != b.due ? a.due.CompareTo (b.due) : a.seq.CompareTo (b.seq));
				Monitor.PulseAll (_lock);
			}
		}

		/// <summary>True when nothing is due now and no message ran for the given time.</summary>
		public bool IsIdle (int forMillis)
		{
			lock (_lock) {
				var due = _queue.Count > 0 && _queue [0].due <= Environment.TickCount64 + forMillis;
				return !Busy && !due && (DateTime.UtcNow - LastActivity).TotalMilliseconds >= forMillis;
			}
		}

		void loop ()
		{
			SynchronizationContext.SetSynchronizationContext (Context);
			while (true) {
				Action next = null;
				lock (_lock) {
					while (next == null) {
						var now = Environment.TickCount64;
						if (_queue.Count > 0 && _queue [0].due <= now) {
							next = _queue [0].action;
							_queue.RemoveAt (0);
							Busy = true;
						} else
							Monitor.Wait (_lock, _queue.Count > 0 ? (int)Math.Max (1, _queue [0].due - now) : 1000);
					}
				}
				try {
					next ();
				} catch (Exception e) {
					Crashes.Add (e);
					Console.Error.WriteLine ("E/AndroidRuntime: FATAL EXCEPTION: main " + e);
				} finally {
					LastActivity = DateTime.UtcNow;
					Busy = false;
				}
			}
		}

		/// <summary>Runs the function on the UI thread and waits for its result.</summary>
		public T Invoke<T> (Func<T> func)
		{
			if (IsCurrentThread)
				return func ();
			var done = new ManualResetEventSlim ();
			T result = default (T);
			Exception error = null;
			Post (() => {
				try { result = func (); } catch (Exception e) { error = e; } finally { done.Set (); }
			});
			done.Wait ();
			if (error != null)
				throw new AggregateException (error);
			return result;
		}

		sealed class LooperContext : SynchronizationContext
		{
			readonly Looper _looper;
			public LooperContext (Looper looper) { _looper = looper; }
			public override void Post (SendOrPostCallback d, object state) => _looper.Post (() => d (state));
			public override void Send (SendOrPostCallback d, object state) => _looper.Invoke (() => { d (state); return true; });
			public override SynchronizationContext CreateCopy () => this;
		}
	}

	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// A handler always posts to the main looper, whichever thread creates it, while Android's
		/// constructor without arguments binds to the calling thread's looper.
		/// </summary>
		public Handler () { }
		public bool Post (Action action) { Looper.MainLooper.Post (action); return true; }
		public bool PostDelayed (Action action, long delayMillis) { Looper.MainLooper.Post (action, delayMillis); return true; }
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object> ();
		public Bundle () { }
		public ICollection<string> KeySet () => _values.Keys;
		public bool ContainsKey (string key) => _values.ContainsKey (key);
		public object Get (string key) => _values.TryGetValue (key, out var v) ? v : null;
		public void Put (string key, object value) => _values [key] = value;
		public string GetString (string key) => Get (key) as string;
	}
}
