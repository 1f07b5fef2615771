// Stand-in for the maker's framework extension methods of Lanlavik on DateTime comparisons.
using System;

namespace Lanlavik
{
    public static class DateTimeComparisonExtensions
    {
        /// <summary>True when the date is before the other one.</summary>
        public static bool IsLessThan(this DateTime value, DateTime other) => value < other;

        /// <summary>True when the date is after the other one.</summary>
        public static bool IsGreaterThan(this DateTime value, DateTime other) => value > other;

        /// <summary>True when the date is the other one or after it.</summary>
        public static bool IsGreaterThanOrEqualTo(this DateTime value, DateTime other) => value >= other;

        /// <summary>True when the date is after the other one (any date is after no date).</summary>
        public static bool IsGreaterThan(this DateTime value, DateTime? other) => DateHelper.IsGreaterThan(value, other);

        /// <summary>True when the date is after the other one to the precision asked (any date is after no date).</summary>
        public static bool IsGreaterThan(this DateTime value, DateTime? other, DateComparisonType comparisonType)
            => NullableDateTimeExtensions.IsGreaterThan(value, other, comparisonType);

        /// <summary>True when the date equals the other one to the precision asked.</summary>
        public static bool IsEqualTo(this DateTime value, DateTime other, DateComparisonType comparisonType)
            => DateHelper.ComparesDates(value, other, comparisonType) == 0;

        /// <summary>True when the date equals the other one to the default precision (date and time of day).</summary>
        public static bool IsEqualTo(this DateTime value, DateTime? other) => NullableDateTimeExtensions.IsEqualTo(value, other);
    }
}
