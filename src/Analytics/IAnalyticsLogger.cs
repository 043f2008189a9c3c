/*
 * Contract for recording analytics events (requests, start, shutdown, Serilog-level errors and
 * arbitrary typed payloads) and for taking them back out, one entry at a time or as a batch of
 * request logs.
 */
using System;
using System.Collections.Generic;
using Serilog.Events;

namespace Evvovik.Analytics
{
    public interface IAnalyticsLogger
    {
        event EventHandler OnDailyStatisticsGathering;

        void LogRequest(string httpMethod, string controller, string action, int statusCode, TimeSpan duration);

        void LogApplicationStart();

        void LogApplicationShutdown();

        void LogError(LogEventLevel level, string message, Exception exception, IReadOnlyDictionary<string, LogEventPropertyValue> properties);

        bool TryTakeLog(out AnalyticsLog log);

        List<AnalyticsRequestLog> TakeRequestLogs();

        void Log(string type, object payload);
    }
}
