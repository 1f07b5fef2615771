/*
 * Holds the dated price intervals of one third and picks the interval for a given date. Intervals
 * are sorted by StartingDate on the first Get after any Add, and intervals with no starting date
 * sort first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    public class ThirdPriceInterval
    {
        public DateTime? EndingDate { get; set; }
        public decimal Price { get; set; }
        public DateTime? StartingDate { get; internal set; }
    }
    public class ThirdPrice
    {
        bool _isSorted;
        private List<ThirdPriceInterval> _interval;
        public ThirdPrice()
        {
            _interval = new List<ThirdPriceInterval>();
        }
        public Guid ThirdId { get; set; }

        public void Add(ThirdPriceInterval interval)
        {
            _interval.Add(interval);
            _isSorted = false;
        }

        public ThirdPriceInterval Get(DateTime date)
        {
            if (!_isSorted)
            {
                _interval = _interval.OrderBy(x => x.StartingDate).ToList();
                _isSorted = true;
            }

            // Returns the first interval, in starting order, whose ending date is missing or not
            // before the date; starting dates are not compared. With intervals ending at day 10
            // and open-ended, day 15 gets the second. Returns null when every interval ended
            // earlier.
            foreach (ThirdPriceInterval item in _interval)
            {
                if (!Lanlavik.DateHelper.IsGreaterThanOrEqualTo(item.EndingDate, date, DateComparisonType.DefaultSignificant)
                    && item.EndingDate.HasValue)
                {
                    continue;
                }
                return item;

            }
            return null;
        }
    }
}
