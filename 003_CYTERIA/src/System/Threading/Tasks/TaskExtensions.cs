/*
 * Attaches a continuation that runs on the synchronization context current at the time of the
 * call, such as a UI thread. With no current context, FromCurrentSynchronizationContext throws
 * InvalidOperationException.
 */
using System;
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    public static class TaskExtensions
    {
        #region ContinueOnCurrentThread

        public static Task ContinueOnCurrentThread(this Task task, Action<Task> callback)
        {
            var continuation = task.ContinueWith(t => callback(t), TaskScheduler.FromCurrentSynchronizationContext());
            return continuation;
        }

        public static Task<T> ContinueOnCurrentThread<T>(this Task<T> task, Func<Task<T>, T> callback)
        {
            // The callback receives the finished task, and its return value becomes the result of
            // the returned task.
            var continuation = task.ContinueWith(t => callback(t), TaskScheduler.FromCurrentSynchronizationContext());
            return continuation;
        }

        #endregion
    }
}
