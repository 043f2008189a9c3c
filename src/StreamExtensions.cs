namespace Evvovik
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides extension methods for the <see cref="Stream"/> type.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads all bytes asynchronously until the end of the stream reached.
        /// </summary>
        /// <param name="stream">The stream to read the bytes from.</param>
        /// <param name="cancellationToken">A cancellation token which allows to cancel the operation.</param>
        /// <returns>Returns all bytes of the given stream.</returns>
        public static async Task<byte[]> ReadAllBytes(this Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // The buffer grows to the full stream length, so very large streams are held entirely
            // in memory.
            using (var memoryStream = new MemoryStream())
            {
                // Copying starts at the stream's current position, not its beginning. 81920 bytes
                // stays just under the large object heap threshold. Cancellation ends the copy and
                // discards the partial data.
                await stream.CopyToAsync(memoryStream, 81920 /*copied from previous CopyTo(Stream)*/, cancellationToken);
                return memoryStream.ToArray();
            }
        }
    }
}
