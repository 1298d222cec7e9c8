/*
 * Turns a TimeSpan into countdown text, clamping negative spans to zero.
 */
using System;
using System.Globalization;

namespace FendaDex
{
    public static class TimerFormater
    {
        private const string DYNAMIC_DELIMITER = "dynamicDelimiter";

        public static string FormatTimer(TimeSpan span, string delimiterKey)
        {
            if (span.Ticks < 0)
            {
                span = TimeSpan.Zero;
            }

            // A null or empty key, or "dynamicDelimiter", selects the compact two-unit form.
            if (string.IsNullOrEmpty(delimiterKey) || delimiterKey == DYNAMIC_DELIMITER)
            {
                return FormatDynamic(span);
            }

            // Hours are totals and do not wrap at 24: 1 day, 2 h, 3 min and 4 s with ":" gives
            // "26:03:04".
            int totalHours = (int)span.TotalHours;
            return string.Format(CultureInfo.InvariantCulture, "{0:00}{3}{1:00}{3}{2:00}", totalHours, span.Minutes, span.Seconds, delimiterKey);
        }

        /// <summary>
        /// Shows only the two largest units: 1 day, 5 h and 30 min gives "1d 05h", and 45 min 7 s
        /// gives "45m 07s".
        /// </summary>
        private static string FormatDynamic(TimeSpan span)
        {
            if (span.Days > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}d {1:00}h", span.Days, span.Hours);
            }
            if (span.Hours > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}h {1:00}m", span.Hours, span.Minutes);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}m {1:00}s", span.Minutes, span.Seconds);
        }
    }
}
