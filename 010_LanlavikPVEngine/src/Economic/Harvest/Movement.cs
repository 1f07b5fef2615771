/*
 * Represents one quantity of a harvest in a harvest year, tagged with its kind. The loader sets
 * Price only on invoice lines, so action movements keep a null Price.
 */
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class Movement
    {
        public Utility.Harvest Harvest
        {
            get;
            set;
        }

        public HarvestYear HarvestYear
        {
            get;
            set;
        }

        public ItemKind Kind
        {
            get;
            set;
        }

        public decimal Quantity
        {
            get;
            set;
        }

        public decimal? Price
        {
            get;
            set;
        }
    }
}
