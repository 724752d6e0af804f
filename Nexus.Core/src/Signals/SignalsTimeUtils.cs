/*
 * Extension methods that convert between DateTime and Unix epoch counts in milliseconds or
 * seconds. Conversions from numbers start at DateTime.UnixEpoch and only stamp Kind as Utc or
 * Local, without shifting the clock value. The string overloads call long.Parse, which throws on
 * bad input, and then forward to the long overloads.
 */
using System;

namespace Nexus.Core.Signals
{
    public static class SignalsTimeUtils
    {
        public static long ToUnixTimeMs(this DateTime time)
        {
            // DateTimeOffset applies the local offset to Local or Unspecified times and zero to
            // Utc, so an Unspecified value is treated as local.
            var dto = new DateTimeOffset(time);
            return dto.ToUnixTimeMilliseconds();
        }

        public static long ToLocalUnixTimeMs(this DateTime time)
        {
            // ToLocalTime treats an Unspecified value as UTC.
            DateTime dt = time.ToLocalTime();
            if (dt.Kind != DateTimeKind.Local)
            {
                dt = DateTime.SpecifyKind(dt,DateTimeKind.Local);
            }
            
            // Subtracting DateTimes ignores Kind, so this counts local wall-clock milliseconds. At
            // UTC+2, 2020-01-01T00:00Z gives 1577844000000, which is 7200000 more than the UTC
            // count.
            TimeSpan t = (dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local));
            return (long)t.TotalMilliseconds;
        }

        public static DateTime MsUnixTimeToDateTime(this string unixTimeString)
        {
            return MsUnixTimeToDateTime(long.Parse(unixTimeString));
        }

        public static DateTime MsUnixTimeToDateTime(this long unixTimeLong)
        {
            var res = DateTime.UnixEpoch.AddMilliseconds(unixTimeLong);
            return DateTime.SpecifyKind(res, DateTimeKind.Utc);
        }

        public static DateTime UnixTimeToDateTime(this string unixTimeString) 
        {
            return UnixTimeToDateTime(long.Parse(unixTimeString));
        }

        public static DateTime UnixTimeToDateTime(this long unixTimeLong)
        {
            // Guesses the unit: values above 2147483647 are read as milliseconds and all others as
            // seconds. For example, 1700000000 is read as seconds and 1700000000000 as
            // milliseconds, so a seconds count above that limit is misread.
            if (int.MaxValue < unixTimeLong)
            {
                var resMs = DateTime.UnixEpoch.AddMilliseconds(unixTimeLong);
                return DateTime.SpecifyKind(resMs, DateTimeKind.Utc);
            }

            var resSec = DateTime.UnixEpoch.AddSeconds(unixTimeLong);
            return DateTime.SpecifyKind(resSec, DateTimeKind.Utc);
        }

        /// <summary>
        /// Reverses ToLocalUnixTimeMs: 1577844000000 becomes 2020-01-01 02:00 marked Local.
        /// </summary>
        public static DateTime MsLocalUnixTimeToDateTime(this long unixTimeLong)
        {
            var res = DateTime.UnixEpoch.AddMilliseconds(unixTimeLong);
            return DateTime.SpecifyKind(res, DateTimeKind.Local);
        }

        public static DateTime SecUnixTimeToDateTime(this long unixTimeLong)
        {
            // AddSeconds throws ArgumentOutOfRangeException when the result falls outside the
            // DateTime range.
            var res = DateTime.UnixEpoch.AddSeconds(unixTimeLong);
            return DateTime.SpecifyKind(res, DateTimeKind.Utc);
        }
    }
}
