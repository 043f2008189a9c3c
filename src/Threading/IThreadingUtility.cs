/*
 * Task and timing operations behind one interface: starting work, fetching a result produced
 * synchronously or asynchronously, delaying, waiting for or combining tasks, and starting a
 * Thinktecture stopwatch, with cancellation tokens on the starting, waiting and delaying calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Thinktecture.Diagnostics;

namespace Evvovik.Threading
{
    public interface IThreadingUtility
    {
        Task StartTask(Action action, CancellationToken cancellationToken);

        Task StartTask(Func<Task> action, CancellationToken cancellationToken);

        Task<T> Fetch<T>(Func<T> action, CancellationToken cancellationToken);

        Task<T> Fetch<T>(Func<Task<T>> action, CancellationToken cancellationToken);

        Task Delay(TimeSpan delay, CancellationToken cancellationToken);

        /// <summary>
        /// The overload with millisecondsTimeout adds a time limit to the wait.
        /// </summary>
        void WaitAll(Task[] tasks, CancellationToken cancellationToken);

        void WaitAll(Task[] tasks, int millisecondsTimeout, CancellationToken cancellationToken);

        Task WhenAll(IEnumerable<Task> tasks);

        Task<TResult[]> WhenAll<TResult>(IEnumerable<Task<TResult>> tasks);

        IStopwatch StartStopwatch();
    }
}
