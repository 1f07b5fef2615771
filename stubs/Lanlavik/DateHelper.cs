// Stand-in for the maker's framework class Lanlavik.DateHelper: date comparisons.
using System;
using System.Globalization;

namespace Lanlavik
{
    public static class DateHelper
    {
        public static bool IsLessThan(DateTime first, DateTime second, DateComparisonType comparisonType)
        {
            int comparison = ComparesDates(first, second, comparisonType);
            return comparison < 0 || (comparison == 0 && comparisonType == DateComparisonType.LessThanOrEqual);
        }

        /// <summary>Whether a date comes before another, as the overload above; no date is before no date.</summary>
        public static bool IsLessThan(DateTime? first, DateTime second, DateComparisonType comparisonType)
        {
            return first.HasValue && IsLessThan(first.Value, second, comparisonType);
        }

        /// <summary>Whether a date comes before another, as the overload above; both dates must be given.</summary>
        public static bool IsLessThan(DateTime? first, DateTime? second, DateComparisonType comparisonType)
        {
            return first.HasValue && second.HasValue && IsLessThan(first.Value, second.Value, comparisonType);
        }

        /// <summary>Whether two optional dates are the same to the precision asked (see <see cref="ComparesDates(DateTime?, DateTime?, DateComparisonType)"/>);
        /// two missing dates are the same.</summary>
        public static bool IsEqualTo(DateTime? first, DateTime? second, DateComparisonType comparisonType)
        {
            return ComparesDates(first, second, comparisonType) == 0;
        }

        /// <summary>Whether two dates are the same, time included.</summary>
        public static bool IsEqualTo(DateTime first, DateTime second)
        {
            return first == second;
        }

        /// <summary>Whether a date is the given one, time included; no date is no date.</summary>
        public static bool IsEqualTo(DateTime? first, DateTime second)
        {
            return first.HasValue && first.Value == second;
        }

        /// <summary>Whether two optional dates are the same, time included; two missing dates are the same.</summary>
        public static bool IsEqualTo(DateTime? first, DateTime? second)
        {
            return Nullable.Equals(first, second);
        }

        /// <summary>Compares two dates, time included (see the overload below).</summary>
        public static int ComparesDates(DateTime? first, DateTime? second)
        {
            return ComparesDates(first, second, DateComparisonType.IncludingDate);
        }

        /// <summary>Compares a date with another, time included (the extension form, on a date that is given).</summary>
        public static int ComparesDates(this DateTime first, DateTime? second)
        {
            return ComparesDates((DateTime?)first, second, DateComparisonType.IncludingDate);
        }

        /// <summary>
        /// Compares two dates as <see cref="Nullable.Compare{T}"/> does (-1, 0 or 1; no date comes before any date),
        /// on the date part only for <see cref="DateComparisonType.DateOnly"/>.
        /// </summary>
        public static int ComparesDates(DateTime? first, DateTime? second, DateComparisonType comparisonType)
        {
            if (comparisonType == DateComparisonType.DateOnly)
            {
                first = first?.Date;
                second = second?.Date;
            }
            else if (comparisonType == DateComparisonType.AccordingToMonthAndDay)
            {
                // Both dates are brought to one leap year, so 29/02 keeps its place.
                first = first.HasValue ? new DateTime(2000, first.Value.Month, first.Value.Day) : null;
                second = second.HasValue ? new DateTime(2000, second.Value.Month, second.Value.Day) : null;
            }

            return Math.Sign(Nullable.Compare(first, second));
        }

        /// <summary>True when both dates are given and the first is before the second.</summary>
        public static bool IsLessThan(DateTime? first, DateTime? second)
            => first.HasValue && second.HasValue && first.Value < second.Value;

        /// <summary>True when the date lies between the two bounds, both included, compared as <see cref="ComparesDates"/>
        /// does; no date is between nothing.</summary>
        public static bool IsBetween(this DateTime? value, DateTime? start, DateTime? end, DateComparisonType comparisonType)
            => value.HasValue && ComparesDates(value, start, comparisonType) >= 0 && ComparesDates(value, end, comparisonType) <= 0;

        /// <summary>True when the date lies between the two bounds, both included (see the overload above).</summary>
        public static bool IsBetween(this DateTime value, DateTime? start, DateTime? end, DateComparisonType comparisonType)
            => IsBetween((DateTime?)value, start, end, comparisonType);

        /// <summary>True when the first date is on or before the second, time included (no date comes first).</summary>
        public static bool IsLessThanOrEqualTo(DateTime? first, DateTime? second)
            => ComparesDates(first, second, DateComparisonType.IncludingDate) <= 0;

        /// <summary>True when the first date is on or before the second, compared as <see cref="ComparesDates"/> does (no date comes first).</summary>
        public static bool IsLessThanOrEqualTo(DateTime? first, DateTime? second, DateComparisonType comparisonType)
            => ComparesDates(first, second, comparisonType) <= 0;

        /// <summary>True when the first date is on or after the second, compared as <see cref="ComparesDates"/> does (no date comes first).</summary>
        public static bool IsGreaterThanOrEqualTo(DateTime? first, DateTime? second, DateComparisonType comparisonType)
            => ComparesDates(first, second, comparisonType) >= 0;

        /// <summary>True when the first date is the second or after it (any date is after no date).</summary>
        public static bool IsGreaterThanOrEqualTo(DateTime? first, DateTime? second)
            => ComparesDates(first, second, DateComparisonType.IncludingDate) >= 0;

        /// <summary>True when the first date is after the second (any date is after no date).</summary>
        public static bool IsGreaterThan(DateTime? first, DateTime? second)
            => ComparesDates(first, second, DateComparisonType.IncludingDate) > 0;

        /// <summary>True when the first date is after the second, compared as <see cref="ComparesDates"/> does (or is the same
        /// date for <see cref="DateComparisonType.LessThanOrEqual"/>).</summary>
        public static bool IsGreaterThan(DateTime? first, DateTime? second, DateComparisonType comparisonType)
        {
            int comparison = ComparesDates(first, second, comparisonType);
            return comparison > 0 || (comparison == 0 && comparisonType == DateComparisonType.LessThanOrEqual);
        }

        /// <summary>The week of the year of the date, by the culture's calendar and week rule.</summary>
        public static int GetWeekOfYear(DateTime date, CultureInfo culture)
            => culture.Calendar.GetWeekOfYear(date, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
    }
}
