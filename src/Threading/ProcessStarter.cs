using System;
using System.Threading;

namespace Evvovik.Threading
{
    /// <summary>
    ///     Small helper to start the long running tasks (i.e. console simulators) in the same way.
    /// </summary>
    public class ProcessStarter
    {
        /// <summary>
        ///     Starts (re-)starting and waiting for a task.
        /// </summary>
        /// <param name="processStart">
        ///     1) Task is started
        ///     2) task waits
        ///     3) task is ended
        ///     4) Indicate whether app should close (otherwise this will be called again).
        ///     5) Repeat 1. -> 4.
        /// </param>
        public void Start(Func<CancellationTokenSource, bool> processStart)
        {
            if (processStart == null)
            {
                throw new ArgumentNullException(nameof(processStart));
            }

            var cts = new CancellationTokenSource();
            var exitApp = false;

            // Ctrl+C sets the exit flag and cancels the current run's source. Setting args.Cancel
            // keeps the process alive so the loop can end in an orderly way.
            ConsoleCancelEventHandler onCancelKeyPress = (sender, args) =>
                {
                    exitApp = true;
                    try
                    {
                        // Reads the variable captured in the closure, so it always cancels the
                        // source of the current iteration.
                        cts.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                        // happens when application got closed using the cross
                    }
                    finally
                    {
                        args.Cancel = true;
                    }
                };
            Console.CancelKeyPress += onCancelKeyPress;

            // Calls the callback again until it returns true or Ctrl+C was pressed; the callback
            // is expected to block until its process ends.
            while (!exitApp)
            {
                // A fresh source per run, because a cancelled source cannot be reset.
                cts = new CancellationTokenSource();
                if (processStart(cts))
                {
                    exitApp = true;
                }
            }

            // Once the loop has ended, Ctrl+C ends the process again.
            Console.CancelKeyPress -= onCancelKeyPress;
        }
    }
}
