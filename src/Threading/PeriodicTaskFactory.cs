/*
 * Creates PeriodicTask instances that share the factory's logger and threading utility, accepting
 * plain, token-taking or async actions. Each created task still has to be started by its caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Evvovik.Threading
{
    /// <summary>
    ///     Factory for <see cref="PeriodicTask" />.
    /// </summary>
    public class PeriodicTaskFactory : IPeriodicTaskFactory
    {
        private readonly ILogger _logger;
        private readonly IThreadingUtility _threadingUtility;

        /// <summary>
        ///     Creates a new instance of <see cref="PeriodicTaskFactory" />.
        /// </summary>
        /// <param name="logger">
        ///     A logger.
        /// </param>
        /// <param name="threadingUtility">
        ///     A <see cref="IThreadingUtility" />.
        /// </param>
        public PeriodicTaskFactory(ILogger logger, IThreadingUtility threadingUtility)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _threadingUtility = threadingUtility ?? throw new ArgumentNullException(nameof(threadingUtility));
        }

        /// <inheritdoc />
        public IPeriodicTask Create(TimeSpan interval, Action action)
        {
            // The token is dropped, so a parameterless action cannot observe cancellation; a stop
            // then takes effect only between runs.
            return new PeriodicTask(_logger, _threadingUtility, interval, token => action.Invoke());
        }

        /// <inheritdoc />
        public IPeriodicTask Create(TimeSpan interval, Action<CancellationToken> action)
        {
            // PeriodicTask wraps this synchronous token-taking action into one that returns an
            // already completed task.
            return new PeriodicTask(_logger, _threadingUtility, interval, action);
        }

        /// <inheritdoc />
        public IPeriodicTask Create(TimeSpan interval, Func<CancellationToken, Task> action)
        {
            // Async actions are awaited by the loop, so the awaited work counts toward the
            // measured run time subtracted from the interval.
            return new PeriodicTask(_logger, _threadingUtility, interval, action);
        }
    }
}
