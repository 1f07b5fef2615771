// Stand-in for the maker's framework extensions of DateTime in namespace Lanlavik: comparisons of two instants.
using System;

namespace Lanlavik
{
    public static class DateTimeExtensions
    {
        public static bool IsLessThanOrEqualTo(this DateTime value, DateTime other)
        {
            return value <= other;
        }

        /// <summary>The week of the year of the date, by the culture's calendar and week rules.</summary>
        public static int GetWeekOfYear(this DateTime value, System.Globalization.CultureInfo culture)
        {
            return culture.Calendar.GetWeekOfYear(value, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
        }
    }
}
