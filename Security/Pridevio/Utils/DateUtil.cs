using System;

namespace Pridevio.Utils
{
    static class DateUtil
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, now.
        /// </summary>
        public static int GetUnixTime()
        {
            return ToUnixTime(DateTime.Now);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local or unspecified time is taken as local time.
        /// </summary>
        public static int ToUnixTime(DateTime time)
        {
            return (int)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }
    }
}
