/*
 * Passes task scheduling, delays, waits and stopwatches straight to Task and the stopwatch
 * adapter, so PortInfo and PeriodicTask depend only on IThreadingUtility.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Thinktecture.Diagnostics;
using Thinktecture.Diagnostics.Adapters;

namespace Evvovik.Threading
{
    public class ThreadingUtility : IThreadingUtility
    {
        /// <inheritdoc />
        public Task StartTask(Action action, CancellationToken cancellationToken)
        {
            // A token already cancelled before the task starts leaves the action unrun and the
            // task cancelled; the token is not passed into the action itself.
            return Task.Run(action, cancellationToken);
        }

        /// <inheritdoc />
        public Task StartTask(Func<Task> action, CancellationToken cancellationToken)
        {
            // Task.Run unwraps the returned task, so the result completes when the async work
            // finishes, not when it is first started.
            return Task.Run(action, cancellationToken);
        }

        /// <inheritdoc />
        public Task<T> Fetch<T>(Func<T> action, CancellationToken cancellationToken)
        {
            return Task.Run(action, cancellationToken);
        }

        /// <inheritdoc />
        public Task<T> Fetch<T>(Func<Task<T>> action, CancellationToken cancellationToken)
        {
            return Task.Run(action, cancellationToken);
        }

        /// <inheritdoc />
        public Task Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            return Task.Delay(delay, cancellationToken);
        }

        /// <inheritdoc />
        public void WaitAll(Task[] tasks, CancellationToken cancellationToken)
        {
            Task.WaitAll(tasks, cancellationToken);
        }

        /// <inheritdoc />
        public void WaitAll(Task[] tasks, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            Task.WaitAll(tasks, millisecondsTimeout, cancellationToken);
        }

        /// <inheritdoc />
        public Task WhenAll(IEnumerable<Task> tasks)
        {
            return Task.WhenAll(tasks);
        }

        /// <inheritdoc />
        public Task<TResult[]> WhenAll<TResult>(IEnumerable<Task<TResult>> tasks)
        {
            return Task.WhenAll(tasks);
        }

        /// <inheritdoc />
        public IStopwatch StartStopwatch()
        {
            // The stopwatch is returned already running; PeriodicTask stops it after each action
            // to subtract the run time from the interval.
            return StopwatchAdapter.StartNew();
        }
    }
}
