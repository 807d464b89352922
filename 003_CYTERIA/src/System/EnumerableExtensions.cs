/*
 * Extension methods that run an action over each item of a sequence. ForEach runs it
 * synchronously. One ForEachAsync overload starts every item's task at once. The other lets a
 * shared Semaphore hold at most maxConcurrentOps items running at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static async Task ForEachAsync<T>(
            this IEnumerable<T> source, Func<T, Task> body)
        {
            // The query calls body for each item while WhenAll enumerates it, so all tasks start
            // before any is awaited.
            await Task.WhenAll(from item in source select body(item));
        }
        private static async Task taskItem<T>(Semaphore sem, T item, Func<T, Task> body)
        {
            await Task.Run(() =>
            {
                // This blocks a pool thread until a slot is free. The release in finally frees the
                // slot even when body throws.
                sem.WaitOne();
                try
                {
                    body(item).Wait();
                }
                finally
                {
                    sem.Release();
                }
            });
        }
        public static async Task ForEachAsync<T>(
            this IEnumerable<T> source, int maxConcurrentOps, Func<T, Task> body)
        {
            await Task.Run(() =>
            {
                // Wait keeps the semaphore inside the using scope until every item has finished.
                // The Semaphore constructor throws if maxConcurrentOps is below one.
                using var sem = new Semaphore(maxConcurrentOps, maxConcurrentOps);
                Task.WhenAll(from item in source select taskItem(sem, item, body)).Wait();
            });
        }
    }
}
