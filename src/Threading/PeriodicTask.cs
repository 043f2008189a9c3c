using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Thinktecture.Diagnostics;

namespace Evvovik.Threading
{
    /// <summary>
    /// Runs an action repeatedly on a background task, waiting after each run for whatever is left
    /// of the interval. A run that takes longer than the interval is followed straight away by the
    /// next one, and runs never overlap.
    /// </summary>
    public class PeriodicTask : IPeriodicTask, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IThreadingUtility _threadingUtility;
        private readonly TimeSpan _interval;
        private readonly Func<CancellationToken, Task> _action;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _taskFinishedCancellationToken;
        private bool _isDisposed;

        /// <summary>
        /// True from Start until Stop or Dispose. It does not show whether the background loop has
        /// actually ended.
        /// </summary>
        public bool IsRunning => _cancellationTokenSource != null;

        /// <summary>
        ///     Creates a new instance of <see cref="PeriodicTask" />.
        /// </summary>
        /// <param name="logger">
        ///     A <see cref="ILogger" />.
        /// </param>
        /// <param name="threadingUtility">
        ///     A <see cref="IThreadingUtility" />.
        /// </param>
        /// <param name="interval">
        ///     <see cref="TimeSpan" /> of how often the action is performed.
        /// </param>
        /// <param name="action">
        ///     An <see cref="Action" />.
        /// </param>
        public PeriodicTask(ILogger logger, IThreadingUtility threadingUtility, TimeSpan interval, Action<CancellationToken> action)
            : this(logger, threadingUtility, interval, WrapAction(action))
        {
        }

        /// <summary>
        ///     Creates a new instance of <see cref="PeriodicTask" />.
        /// </summary>
        /// <param name="logger">
        ///     A <see cref="ILogger" />.
        /// </param>
        /// <param name="threadingUtility">
        ///     A <see cref="IThreadingUtility" />.
        /// </param>
        /// <param name="interval">
        ///     <see cref="TimeSpan" /> of how often the action is performed.
        /// </param>
        /// <param name="action">
        ///     An <see langword="async" />-<see cref="Action" />.
        /// </param>
        public PeriodicTask(ILogger logger, IThreadingUtility threadingUtility, TimeSpan interval, Func<CancellationToken, Task> action)
        {
            if (interval.Ticks <= 0)
            {
                throw new ArgumentException("Interval must be bigger than 0.", nameof(interval));
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _threadingUtility = threadingUtility ?? throw new ArgumentNullException(nameof(threadingUtility));
            _interval = interval;
            _action = action ?? throw new ArgumentNullException(nameof(action));
            // A token that is already cancelled, so Stop before any run completes its task at once
            // instead of waiting for ever.
            _taskFinishedCancellationToken = new CancellationToken(true);
        }

        /// <summary>
        /// Lets the synchronous overload share the async loop. Exceptions from the action are
        /// thrown inside the delegate and are logged by the loop like async failures.
        /// </summary>
        private static Func<CancellationToken, Task> WrapAction(Action<CancellationToken> action)
        {
            return token =>
                {
                    action.Invoke(token);

                    return Task.CompletedTask;
                };
        }

        /// <summary>
        ///     Start executing task.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///     Object has been disposed.
        /// </exception>
        public void Start()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(PeriodicTask));
            }

            // Calling Start again while running does nothing; a second loop is never started.
            if (_cancellationTokenSource != null)
            {
                return;
            }

            // Each start gets its own source and captures its token locally, so a later Start
            // after Stop cannot revive this loop.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                _threadingUtility.StartTask(
                    async () =>
                        {
                            var taskFinishedCancellationTokenSource = new CancellationTokenSource();
                            // Set inside the task, so a Stop that arrives before the task body
                            // runs still sees the earlier, already cancelled token and returns at
                            // once.
                            _taskFinishedCancellationToken = taskFinishedCancellationTokenSource.Token;

                            try
                            {
                                while (!cancellationToken.IsCancellationRequested)
                                {
                                    var sw = _threadingUtility.StartStopwatch();
                                    try
                                    {
                                        await _action.Invoke(cancellationToken);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing run is only logged; the loop keeps going at
                                        // the next interval.
                                        _logger.LogError(ex, "Error during execution of a periodic action.");
                                    }

                                    sw.Stop();

                                    // For example, with a 10 s interval and a 3 s run it waits
                                    // 7 s; a 12 s run gives -2 s and no wait.
                                    var remainingDelay = _interval - sw.Elapsed;
                                    if (remainingDelay.Ticks > 0 && !cancellationToken.IsCancellationRequested)
                                    {
                                        // Cancellation makes this throw, which ends the loop
                                        // through the finally block and so signals Stop.
                                        _threadingUtility.Delay(remainingDelay, cancellationToken).Wait(cancellationToken);
                                    }
                                }
                            }
                            finally
                            {
                                // Cancelling this token is what completes the task returned by
                                // Stop.
                                taskFinishedCancellationTokenSource.Cancel();
                                taskFinishedCancellationTokenSource.Dispose();
                            }
                        },
                    cancellationToken);
            }
            catch (Exception)
            {
                // If the task could not be scheduled, Stop must not wait on a token that will
                // never be cancelled.
                _taskFinishedCancellationToken = new CancellationToken(true);
                throw;
            }
        }

        /// <summary>
        ///     Stop the task.
        /// </summary>
        /// <returns>
        ///     A <see cref="Task" />.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        ///     Object has been disposed.
        /// </exception>
        public Task Stop()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(PeriodicTask));
            }

            if (_cancellationTokenSource == null)
            {
                return Task.FromResult(0);
            }

            return StopInternal();
        }

        /// <summary>
        /// Does not wait for the loop; the returned task completes once the loop's finally block
        /// has run.
        /// </summary>
        private Task StopInternal()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            return _taskFinishedCancellationToken.ToTask();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Waits at most 10 s for the loop to finish. After that the instance counts as
            // disposed even if the action is still running.
            StopInternal().Wait(TimeSpan.FromSeconds(10));

            _isDisposed = true;
        }
    }
}
