// Stand-in for the maker's framework enum Lanlavik.DateComparisonType: whether a date comparison looks at the date only or the time too.
namespace Lanlavik
{
    public enum DateComparisonType
    {
        /// <summary>Date and time of day are compared.</summary>
        IncludingDate = 0,
        /// <summary>Only the date part is compared.</summary>
        DateOnly = 1,
        /// <summary>Only the day (the date part) is compared.</summary>
        Day = DateOnly,
        /// <summary>The default precision: date and time of day.</summary>
        DefaultSignificant = IncludingDate,
        /// <summary>Everything is compared: date and time of day.</summary>
        All = IncludingDate,
        /// <summary>The first date must come strictly before the second (date and time).</summary>
        Before = 2,
        /// <summary>The time of day is left out: only the date part is compared.</summary>
        IgnoreHours = DateOnly,
        /// <summary>Only the month and the day are compared (the year is left out: a yearly period such as a deposit season).</summary>
        AccordingToMonthAndDay = 3,
        /// <summary>The default comparison: date and time of day.</summary>
        Default = IncludingDate,
        /// <summary>Both dates are truncated to their date part: only the calendar day is compared.</summary>
        TruncateBoth = DateOnly,
        /// <summary>Date and time of day are compared, and equal dates count: IsLessThan and IsGreaterThan hold for them too.</summary>
        LessThanOrEqual = 4,
        Date = DateOnly,
        Year = 5,
        /// <summary>The first date is strictly before the second.</summary>
        Inferior = Before,
        DateTime = 6
    }
}
