/*
 * Converts between Unix time and DateTime: it gives the current count of seconds or milliseconds
 * since the Unix epoch in UTC, and turns a seconds count back into local time.
 */
using System;

namespace BrivaNex.Utility
{
    /// <summary>
    /// Unix时间
    /// </summary>
    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long NowTotalSeconds
        {
            // The cast drops the fraction, so an elapsed 59.9 seconds gives 59.
            get { return (long)(DateTime.UtcNow - Epoch).TotalSeconds; }
        }

        public static long NowTotalMilliseconds
        {
            get { return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds; }
        }

        /// <summary>
        /// Unix秒数转为本地时间
        /// </summary>
        public static DateTime ConvertToDateTimeWithTotalSeconds(long totalSeconds)
        {
            return Epoch.AddSeconds(totalSeconds).ToLocalTime();
        }
    }
}
