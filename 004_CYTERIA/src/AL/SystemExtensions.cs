using System;
using Android.OS;
using System.Threading.Tasks;
using Android.Content;
using Android.App;
using Android.Runtime;

namespace CYTERIA.AL
{  
    static class SystemExtensions
    {
        /// <summary>
        /// This method needs to be called when an event handlers are registered in components
        /// that are compiled by the linker (if it is on). Should be marked as [Preserve(AllMembers=true)]
        /// otherwise event handler code might be missing by the linker
        /// </summary>
        /// <typeparam name="TEvengArgs"></typeparam>
        /// <param name="hookevent"></param>
        public static void PreserveEventHandler<TSource, TEvengArgs>(Action<TSource, EventHandler<TEvengArgs>> hookevent)
        {

        }

        /// <summary>
        /// This method needs to be called when an event handlers are registered in components
        /// that are compiled by the linker (if it is on). Should be marked as [Preserve(AllMembers=true)]
        /// otherwise event handler code might be missing by the linker
        /// </summary>
        /// <param name="hookevent"></param>
        public static void PreserveEventHandler<TSource>(Action<TSource, EventHandler> hookevent)
        {

        }

        /// <summary>
        /// Extension method to convert an event into an awaitable call
        /// </summary>
        public static Task<T> GetEventAsync<T>(this object eventSource, string eventName) where T : EventArgs
        {
            // Each call waits for a single raise of the event. The handler detaches itself before
            // completing the task.
            var tcs = new TaskCompletionSource<T>();

            var source = eventSource;
            var type = source.GetType();

            // The event is looked up by name through reflection. A name that does not exist gives
            // null, and the next step fails.
            var ev = type.GetEvent(eventName);

            EventHandler<T> handler = null;
            handler = (sender, e) =>
            {
                ev.RemoveEventHandler(source, handler);
                // SetResult runs on the thread that raised the event, so continuations may run
                // there synchronously.
                tcs.SetResult(e);
            };

            ev.AddEventHandler(source, handler);

            return tcs.Task;
        }


        /// <summary>
        /// Awaitable event call for handler with EventArgs signature
        /// </summary>
        public static Task GetEventAsync(this object eventSource, string eventName)
        {
            var tcs = new TaskCompletionSource<bool>();

            var source = eventSource;
            var type = source.GetType();

            var ev = type.GetEvent(eventName);

            EventHandler handler = null;
            handler = (sender, e) =>
            {
                ev.RemoveEventHandler(source, handler);
                tcs.SetResult(true);
            };

            ev.AddEventHandler(source, handler);

            return tcs.Task;
        }
        /// <summary>
        /// Converts a method which hooks up an event handler into an async method. The user can specify a function to which will be passed the event handler to be attached to the C# event.
        /// </summary>
        public static Task<T> GetEventAsync<T>(this object eventSource, string eventName, Action<EventHandler<T>> hookevent) where T : EventArgs
        {
            var tcs = new TaskCompletionSource<T>();

            var source = eventSource;
            var type = source.GetType();

            var ev = type.GetEvent(eventName);

            EventHandler<T> handler = null;

            handler = (sender, e) =>
            {
                ev.RemoveEventHandler(source, handler);
                tcs.SetResult(e);
            };

            // The caller attaches the handler itself, for example s => button.Click += s, which
            // avoids reflection when adding it. Removal still uses the event found by name.
            hookevent(handler);

            return tcs.Task;
        }

        public static class ReflectionUtility
        {
            public static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T>> expression)
            {
                // The expression body must be a member access such as () => Foo. Any other shape
                // makes this cast throw.
                System.Linq.Expressions.MemberExpression body = (System.Linq.Expressions.MemberExpression)expression.Body;
                return body.Member.Name;
            }

        }

    }
}
