/*
 * Builds the date-and-time patterns by pairing each of the 15 date layouts with each of the 7 time
 * layouts, giving 105 "date time" strings grouped by date layout.
 */
using System.Linq;

namespace Nexus.Core.Shared
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// Each date order appears with "-", "/" and "." separators, in both padded and unpadded
        /// day and month forms.
        /// </summary>
        private static readonly string[] Dates =
        {
            "yyyy-MM-dd", "dd-MM-yyyy", "MM-dd-yyyy", "d-M-yyyy", "M-d-yyyy",
            "yyyy/MM/dd", "dd/MM/yyyy", "MM/dd/yyyy", "d/M/yyyy", "M/d/yyyy",
            "yyyy.MM.dd", "dd.MM.yyyy", "MM.dd.yyyy", "d.M.yyyy", "M.d.yyyy"
        };

        private static readonly string[] Times =
        {
            "HH:mm:ss", "H:mm:ss", "HH:mm:ss.fff", "HH:mm:ss.ffffff", "h:mm:ss tt", "hh:mm:ss tt", "HH:mm"
        };

        /// <summary>
        /// Date-and-time formats the parsers try on timestamps read from files ("date time").
        /// </summary>
        public static readonly string[] DateFormats = Dates.SelectMany(d => Times.Select(t => d + " " + t)).ToArray();
    }
}
