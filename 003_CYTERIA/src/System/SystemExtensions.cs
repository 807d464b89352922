/*
 * Awaiter<T> turns one raise of an event into a Task. It converts implicitly to EventHandler<T>,
 * so it can be subscribed to an event, and the raise completes Task with the event's argument.
 * Awaiter is the variant for EventArgs. The Dispatch overloads call a public instance method by
 * name through reflection. They take zero to three arguments and return false when no method with
 * matching parameter types exists.
 */
using System;
using System.Threading.Tasks;

namespace System
{
    public class Awaiter<T>
    {
        private System.Threading.Tasks.TaskCompletionSource<T> _completionSource = new System.Threading.Tasks.TaskCompletionSource<T>();

        public Awaiter()
        {
            eventHandler = new System.EventHandler<T>((s, e) =>
            {
                // SetResult can succeed only once, so a second raise of the event makes this
                // handler throw InvalidOperationException.
                _completionSource.SetResult(e);
            });
        }

        private EventHandler<T> eventHandler;
        /// <summary>
        /// The same delegate instance is returned on every conversion, so unsubscribing with the
        /// awaiter removes the handler that subscribing added.
        /// </summary>
        public static implicit operator EventHandler<T>(Awaiter<T> awaiter)
        {
            return awaiter.eventHandler;
        }
        public Task<T> Task
        {
            get
            {
                return _completionSource.Task;
            }
        }
    }

    public class Awaiter : Awaiter<EventArgs>
    { }


    public static partial class SystemExtensions
    {
        public static bool Dispatch<T>(this T obj, string methodName) where T : class
        {
            // The lookup uses the runtime type, so public methods declared on a derived class are
            // found. A null obj throws here.
            Type objType = obj.GetType();
            // An empty type array restricts the lookup to a public method with no parameters.
            System.Reflection.MethodInfo method = objType.GetMethod(methodName, new Type[] { });
            if (method != null)
            {
                method.Invoke((object)obj, new object[] { });
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Dispatch<T, P1>(this T obj, string methodName, P1 param1) where T : class
        {
            Type objType = obj.GetType();
            // Parameter types come from the generic argument, not from the value passed: a string
            // passed as object searches for a method taking object, so a method taking string is
            // not found and false is returned.
            System.Reflection.MethodInfo method = objType.GetMethod(methodName, new Type[] { typeof(P1) });
            if (method != null)
            {
                // The method's return value is discarded. An exception thrown by the method
                // reaches the caller wrapped in TargetInvocationException.
                method.Invoke((object)obj, new object[] { param1 });
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Dispatch<T, P1, P2>(this T obj, string methodName, P1 param1, P2 param2) where T : class
        {
            Type objType = obj.GetType();
            System.Reflection.MethodInfo method = objType.GetMethod(methodName, new Type[] { typeof(P1), typeof(P2) });
            if (method != null)
            {
                method.Invoke((object)obj, new object[] { param1, param2 });
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Dispatch<T, P1, P2, P3>(this T obj, string methodName, P1 param1, P2 param2, P3 param3) where T : class
        {
            Type objType = obj.GetType();
            System.Reflection.MethodInfo method = objType.GetMethod(methodName, new Type[] { typeof(P1), typeof(P2), typeof(P3) });
            if (method != null)
            {
                method.Invoke((object)obj, new object[] { param1, param2, param3 });
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
