/*
 * Drives AnalyticsLogger with a hand-set clock. One test checks that request counters are kept per
 * key and released only after their hour ends. The other checks that queued events come out in
 * order, with the gathering handler's entry appended once per date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Evvovik.Analytics;
using Newtonsoft.Json.Linq;
using Serilog.Events;
using Xunit;

namespace Evvovik.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Clock whose Now the test moves by hand; local time is Now as given.
        /// </summary>
        private class Clock : IDateTimeProvider
        {
            public DateTime Now { get; set; }

            public DateTime GetLocalTime() => Now;

            public DateTime GetCurrentUtc() => Now.ToUniversalTime();
        }

        [Fact]
        public void AggregatesRequestsPerKeyAndHandsThemOutOnceTheHourEnds()
        {
            var clock = new Clock { Now = new DateTime(2026, 3, 4, 10, 15, 0) };
            var logger = new AnalyticsLogger(clock);
            logger.LogRequest("GET", "Home", "Index", 200, TimeSpan.FromMilliseconds(10));
            logger.LogRequest("GET", "Home", "Index", 200, TimeSpan.FromMilliseconds(30));
            logger.LogRequest("GET", "Home", "Index", 404, TimeSpan.FromMilliseconds(5));
            // A negative duration throws, both for an existing key (200) and a new one (500). The
            // 500 call leaves no entry, since only 200 and 404 are taken later.
            Assert.Throws<ArgumentException>(() => logger.LogRequest("GET", "Home", "Index", 200, TimeSpan.FromMilliseconds(-1)));
            Assert.Throws<ArgumentException>(() => logger.LogRequest("GET", "Home", "Index", 500, TimeSpan.FromMilliseconds(-1)));

            clock.Now = new DateTime(2026, 3, 4, 10, 59, 59);
            // One second before 11:00 the 10:00 hour has not ended, so nothing is released.
            Assert.Empty(logger.TakeRequestLogs());

            clock.Now = new DateTime(2026, 3, 4, 11, 0, 0);
            // Sorted by status so the assertion does not depend on the cache's order; OK (200)
            // sorts before NotFound (404).
            var logs = logger.TakeRequestLogs().OrderBy(l => l.StatusCode).ToList();
            Assert.Equal(new[] { HttpStatusCode.OK, HttpStatusCode.NotFound }, logs.Select(l => l.StatusCode));
            var ok = logs[0];
            Assert.Equal(2, ok.TotalCount);
            Assert.Equal(TimeSpan.FromMilliseconds(10), ok.MinDuration);
            Assert.Equal(TimeSpan.FromMilliseconds(30), ok.MaxDuration);
            // 10 ms + 30 ms; the 404 request is counted in its own entry.
            Assert.Equal(TimeSpan.FromMilliseconds(40), ok.TotalDuration);
            Assert.Equal(new DateTime(2026, 3, 4, 10, 0, 0), ok.Date);
            Assert.Equal(new DateTime(2026, 3, 4, 11, 0, 0), ok.EarliestSendingTime);
            // Taken entries are removed, so a second take at the same time is empty.
            Assert.Empty(logger.TakeRequestLogs());
        }

        [Fact]
        public void TakesQueuedEntriesInOrderAndGathersOnceADay()
        {
            var clock = new Clock { Now = new DateTime(2026, 3, 4, 10, 15, 0) };
            var logger = new AnalyticsLogger(clock);
            var gatherings = 0;
            // The handler logs the running count, so the payload shows which gathering produced
            // it.
            logger.OnDailyStatisticsGathering += (s, e) => logger.Log("Daily", ++gatherings);

            logger.LogApplicationStart();
            logger.Log("Custom", "payload");
            logger.LogError(LogEventLevel.Error, "failed", new InvalidOperationException("boom"),
                new Dictionary<string, LogEventPropertyValue> { ["User"] = new ScalarValue("ann") });

            var taken = new List<AnalyticsLog>();
            // The first call raises the gathering, whose entry is queued after the three logged
            // here.
            while (logger.TryTakeLog(out var log))
            {
                taken.Add(log);
            }

            Assert.Equal(new[] { "ApplicationStart", "Custom", "Error", "Daily" }, taken.Select(l => l.Type));
            Assert.Equal("payload", taken[1].GetPayload());
            var error = JObject.FromObject(taken[2].GetPayload());
            Assert.Equal("Error", (string)error["Level"]);
            Assert.Equal("failed", (string)error["Message"]);
            Assert.Contains("boom", (string)error["Exception"]);
            // The property value is stored through ToString, and Serilog renders a string
            // ScalarValue with quotes.
            Assert.Equal("\"ann\"", (string)error["Properties"]["User"]);

            // Same date, so emptying the queue raises no further gathering.
            Assert.False(logger.TryTakeLog(out _));
            Assert.Equal(1, gatherings);
            // A new date makes the next call gather again and at once yield the Daily entry with
            // count 2.
            clock.Now = clock.Now.AddDays(1);
            Assert.True(logger.TryTakeLog(out var next));
            Assert.Equal(2, next.GetPayload());
        }
    }
}
