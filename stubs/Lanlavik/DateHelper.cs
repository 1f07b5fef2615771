// Stand-in for the maker's framework class Lanlavik.DateHelper: date comparisons.
using System;

namespace Lanlavik
{
    public static class DateHelper
    {
        public static bool IsLessThan(DateTime first, DateTime second, DateComparisonType comparisonType)
        {
            if (comparisonType == DateComparisonType.DateOnly)
                return first.Date < second.Date;

            return first < second;
        }
    }
}
