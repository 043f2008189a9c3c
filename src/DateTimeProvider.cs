namespace Evvovik
{
    using System;

    /// <inheritdoc />
    public class DateTimeProvider : IDateTimeProvider
    {
        /// <inheritdoc />
        public DateTime GetLocalTime() => DateTime.Now;

        /// <inheritdoc />
        public DateTime GetCurrentUtc() => DateTime.UtcNow;
    }
}
