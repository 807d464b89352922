/*
 * Forwards each value, error and completion to a copy of the subscriber list taken under the lock,
 * so observers run outside the lock and may subscribe or unsubscribe during a call. Such a change
 * takes effect from the next call: an observer removed mid-call still gets the current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYTERIA.Rx
{
	/// <summary>
	/// Hands each value to the observers subscribed at that moment; disposing a subscription removes it.
	/// </summary>
	public class ObserverCollector<T> : IObservable<T>, IObserver<T>
	{
		readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

		public IDisposable Subscribe(IObserver<T> observer)
		{
			lock (_observers)
				_observers.Add(observer);
			return System.Reactive.Disposables.Disposable.Create(() => {
				lock (_observers)
					_observers.Remove(observer);
			});
		}

		List<IObserver<T>> snapshot()
		{
			lock (_observers)
				return _observers.ToList();
		}

		public void OnNext(T value)
		{
			snapshot().ForEach(o => o.OnNext(value));
		}

		public void OnError(Exception error)
		{
			snapshot().ForEach(o => o.OnError(error));
		}

		public void OnCompleted()
		{
			snapshot().ForEach(o => o.OnCompleted());
		}
	}
}
