using System;
using System.Globalization;

namespace privedor
{
    /// <summary>
    /// String helpers for the licence record ("field--END--field--END--...") and the error texts
    /// ("code" + "UTCError"/"PRIDEVIOError" + "message").
    /// </summary>
    class StringOperator
    {
        /// <summary>
        /// Splits at every occurrence of sep. With keepEmpty every piece stays, empty ones too, so
        /// a licence record of 11 fields that each end with "--END--" gives 12 pieces, the last
        /// one empty, and an empty field keeps its place: "a--END----END--c--END--" gives
        /// ["a", "", "c", ""]. Without keepEmpty the empty pieces are left out.
        /// </summary>
        public static string[] split(string str, string sep, bool keepEmpty)
        {
            return str.Split(new string[] { sep }, keepEmpty ? StringSplitOptions.None : StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// True when every string given is neither null nor empty.
        /// </summary>
        public static bool isNoEmpty(params string[] strs)
        {
            if (strs == null)
            {
                return false;
            }
            foreach (string s in strs)
            {
                if (string.IsNullOrEmpty(s))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unix seconds to a local date "yyyy-MM-dd"; text that is not a number (already a date)
        /// comes back unchanged.
        /// </summary>
        public static string Time2Date(string time)
        {
            return FormatUnixTime(time, "yyyy-MM-dd");
        }

        /// <summary>
        /// Unix seconds to a local time "yyyy-MM-dd HH:mm:ss"; text that is not a number comes
        /// back unchanged.
        /// </summary>
        public static string Time2DateS(string time)
        {
            return FormatUnixTime(time, "yyyy-MM-dd HH:mm:ss");
        }

        private static string FormatUnixTime(string time, string format)
        {
            long seconds;
            if (!long.TryParse(time, out seconds))
            {
                return time;
            }
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime().ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
