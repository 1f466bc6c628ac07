using System;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Timestamps as the services take them: whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static class TimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime CurrentDateTime()
        {
            return DateTime.Now;
        }

        public static long CurrentTimestamp()
        {
            return DateTimeToTimestamp(DateTime.UtcNow);
        }

        /// <summary>
        /// A local or unspecified time is taken as local time and converted to UTC first.
        /// </summary>
        public static long DateTimeToTimestamp(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
