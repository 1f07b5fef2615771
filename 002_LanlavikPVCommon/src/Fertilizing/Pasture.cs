using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// The grassland data of an advice (PV.GrasslandData), in display units: surfaces in hectares, yields and the other feed
    /// as the advice shows them, livestock in UGB.
    /// </summary>
    public class Pasture
    {
        public Guid Id { get; set; }

        public decimal AverageYieldCorn { get; set; }

        public decimal FeedCornSurface { get; set; }

        public decimal AverageYieldOtherFeeds { get; set; }

        public decimal OtherFeedsSurface { get; set; }

        /// <summary>The other feed crops, one by one (the calculator's list; their surfaces and yields make the totals).</summary>
        public List<OtherFeed> OtherFeeds { get; set; }

        public decimal GrasslandSurface { get; set; }

        /// <summary>The average yield of the grassland the calculator gives (its objective quantity by hectare).</summary>
        public decimal? InputPastureAverageYieldValue { get; set; }

        public decimal GrazingUGBAmount { get; set; }

        public decimal OtherFeed { get; set; }

        public decimal UGBAmount { get; set; }
    }
}
