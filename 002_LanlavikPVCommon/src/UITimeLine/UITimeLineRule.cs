using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.UITimeLine
{
    /// <summary>
    /// PV Rule for timeline
    /// </summary>
    public class UITimeLineRule
    {
        /// <summary>
        /// Retrieve date for start of admissible interval for a date and a scale.
        /// </summary>
        /// <param name="date">current date.</param>
        /// <param name="scale">scaleValue.</param>
        /// <returns>start date.</returns>
        public DateTime GetStartDate(DateTime date, UITimeLineScale scale)
        {
            // Unknown scales return the date unchanged, time of day included.
            DateTime startDate = date;

            switch (scale)
            {
                case UITimeLineScale.Day:
                    // Steps back to the Monday of the same week; a Monday stays as is.
                    while (startDate.DayOfWeek != DayOfWeek.Monday)
                    {
                        startDate = startDate.AddDays(-1);
                    }

                    break;
                case UITimeLineScale.Week:
                    while (startDate.DayOfWeek != DayOfWeek.Monday)
                    {
                        startDate = startDate.AddDays(-1);
                    }

                    break;
                case UITimeLineScale.Month:
                    // Month and year starts drop the time of day, unlike the week-based cases.
                    startDate = new DateTime(date.Year, date.Month, 1);
                    break;
                case UITimeLineScale.Year:
                    startDate = new DateTime(date.Year, 1, 1);
                    break;
            }

            return startDate;
        }

        /// <summary>
        /// Retrieve date for end of admissible interval for a date and a scale.
        /// </summary>
        /// <param name="date">current date.</param>
        /// <param name="scale">scaleValue.</param>
        /// <returns>end date.</returns>
        public DateTime GetEndDate(DateTime date, UITimeLineScale scale)
        {
            // The end is computed from the start so both bound the same interval.
            DateTime endDate = this.GetStartDate(date, scale);

            switch (scale)
            {
                case UITimeLineScale.Day:
                    // Example: a Wednesday 10th gives Monday 8th to Sunday 14th.
                    endDate = endDate.AddDays(6);
                    break;
                case UITimeLineScale.Week:
                    // The week scale shows two weeks, Monday to the Sunday after next.
                    endDate = endDate.AddDays(13);
                    break;
                case UITimeLineScale.Month:
                    // DaysInMonth handles month length and leap years, e.g. February 2024 ends on
                    // the 29th.
                    endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
                    break;
                case UITimeLineScale.Year:
                    endDate = new DateTime(endDate.Year, 12, 31);
                    break;
            }

            return endDate;
        }
    }
}
