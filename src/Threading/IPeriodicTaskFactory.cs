/*
 * A disposable task built with an interval and an action, which is started explicitly and stopped
 * through an awaitable Stop. The factory accepts a plain action, a cancellable action or an
 * asynchronous one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Threading
{
    public interface IPeriodicTask : IDisposable
    {
        bool IsRunning { get; }

        void Start();

        Task Stop();
    }

    public interface IPeriodicTaskFactory
    {
        IPeriodicTask Create(TimeSpan interval, Action<CancellationToken> action);
        IPeriodicTask Create(TimeSpan interval, Func<CancellationToken, Task> action);
        IPeriodicTask Create(TimeSpan interval, Action action);
    }
}
