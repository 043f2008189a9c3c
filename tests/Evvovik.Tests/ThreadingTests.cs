/*
 * Covers the threading helpers: a periodic task that survives a throwing run and halts on Stop, a
 * process starter loop, and turning a cancellation token into a task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evvovik.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public async Task PeriodicTaskGoesOnAfterAFailingRunAndStopsOnStop()
        {
            var runs = 0;
            var factory = new PeriodicTaskFactory(NullLogger.Instance, new ThreadingUtility());
            var task = factory.Create(TimeSpan.FromMilliseconds(10), () =>
            {
                // The second run throws, so reaching four runs proves that later runs still happen
                // after a failure.
                if (Interlocked.Increment(ref runs) == 2)
                {
                    throw new InvalidOperationException("failing run");
                }
            });

            task.Start();
            Assert.True(task.IsRunning);
            // Polls every 10 ms and gives up after about five seconds.
            for (var i = 0; i < 500 && Volatile.Read(ref runs) < 4; i++)
            {
                await Task.Delay(10);
            }

            Assert.True(Volatile.Read(ref runs) >= 4);
            Assert.True((await Task.WhenAny(task.Stop(), Task.Delay(5000))).IsCompletedSuccessfully);
            Assert.False(task.IsRunning);
            // The run count taken at stop must not grow during the next 100 ms.
            var stoppedAt = Volatile.Read(ref runs);
            await Task.Delay(100);
            Assert.Equal(stoppedAt, Volatile.Read(ref runs));
        }

        [Fact]
        public void ProcessStarterCallsAgainUntilTheCallbackSaysExit()
        {
            var calls = 0;
            // The callback returns true on its third call, which ends Start; the token source
            // argument is unused here.
            new ProcessStarter().Start(cts => ++calls == 3);
            Assert.Equal(3, calls);
        }

        [Fact]
        public async Task TokenTaskCompletesOnlyOnceCancelled()
        {
            var cts = new CancellationTokenSource();
            var task = cts.Token.ToTask();
            await Task.Delay(50);
            Assert.False(task.IsCompleted);
            cts.Cancel();
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(1000)));
        }
    }
}
