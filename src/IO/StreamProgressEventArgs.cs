using System;

namespace Evvovik.IO
{
    /// <summary>
    /// A progress event for a stream copy.
    /// </summary>
    /// <seealso cref="EventArgs" />
    public class StreamProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Bytes read since last call of event handler.
        /// </summary>
        public int BytesRead { get; private set; }

        /// <summary>
        /// Size of the stream.
        /// </summary>
        public long StreamLength { get; private set; }

        /// <summary>
        /// Position of the source stream.
        /// </summary>
        public long StreamPosition { get; private set; }

        /// <summary>
        /// The progress in percent.
        /// </summary>
        public double ProgressInPercent { get; private set; }

        /// <summary>
        /// An estimated end date.
        /// </summary>
        public DateTime? EstimatedEndTime { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="StreamProgressEventArgs"/>.
        /// </summary>
        public StreamProgressEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StreamProgressEventArgs"/>.
        /// </summary>
        /// <param name="bytesRead">Bytes read since last call of event handler.</param>
        /// <param name="streamLength">Size of the stream.</param>
        /// <param name="streamPosition">Position of the source stream.</param>
        /// <param name="progressInPercent">The progress in percent.</param>
        /// <param name="estimatedEndTime">An estimated end date.</param>
        public StreamProgressEventArgs(
            int bytesRead,
            long streamLength,
            long streamPosition,
            double progressInPercent,
            DateTime? estimatedEndTime) : this()
        {
            // Values are stored as given. Nothing checks that the position lies within the length
            // or that the percent lies between 0 and 100. BytesRead covers only the interval since
            // the previous event, so three events of 4096 bytes each mean 12288 bytes copied.
            BytesRead = bytesRead;
            StreamLength = streamLength;
            StreamPosition = streamPosition;
            ProgressInPercent = progressInPercent;
            // May be null, so handlers must cope with a missing estimate.
            EstimatedEndTime = estimatedEndTime;
        }
    }
}
