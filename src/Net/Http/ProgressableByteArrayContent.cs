using System.IO;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Represents a progress enabled content upload with byte array payload.
    /// </summary>
    public class ProgressableByteArrayContent : ProgressableStreamContent
    {
        /// <summary>
        /// The array is wrapped in a stream of its own, so the base class reads it from position
        /// zero and reports progress against its full length.
        /// </summary>
        public ProgressableByteArrayContent(byte[] content, IProgressableContentWatcher progressWatcher, int? bufferSize = default(int?))
            : base(CreateStreamFromContent(content), progressWatcher, bufferSize)
        {
        }

        private static Stream CreateStreamFromContent(byte[] contentBuffer)
        {
            // The stream is built over the caller's array, so changing the array before or during
            // the upload changes the bytes sent.
            return new MemoryStream(contentBuffer);
        }
    }
}
