/*
 * Holds one harvest's stock figures for one harvest year as filled in by HarvestStockComputer:
 * begin and ending stock plus a quantity total per movement kind.
 */
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class HarvestStockResult
    {
        public HarvestYear HarvestYear
        {
            get;
            set;
        }

        public Utility.Harvest Harvest
        {
            get;
            set;
        }
        /// <summary>
        /// Equals the previous year's EndingStock, or 0 when there is no previous year.
        /// </summary>
        public decimal BeginStock
        {
            get;
            set;
        }

        public decimal EndingStock
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed on each read from the two action totals, so it cannot be set directly.
        /// </summary>
        public decimal Production
        {
            get
            {
                return DeliveredAction + StockedAction;
            }
        }

        public decimal DeliveredAction
        {
            get;
            set;
        }

        public decimal StockedInvoice
        {
            get;
            set;
        }

        public decimal AutoConsumedInvoice
        {
            get;
            set;
        }

        public decimal PickedInvoice
        {
            get;
            set;
        }

        public decimal StockedAction
        {
            get;
            set;
        }

        public decimal DeliveredInvoice
        {
            get;
            set;
        }
    }
}
