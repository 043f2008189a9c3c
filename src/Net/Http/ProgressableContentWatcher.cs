using System;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Upload state of a progressable content.
    /// </summary>
    public enum UploadState
    {
        UploadPending,
        Uploading,
        UploadComplete
    }

    /// <summary>
    /// Interface for progressable http content watcher.
    /// </summary>
    public interface IProgressableContentWatcher
    {
        /// <summary>
        /// A size of zero or less makes UploadPercentage report 0.
        /// </summary>
        long TotalUploadSize { get; }
        long BytesUploaded { get; }
        double UploadPercentage { get; }

        UploadState State { get; }

        /// <summary>
        /// Must run before progress is reported so that the percentage has a size to divide by.
        /// </summary>
        void InitializeUpload(long totalUploadsize);
        void InitializeUpload(long totalUploadsize, UploadState initialState);

        void ChangeState(UploadState newState);

        /// <summary>
        /// Takes the running total of bytes sent so far, not the size of the latest chunk.
        /// </summary>
        void UpdateProgress(long bytesUploaded);
    }

    /// <summary>
    /// Represents a content progress watcher, useful to implement custom http clients or apis.
    /// </summary>
    public class ProgressableContentWatcher : IProgressableContentWatcher
    {
        /// <summary>
        /// Represents initial state.
        /// </summary>
        private UploadState _state;

        /// <summary>
        /// The total file upload size.
        /// </summary>
        private double _totalUploadSize;

        /// <summary>
        /// The bytes uploaded.
        /// </summary>
        private double _bytesUploaded;

        /// <summary>
        /// Upload started time.
        /// </summary>
        private DateTime? _uploadStarted;

        /// <summary>
        /// End time of the upload.
        /// </summary>
        private DateTime? _uploadEnded;

        /// <summary>
        /// Initializes a new instance of <see cref="ProgressableContentWatcher"/> class.
        /// </summary>
        public ProgressableContentWatcher()
        {
            // Initial state.
            _state = UploadState.UploadPending;
        }

        /// <summary>
        /// Raised on the thread that calls ChangeState, which is a thread-pool thread during a
        /// stream upload.
        /// </summary>
        public event EventHandler StateChanged;
        /// <summary>
        /// Raised only when the byte count actually changes, on the thread that calls
        /// UpdateProgress.
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Gets the upload progress state.
        /// </summary>
        /// <value>
        /// The upload state.
        /// </value>
        public UploadState State => _state;

        /// <summary>
        /// Gets the total size of the upload.
        /// </summary>
        /// <value>
        /// The total size of the upload.
        /// </value>
        public long TotalUploadSize => (long) _totalUploadSize;

        /// <summary>
        /// Gets the number of bytes that have been uploaded.
        /// </summary>
        /// <value>
        /// The number of bytes that have been uploaded.
        /// </value>
        public long BytesUploaded => (long) _bytesUploaded;

        /// <summary>
        /// Gets the upload started.
        /// </summary>
        /// <value>
        /// The upload started.
        /// </value>
        public DateTime? UploadStarted => _uploadStarted;

        /// <summary>
        /// Gets the upload ended.
        /// </summary>
        /// <value>
        /// The upload ended.
        /// </value>
        public DateTime? UploadEnded => _uploadEnded;

        /// <summary>
        /// Gets the estimated upload end.
        /// </summary>
        /// <value>
        /// The estimated upload end.
        /// </value>
        public DateTime? EstimatedUploadEnd
        {
            get
            {
                // There is no start time until the state first becomes Uploading.
                if (_uploadStarted == null)
                {
                    return null;
                }

                // This is the rounded value, so very small uploads stay at 0 until the two-decimal
                // rounding moves them above it.
                var percentage = UploadPercentage;

                // does not make sense to estimate when upload is at 0 percent
                // or below 0.25 percent, as is still not stable.
                if (Math.Abs(percentage) < 0.25)
                {
                    // Below 0.25 percent the remaining time would rest on a tiny sample; near zero
                    // it would also divide by almost nothing.
                    return null;
                }

                // Get current time.
                var now = DateTime.UtcNow;
                
                // Now substract the upload start time to get total execution seconds.
                var executionSeconds = (now - _uploadStarted.Value).TotalSeconds;

                // Rule of three: how many seconds remain.
                var totalSeconds = executionSeconds/percentage*100 - executionSeconds;

                // Guard from infinity or NaNs, just in case. Can be
                // something like "Remaining 14:14:385622325.10 (...)";
                if (double.IsInfinity(totalSeconds) || double.IsNaN(totalSeconds))
                {
                    // Returning null here keeps DateTime.AddSeconds from getting a value it cannot
                    // take.
                    return null;
                }

                // Return final date.
                return now.AddSeconds(totalSeconds);
            }
        }

        /// <summary>
        /// Gets the percentage of the uploaded bytes.
        /// </summary>
        /// <value>
        /// The percentage of the uploaded bytes.
        /// </value>
        public double UploadPercentage
        {
            // The value is rounded to two decimals. For example, 512 of 2048 bytes gives 25, and 1
            // of 3 bytes gives 33.33.
            get { return _totalUploadSize <= 0 ? 0 : Math.Round(_bytesUploaded/_totalUploadSize*100, 2); }
        }

        /// <summary>
        /// Initializes the upload, setting up the total upload size.
        /// </summary>
        /// <param name="totalUploadsize">The total upload size.</param>
        public void InitializeUpload(long totalUploadsize)
        {
            // The watcher is put back to pending, so the start time is stamped again when the
            // first progress arrives.
            InitializeUpload(totalUploadsize, UploadState.UploadPending);
        }

        /// <summary>
        /// Initializes the upload, setting up the total upload size and the initial state.
        /// </summary>
        /// <param name="totalUploadsize">The total size of the upload.</param>
        /// <param name="initialState">The initial state of the process when this method is invoked.</param>
        public void InitializeUpload(long totalUploadsize, UploadState initialState)
        {
            // Change state.
            ChangeState(initialState);

            // Total upload size.
            _totalUploadSize = totalUploadsize;
        }

        /// <summary>
        /// Changes the state of the upload process.
        /// </summary>
        /// <param name="newState">The new state.</param>
        public void ChangeState(UploadState newState)
        {
            // Only if differs.
            if (newState != _state)
            {
                // If the new state equals the current one, no timestamps change and no event is
                // raised.
                _state = newState;

                // Every entry into Uploading overwrites the start time, so a second upload
                // measures only from its own start.
                if (newState == UploadState.Uploading)
                {
                    // Set started time.
                    _uploadStarted = DateTime.UtcNow;
                }

                // UploadEnded is only set here and is never cleared, so after a new upload it
                // still holds the previous end until completion.
                if (newState == UploadState.UploadComplete)
                {
                    // Set ended time.
                    _uploadEnded = DateTime.UtcNow;
                }

                // Fire it.
                OnStateChanged();
            }
        }

        /// <summary>
        /// Updates the progress of the upload.
        /// </summary>
        /// <param name="bytesUploaded">The bytes uploaded.</param>
        public void UpdateProgress(long bytesUploaded)
        {
            // Set up as uploading.
            ChangeState(UploadState.Uploading);

            // Only if there are changes.
            if (bytesUploaded != _bytesUploaded)
            {
                // Bytes uploaded.
                _bytesUploaded = bytesUploaded;

                // Fire it.
                OnProgressChanged();
            }
        }

        /// <summary>
        /// Called when state has changed.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnStateChanged(EventArgs e = null)
        {
            // An empty EventArgs is created when none is passed, so handlers never get null.
            StateChanged?.Invoke(this, e ?? new EventArgs());
        }

        /// <summary>
        /// Called when progress has changed.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnProgressChanged(EventArgs e = null)
        {
            ProgressChanged?.Invoke(this, e ?? new EventArgs());
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Reading EstimatedUploadEnd samples the current time, so two calls can give different
            // text.
            return (
                $"Progress: State: '{State}', Total Upload Size: '{TotalUploadSize}', " +
                $"Bytes uploaded: '{BytesUploaded}', UploadPercentage: '{UploadPercentage}', " +
                $"UploadStarted: '{UploadStarted:O}', EstimatedUploadEnd: '{EstimatedUploadEnd:O}'."
            );
        }
    }
}
