namespace Evvovik
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides extension methods for the <see cref="CancellationToken"/> type.
    /// </summary>
    public static class CancellationTokenExtensions
    {
        /// <summary>
        /// Creates a task that is completed if the cancellation token is canceled.
        /// </summary>
        /// <param name="token">The token to create the task for.</param>
        /// <returns>Returns a task which completes at the time the cancellation token gets canceled.</returns>
        public static Task ToTask(this CancellationToken token)
        {
            // The task has no result of its own; the object type argument is never read. If the
            // token is already canceled, Register runs the callback at once, so the task completes
            // immediately.
            var tcs = new TaskCompletionSource<object>();
            // Passing the source as state avoids a closure. The registration is never disposed,
            // and a token that cannot be canceled yields a task that never completes.
            token.Register(s => ((TaskCompletionSource<object>)s).SetResult(null), tcs);
            return tcs.Task;
        }
    }
}
