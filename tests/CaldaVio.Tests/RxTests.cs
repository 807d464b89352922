/*
 * Tests for the Rx helpers. The first checks that a computed bindable re-evaluates from the
 * bindable it reads and pushes each new value both to a bound property and to its observers. The
 * second checks that a weak action with two targets still runs when both targets survive a forced
 * collection. The third checks that a change raised through a derived model reaches handlers
 * attached to the event its base declares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CYTERIA.Rx;
using Xunit;

namespace CaldaVio.Tests
{
	/// <summary>The framework's weak wrappers, computed bindables and change events.</summary>
	public class RxTests
	{
		/// <summary>
		/// Plain settable property, used only as the target of the Bind expression.
		/// </summary>
		public class Label { public string Text { get; set; } }

		[Fact]
		public void AComputedPropertyFollowsItsBindablesIntoItsBindingAndObservers ()
		{
			var first = new BindableProperty<string> ("a", TaskScheduler.Default);
			var computed = new BindableComputedProperty<string> (() => first.Value + "!", TaskScheduler.Default);
			var label = new Label ();
			computed.Bind (() => label.Text);
			// Bind writes the current computed value at once, before any source change.
			Assert.Equal ("a!", label.Text);
			var seen = new List<string> ();
			computed.AsObservable ().Subscribe (new Observer (seen));
			first.Value = "b";
			first.Value = "c";
			Assert.Equal ("c!", label.Text);
			// Only the two changes appear: subscribing does not replay the initial "a!", and no
			// completion marker was added.
			Assert.Equal (new[] { "b!", "c!" }, seen);
		}

		sealed class Observer : IObserver<string>
		{
			readonly List<string> _seen;
			public Observer (List<string> seen) { _seen = seen; }
			public void OnNext (string value) => _seen.Add (value);
			public void OnError (Exception error) { }
			/// <summary>
			/// A completion would add this marker to the list and break the exact sequence compared
			/// in the test.
			/// </summary>
			public void OnCompleted () => _seen.Add ("completed");
		}

		[Fact]
		public void AWeakActionOnTwoLiveObjectsRunsAfterACollection ()
		{
			var a = new object ();
			var b = new object ();
			var calls = 0;
			var action = new WeakReferenceAction<object, object, int> (a, b, (x, y, n) => calls += n);
			// The collection runs before Invoke so the action must still reach its targets
			// afterwards; the KeepAlive calls below keep a and b reachable until after Invoke.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			action.Invoke (1);
			Assert.Equal (1, calls);
			GC.KeepAlive (a);
			GC.KeepAlive (b);
		}

		class BaseModel : INotifyPropertyChanged { public event PropertyChangedEventHandler PropertyChanged; }
		/// <summary>
		/// RaisePropertyChanged is called on Model while the PropertyChanged event is declared on
		/// BaseModel.
		/// </summary>
		class Model : BaseModel { public void Change () => this.RaisePropertyChanged ("Name"); }

		[Fact]
		public void AChangeRaisedInADerivedModelReachesTheBaseEventsHandlers ()
		{
			var model = new Model ();
			string changed = null;
			model.PropertyChanged += (s, e) => changed = e.PropertyName;
			model.Change ();
			Assert.Equal ("Name", changed);
		}
	}
}
