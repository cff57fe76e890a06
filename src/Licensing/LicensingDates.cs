/*
 * Derives a date pattern with the weekday part removed, from a culture or a raw pattern string.
 */
using System;
using System.Globalization;

namespace StratumWin.Licensing
{
    public static partial class LicensingDates
    {
        private static readonly char[] Separators = { ' ', ',', '.', '年', '月', '-' };

        /// <summary>
        /// Falls back to a helper value when the culture's long date pattern is null or empty.
        /// </summary>
        internal static string WithoutWeekday(CultureInfo c)
        {
            var pattern = c.DateTimeFormat.LongDatePattern;
            if (!string.IsNullOrEmpty(pattern)) return WithoutWeekday(pattern);
            return ie.bmd.EC();
        }

        internal static string WithoutWeekdayShort(CultureInfo c) =>
            WithoutWeekday(c).Replace(ie.bmd.Ec(), ie.bmd.ED(), StringComparison.Ordinal);

        /// <summary>
        /// Only a token at the very start or end is cut, and separators are trimmed on that side
        /// alone; for a token W, 'W, d MMMM' becomes 'd MMMM'. The first match wins.
        /// </summary>
        internal static string WithoutWeekday(string pattern)
        {
            foreach (var wd in new[] { ie.bmd.Ed(), ie.bmd.EE() })
            {
                if (pattern.StartsWith(wd, StringComparison.Ordinal))
                    return pattern[wd.Length..].TrimStart(Separators);
                if (pattern.EndsWith(wd, StringComparison.Ordinal))
                    return pattern[..^wd.Length].TrimEnd(Separators);
            }
            return pattern;
        }
    }
}
