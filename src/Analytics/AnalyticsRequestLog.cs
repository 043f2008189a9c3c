/*
 * Folds timing figures for many requests with the same method, controller, action and status code
 * into one log entry. Each measured duration goes to RecordRequest, which updates the minimum,
 * maximum, total and count under a private lock. The payload methods then derive the average and
 * render the figures either as whole milliseconds with date text for sending, or as TimeSpan and
 * DateTime values in AnalyticsRequestLogPayload for storage.
 */
using System;
using System.Net;

namespace Evvovik.Analytics
{
    public class AnalyticsRequestLog : AnalyticsLog
    {
        public const string TYPE = "Request";

        /// <summary>
        /// Makes each RecordRequest run its compare-and-update of the statistics as one step
        /// against other RecordRequest calls.
        /// </summary>
        private readonly object _lock;

        public string AggregationKey { get; }

        public string HttpMethod { get; }
        public string Controller { get; }
        public string Action { get; }
        public HttpStatusCode StatusCode { get; }

        public TimeSpan MinDuration { get; set; }

        public TimeSpan MaxDuration { get; set; }

        /// <summary>
        /// TotalDuration
        /// </summary>
        public TimeSpan TotalDuration { get; set; }

        /// <summary>
        /// TotalCount
        /// </summary>
        public int TotalCount { get; set; }

        public AnalyticsRequestLog(string aggregationKey, DateTime date, DateTime earliestSendingTime, string httpMethod, string controller, string action,
            HttpStatusCode statusCode)
            : base(TYPE, date, earliestSendingTime)
        {
            AggregationKey = aggregationKey;
            HttpMethod = httpMethod;
            Controller = controller;
            Action = action;
            StatusCode = statusCode;
            // These are sentinels: the first recorded duration is below MaxValue and above
            // MinValue, so it becomes both the minimum and the maximum.
            MinDuration = TimeSpan.MaxValue;
            MaxDuration = TimeSpan.MinValue;
            _lock = new object();
        }

        public void RecordRequest(TimeSpan duration)
        {
            // Zero is accepted; only negative durations are rejected.
            if (duration < TimeSpan.Zero)
            {
                throw new ArgumentException("Duration must be positive", nameof(duration));
            }

            lock (_lock)
            {
                if (duration < MinDuration)
                {
                    MinDuration = duration;
                }

                if (duration > MaxDuration)
                {
                    MaxDuration = duration;
                }

                TotalDuration += duration;
                TotalCount++;
            }
        }

        public override object GetPayload()
        {
            // The long casts truncate milliseconds, and the average uses integer tick division: a
            // total of 1000 ms over 3 requests gives 3333333 ticks, sent as 333. A zero count
            // gives an average of zero instead of dividing by zero, while the minimum and maximum
            // still hold their sentinels and are converted as they are.
            return new
            {
                AggregationKey = AggregationKey,
                Date = Date.ToString(DATE_FORMAT),
                HttpMethod = HttpMethod,
                Controller = Controller,
                Action = Action,
                StatusCode = StatusCode,
                MinDurationMilliseconds = (long)MinDuration.TotalMilliseconds,
                MaxDurationMilliseconds = (long)MaxDuration.TotalMilliseconds,
                AvgDurationMilliseconds = (long)(TotalCount == 0 ? TimeSpan.Zero : new TimeSpan(TotalDuration.Ticks / TotalCount)).TotalMilliseconds,
                TotalDurationMilliseconds = (long)TotalDuration.TotalMilliseconds,
                TotalCount = TotalCount
            };
        }

        /// <summary>
        /// Keeps full TimeSpan and DateTime values instead of rounded milliseconds and date text,
        /// and uses the same truncating average.
        /// </summary>
        public override object GetPayloadForPersistance()
        {
            return new AnalyticsRequestLogPayload
            {
                AggregationKey = AggregationKey,
                Date = Date,
                HttpMethod = HttpMethod,
                Controller = Controller,
                Action = Action,
                StatusCode = StatusCode,
                MinDuration = MinDuration,
                MaxDuration = MaxDuration,
                AvgDuration = TotalCount == 0 ? TimeSpan.Zero : new TimeSpan(TotalDuration.Ticks / TotalCount),
                TotalDuration = TotalDuration,
                TotalCount = TotalCount
            };
        }
    }

    /// <summary>
    /// Settable shape of the stored form of a request log, filled by GetPayloadForPersistance.
    /// </summary>
    public class AnalyticsRequestLogPayload
    {
        public string AggregationKey { get; set; }
        public DateTime Date { get; set; }
        public string HttpMethod { get; set; }
        public string Controller { get; set; }
        public string Action { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public TimeSpan MinDuration { get; set; }
        public TimeSpan MaxDuration { get; set; }
        public TimeSpan AvgDuration { get; set; }
        public TimeSpan TotalDuration { get; set; }
        public int TotalCount { get; set; }
    }
}
