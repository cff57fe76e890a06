using System;
using System.Globalization;

namespace StratumWin.Licensing
{
    public static partial class LicensingDates
    {
        /// <summary>A date in the culture's short-month long form, without its weekday.</summary>
        public static string Abbreviated(DateTime date, CultureInfo culture) =>
            date.ToLocalTime().ToString(WithoutWeekdayShort(culture), culture);
    }
}
