/*
 * Collects analytics in two stores. A queue holds single events (start, shutdown, errors and
 * custom payloads), and TryTakeLog drains it one entry at a time. A cache holds request counters
 * keyed by method, controller, action, status and local hour, and TakeRequestLogs drains them once
 * each hour is over. Every timestamp comes from the injected IDateTimeProvider, so tests can drive
 * the clock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Evvovik.Caching;
using Serilog.Events;

namespace Evvovik.Analytics
{
    /// <summary>
    /// Queues analytics entries in memory until they are taken. Requests are aggregated per method,
    /// controller, action, status code and local hour, and can be taken once their hour has ended.
    /// </summary>
    public class AnalyticsLogger : IAnalyticsLogger
    {
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly ConcurrentQueue<AnalyticsLog> _logs;
        /// <summary>
        /// Request counters keyed by the aggregation key; the single entry per key and hour
        /// accumulates every matching request.
        /// </summary>
        private readonly Cache<AnalyticsRequestLog> _requestLogs;
        /// <summary>
        /// Guards only the read and update of _lastGatheringDate.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Starts at default(DateTime), so the first TryTakeLog call gathers unless the clock
        /// reports that very date.
        /// </summary>
        private DateTime _lastGatheringDate;

        public event EventHandler OnDailyStatisticsGathering;

        public AnalyticsLogger(IDateTimeProvider dateTimeProvider)
        {
            _dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
            _logs = new ConcurrentQueue<AnalyticsLog>();
            _requestLogs = new Cache<AnalyticsRequestLog>();
            _lock = new object();
        }

        public void LogRequest(string httpMethod, string controller, string action, int statusCode, TimeSpan duration)
        {
            var now = _dateTimeProvider.GetLocalTime();
            // Truncates to the start of the local hour and keeps Kind: 10:15:00 becomes 10:00:00,
            // and the entry may be sent from 11:00:00.
            var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, now.Kind);
            // The hour is part of the key, so the same request at 10:15 and at 11:05 lands in two
            // separate entries.
            var aggregationKey = $"{httpMethod}|{controller}|{action}|{statusCode}|{hour:yyyy-MM-ddTHH}";

            // The status code is cast without a range check, so any int is accepted.
            var log = new AnalyticsRequestLog(aggregationKey, hour, hour.AddHours(1), httpMethod, controller, action, (HttpStatusCode)statusCode);
            log.RecordRequest(duration);
            // The new entry already holds this request; if Insert reports the key as taken, the
            // stored entry records the duration instead and the new one goes unused.
            if (!_requestLogs.Insert(aggregationKey, log))
            {
                _requestLogs.Get(aggregationKey).RecordRequest(duration);
            }
        }

        public void LogApplicationStart()
        {
            var now = _dateTimeProvider.GetLocalTime();
            _logs.Enqueue(new AnalyticsLog("ApplicationStart", now, now));
        }

        public void LogApplicationShutdown()
        {
            var now = _dateTimeProvider.GetLocalTime();
            _logs.Enqueue(new AnalyticsLog("ApplicationShutdown", now, now));
        }

        public void LogError(LogEventLevel level, string message, Exception exception, IReadOnlyDictionary<string, LogEventPropertyValue> properties)
        {
            Log("Error", new
            {
                Level = level.ToString(),
                Message = message,
                Exception = exception?.ToString(),
                Properties = properties?.ToDictionary(p => p.Key, p => p.Value?.ToString())
            });
        }

        public void Log(string type, object payload)
        {
            var now = _dateTimeProvider.GetLocalTime();
            _logs.Enqueue(new AnalyticsLog<object>(type, now, now, payload));
        }

        /// <summary>
        /// The first call on each new local date raises OnDailyStatisticsGathering first, so that
        /// what its handlers log is taken in the same round.
        /// </summary>
        public bool TryTakeLog(out AnalyticsLog log)
        {
            var today = _dateTimeProvider.GetLocalTime().Date;
            var gather = false;
            lock (_lock)
            {
                // Setting the date inside the lock means only one of several concurrent callers on
                // a new date gets gather = true.
                if (_lastGatheringDate != today)
                {
                    _lastGatheringDate = today;
                    gather = true;
                }
            }

            if (gather)
            {
                // Raised outside the lock and after the date is updated, so a handler that logs or
                // even calls TryTakeLog does not trigger another gathering.
                OnDailyStatisticsGathering?.Invoke(this, EventArgs.Empty);
            }

            // Entries added by the handlers were enqueued behind the older ones, so they come out
            // last.
            return _logs.TryDequeue(out log);
        }

        /// <summary>
        /// Removes and returns the request entries whose hour has ended; the others go on
        /// aggregating.
        /// </summary>
        public List<AnalyticsRequestLog> TakeRequestLogs()
        {
            var now = _dateTimeProvider.GetLocalTime();
            // An entry is returned only when this call's Remove gives back a value, so if two
            // callers race for the same ended hour only one receives it. With the clock at
            // 11:00:00 the 10:00 hour qualifies; at 10:59:59 it does not.
            return _requestLogs.GetValues()
                .Where(log => log.EarliestSendingTime <= now)
                .Where(log => _requestLogs.Remove(log.AggregationKey) != null)
                .ToList();
        }
    }
}
