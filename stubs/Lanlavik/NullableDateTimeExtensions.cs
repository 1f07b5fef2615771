// Stand-in for the maker's framework extensions of Lanlavik on DateTime? comparisons by comparison type.
using System;

namespace Lanlavik
{
    /// <summary>Comparisons of two optional dates as <see cref="DateHelper.ComparesDates(DateTime?, DateTime?, DateComparisonType)"/>
    /// makes them (no date comes before any date; two missing dates are equal).</summary>
    public static class NullableDateTimeExtensions
    {
        /// <summary>The two dates are equal to the default precision (date and time of day), or both are null.</summary>
        public static bool IsEqualTo(this DateTime? value, DateTime? other) => IsEqualTo(value, other, DateComparisonType.IncludingDate);

        public static bool IsEqualTo(this DateTime? value, DateTime? other, DateComparisonType comparisonType)
            => DateHelper.ComparesDates(value, other, comparisonType) == 0;

        public static bool IsGreaterThan(this DateTime? value, DateTime? other, DateComparisonType comparisonType)
            => DateHelper.ComparesDates(value, other, comparisonType) > 0;

        public static bool IsGreaterThanOrEqualTo(this DateTime? value, DateTime? other, DateComparisonType comparisonType)
            => DateHelper.ComparesDates(value, other, comparisonType) >= 0;

        public static bool IsLessThan(this DateTime? value, DateTime? other, DateComparisonType comparisonType)
            => DateHelper.ComparesDates(value, other, comparisonType) < 0;

        public static bool IsLessThanOrEqualTo(this DateTime? value, DateTime? other, DateComparisonType comparisonType)
            => DateHelper.ComparesDates(value, other, comparisonType) <= 0;

        // Without a comparison type, as DateHelper's two-date forms compare: a missing date is before no date and after
        // none (IsLessThan), any date is after a missing one (IsGreaterThan, IsGreaterThanOrEqualTo).
        public static bool IsLessThan(this DateTime? value, DateTime? other) => DateHelper.IsLessThan(value, other);

        public static bool IsGreaterThan(this DateTime? value, DateTime? other) => DateHelper.IsGreaterThan(value, other);

        public static bool IsGreaterThanOrEqualTo(this DateTime? value, DateTime? other) => DateHelper.IsGreaterThanOrEqualTo(value, other);

        /// <summary>The date is the other or before it, to the default precision (no date comes first).</summary>
        public static bool IsLessThanOrEqualTo(this DateTime? value, DateTime? other) => IsLessThanOrEqualTo(value, other, DateComparisonType.IncludingDate);
    }
}
