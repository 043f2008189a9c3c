using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Represents a progress enabled content upload with stream payload.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        /// <summary>
        /// The default size of the buffer.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 4096;

        /// <summary>
        /// The content stream.
        /// </summary>
        private readonly Stream _contentStream;

        /// <summary>
        /// Size of the buffer.
        /// </summary>
        private readonly int _bufferSize;

        /// <summary>
        /// The progress watcher.
        /// </summary>
        private readonly IProgressableContentWatcher _progressWatcher;

        /// <summary>
        /// The is content consumed.
        /// </summary>
        private bool _isContentConsumed;

        /// <summary>
        /// Initializes a new instance of <see cref="ProgressableStreamContent"/>.
        /// </summary>
        /// <param name="contentStream">The content to send as a stream.</param>
        /// <param name="progressWatcher">The progress watcher.</param>
        /// <param name="bufferSize">The buffer size.</param>
        public ProgressableStreamContent(Stream contentStream, IProgressableContentWatcher progressWatcher, int? bufferSize = default(int?))
        {
            // Content stream check.
            if (contentStream == null)
            {
                // Fails early, because the stream is first touched only when the content is sent.
                throw new ArgumentNullException(nameof(contentStream));
            }

            // Progress watcher check.
            if (progressWatcher == null)
            {
                throw new ArgumentNullException(nameof(progressWatcher));
            }

            _contentStream = contentStream;
            _progressWatcher = progressWatcher;
            // A null size falls back to 4096 bytes. The value sets how often progress is reported,
            // once per chunk read.
            _bufferSize = bufferSize ?? DEFAULT_BUFFER_SIZE;

            // Derived classes may replace this header, as the JSON content does.
            Headers.Add("Content-Type", "application/x-msdownload");
        }

        /// <summary>
        /// When overridden in a derived class, serializes the content into a stream. Like: <see cref="M:System.Net.Http.HttpContent.SerializeToStreamAsync" />.
        /// </summary>
        /// <param name="stream">The target stream.</param>
        /// <param name="context">Information about the transport.</param>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Prepare content.
            PrepareContent();

            // The copy runs on the thread pool with blocking reads and writes, so watcher events
            // fire off the caller's thread.
            return Task.Run(() =>
            {
                // Read buffer.
                var buffer = new byte[_bufferSize];

                // Total content size.
                var totalUploadSize = _contentStream.Length;

                // Bytes loaded.
                long bytesUploaded = 0;

                // Initialize upload with total size.
                _progressWatcher.InitializeUpload(totalUploadSize);

                // The content stream stays open, so that a later send can rewind it; Dispose
                // disposes it. The loop ends only on a read of zero or less, so each chunk is
                // counted exactly as it was read.
                while (true)
                {
                    // Read content into buffer.
                    var bytesRead = _contentStream.Read(buffer, 0, buffer.Length);

                    // Bytes read from content buffer.
                    if (bytesRead <= 0)
                    {
                        // Progress is reported before each write, so the count runs up to one
                        // buffer ahead of the bytes that actually reached the destination.
                        break;
                    }

                    // Updates bytes uploaded and triggers progress changed instance event.
                    _progressWatcher.UpdateProgress(bytesUploaded += bytesRead);

                    // Write to destination stream.
                    stream.Write(buffer, 0, bytesRead);
                }

                // Set as upload complete.
                _progressWatcher.ChangeState(UploadState.UploadComplete);
            });
        }

        /// <summary>
        /// Prepares the content to be re-sent to remote server.
        /// </summary>
        /// <exception cref="InvalidOperationException">If stream cannot seek and content was consumed or cannot reset to position 0.</exception>
        private void PrepareContent()
        {
            // The first send only marks the content as consumed. Any later send must be able to
            // rewind the stream, or it fails.
            if (_isContentConsumed)
            {
                // A stream that cannot seek cannot be replayed, so a second send is refused here.
                if (_contentStream.CanSeek)
                {
                    // Rewind to the beginning of the stream.
                    _contentStream.Position = 0;
                }
                else
                {
                    // Cannot seek and restore position.
                    throw new InvalidOperationException("ProgressableStreamContent: Http content stream already read.");
                }
            }

            // The stream is marked consumed before the copy starts, so even a failed attempt
            // counts as a read.
            _isContentConsumed = true;
        }

        /// <summary>
        /// Computes the length of the stream. Like: <see cref="M:System.Net.Http.HttpContent.TryComputeLength(System.Int64@)" />.
        /// </summary>
        /// <param name="length">The computed length of the stream.</param>
        /// <returns>True, if the length has been computed; otherwise false.</returns>
        protected override bool TryComputeLength(out long length)
        {
            // Reading Length needs a stream that supports it. For a stream that does not, this
            // throws instead of returning false.
            length = _contentStream.Length;
            return true;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Net.Http.HttpContent" /> and optionally disposes of the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This disposes the caller's stream, so the caller must not reuse it after this
                // content is disposed.
                _contentStream.Dispose();
            }

            // The base class releases its own resources after the content stream has been
            // disposed.
            base.Dispose(disposing);
        }
    }
}
