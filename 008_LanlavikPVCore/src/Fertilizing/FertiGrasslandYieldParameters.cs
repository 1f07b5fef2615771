/*
 * Plain container of grassland yield inputs, with a list of other feeds plus the area and the
 * objective quantity for both feed corn and meadow.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class FertiGrasslandYieldParameters
    {
        public List<OtherFeed> OtherFeeds { get; set; }
        public decimal FeedCornArea { get; set; }
        public decimal FeedCornObjectiveQuantity { get; set; }
        public decimal MeadowArea { get; set; }
        public decimal MeadowObjectiveQuantity { get; set; }
    }
}
