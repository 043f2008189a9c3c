/*
 * Holds one analytics entry: a required type name, the time it was recorded and the earliest time
 * it may be sent. Virtual methods shape the data for sending and for storage, and the generic
 * subclass returns its own payload object in place of the default shape, which holds only the
 * date.
 */
using System;

namespace Evvovik.Analytics
{
    public class AnalyticsLog<T> : AnalyticsLog
    {
        private readonly T _payload;

        public AnalyticsLog(string type, DateTime date, DateTime earliestSendingTime, T payload)
            : base(type, date, earliestSendingTime)
        {
            _payload = payload;
        }

        public override object GetPayload()
        {
            return _payload;
        }
    }

    public class AnalyticsLog
    {
        /// <summary>
        /// Seven fraction digits keep the full tick precision of the date, and zzz appends the UTC
        /// offset.
        /// </summary>
        public const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffffffzzz";

        public string Type { get; }

        public DateTime Date { get; }

        public DateTime EarliestSendingTime { get; }

        public AnalyticsLog(string type, DateTime date, DateTime earliestSendingTime)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
            Date = date;
            EarliestSendingTime = earliestSendingTime;
        }

        public virtual object GetPayload()
        {
            return new
            {
                Date = Date.ToString(DATE_FORMAT)
            };
        }

        public virtual object GetPayloadForPersistance()
        {
            return GetPayload();
        }
    }
}
