namespace Evvovik.Logging
{
    /// <summary>
    /// Class for maintaining the structured log format used in Gandalf processes.
    /// See: https://hackernoon.com/structured-logging-what-why-and-how-cbf5d331c01a
    /// </summary>
    public class LogFormatInfo
    {
        /// <summary>
        /// The record separator as defined in ASCII
        /// </summary>
        public static readonly string RecordSeparator = "\u001E";

        /// <summary>
        /// The unit separator as defined in ASCII
        /// </summary>
        public static readonly string UnitSeparator = "\u001F";

        /// <summary>
        /// Builds the complete formatting string.
        /// </summary>
        /// <param name="logUnits">Ordered definitions of the log units.</param>
        public string BuildFormatString(params string[] logUnits)
        {
            return string.Join(UnitSeparator, logUnits) + RecordSeparator;
        }

        /// <summary>
        /// Builds the default format string for file logging.
        /// </summary>
        public string BuildDefaultFileFormatString()
        {
            // The order of these units is the field order anything reading the log must expect.
            return BuildFormatString("{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}",
                            " [{Level}] ",
                            "[{SourceContext}] ",
                            "[{EventId}] ",
                            "[{Scope}] ",
                            "[{EvvovikRequestUrl} | {EvvovikRequestId}]",
                            "{Message}",
                            "{NewLine}{Exception}");
        }
    }
}
