/*
 * Turns one raising of a named event into an awaitable task, using reflection to find the event
 * and unsubscribe from it.
 */
using System.Threading.Tasks;
using System;

namespace System
{
	public static partial class SystemExtensions
	{
		/// <summary>
		/// Both overloads ignore their argument and never invoke it.
		/// </summary>
		public static void PreserveEventHandler<TSource, TEvengArgs> (Action<TSource, EventHandler<TEvengArgs>> hookevent)
		{
		}

		public static void PreserveEventHandler<TSource> (Action<TSource, EventHandler> hookevent)
		{
		}

		public static Task<T> GetEventAsync<T> (this object eventSource, string eventName)
			where T : EventArgs
		{
			var tcs = new TaskCompletionSource<T> ();
			var eventSourceType = eventSource.GetType ();
			// The name must match a public event on the runtime type; otherwise ev is null and
			// subscribing throws.
			var ev = eventSourceType.GetEvent (eventName);
			EventHandler<T> handler = null;
			// The handler is declared before it is assigned so the lambda can refer to itself. It
			// unsubscribes before completing, so only the first raise completes the task.
			handler = new EventHandler<T> ((sender, e) => {
				ev.RemoveEventHandler (eventSource, handler);
				tcs.SetResult (e);
			});
			ev.AddEventHandler (eventSource, handler);
			return tcs.Task;
		}

		public static Task GetEventAsync (this object eventSource, string eventName)
		{
			var tcs = new TaskCompletionSource<bool> ();
			var eventSourceType = eventSource.GetType ();
			var ev = eventSourceType.GetEvent (eventName);
			EventHandler handler = null;
			handler = new EventHandler ((sender, e) => {
				ev.RemoveEventHandler (eventSource, handler);
				tcs.SetResult (true);
			});
			ev.AddEventHandler (eventSource, handler);
			return tcs.Task;
		}

		public static Task<T> GetEventAsync<T> (this object eventSource, string eventName, Action<EventHandler<T>> hookevent)
			where T : EventArgs
		{
			var tcs = new TaskCompletionSource<T> ();
			var eventSourceType = eventSource.GetType ();
			var ev = eventSourceType.GetEvent (eventName);
			EventHandler<T> handler = null;
			handler = new EventHandler<T> ((sender, e) => {
				ev.RemoveEventHandler (eventSource, handler);
				tcs.SetResult (e);
			});
			// The caller does the subscribing here, but removal still goes through the event found
			// by name.
			hookevent (handler);
			return tcs.Task;
		}

		public static class ReflectionUtility
		{
			public static string GetPropertyName<T> (System.Linq.Expressions.Expression<Func<T>> expression)
			{
				// For () => obj.Count this gives "Count"; a body that is not a member access
				// leaves null and throws.
				return (((System.Linq.Expressions.LambdaExpression)expression).Body as System.Linq.Expressions.MemberExpression).Member.Name;
			}
		}

	}
}
