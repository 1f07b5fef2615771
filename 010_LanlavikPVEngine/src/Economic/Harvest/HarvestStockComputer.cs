/*
 * Computes a harvest's stock for one harvest year by recursing back through PreviousHarvestYear.
 * Each year's begin stock is the previous year's ending stock, and the oldest year in the chain
 * starts from 0. Movements must be set before the two-argument Compute is called; the
 * three-argument overload sets it and then delegates.
 */
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class HarvestStockComputer
    {
        public Movements Movements
        {
            get;
            set;
        }

        public HarvestStockResult Compute(Utility.Harvest harvest, Utility.HarvestYear harvestYear)
        {
            // Default result with EndingStock 0, used as the previous year when there is none.
            var pres = new HarvestStockResult();
            if (harvestYear.PreviousHarvestYear != null)
            {
                // Recursion goes one level per earlier year, so every past year's movements are
                // re-totalled on each call.
                pres = Compute(harvest, harvestYear.PreviousHarvestYear);
            }

            var result = new HarvestStockResult();
            result.Harvest = harvest;
            result.HarvestYear = harvestYear;
            result.BeginStock = pres.EndingStock;

            // Null when this harvest has no movements in this year; all counters then stay 0 and
            // ending stock equals begin stock.
            var items = Movements.Get(harvest, harvestYear);
            if (items != null)
            {
                foreach (var item in items)
                {
                    // Kinds not listed here are ignored.
                    switch (item.Kind)
                    {
                        case ItemKind.StockgedInvoice:
                            result.StockedInvoice += item.Quantity;
                            break;
                        case ItemKind.PickedInvoice:
                            result.PickedInvoice += item.Quantity;
                            break;
                        case ItemKind.AutoConsumedInvoice:
                            result.AutoConsumedInvoice += item.Quantity;
                            break;
                        case ItemKind.DeliveredAction:
                            result.DeliveredAction += item.Quantity;
                            break;
                        case ItemKind.StockedAction:
                            result.StockedAction += item.Quantity;
                            break;
                        case ItemKind.DeliveredInvoice:
                            result.DeliveredInvoice += item.Quantity;
                            break;
                    }
                }
            }

            // DeliveredInvoice is totalled for reporting but does not change stock, and
            // DeliveredAction cancels out of Production, so only StockedAction adds. Example:
            // begin 100, delivered action 30, stocked action 20 (production 50), stocked invoice
            // 10, picked 5, auto-consumed 5: 100 + 50 − 30 − 10 − 5 − 5 = 100.
            result.EndingStock = pres.EndingStock + result.Production - result.DeliveredAction - result.StockedInvoice - result.PickedInvoice - result.AutoConsumedInvoice;
            
            return result;
        }

        public HarvestStockResult Compute(Utility.Harvest harvest, Utility.HarvestYear harvestYear, Movements movements)
        {
            var result = new HarvestStockResult();
            // A null movements argument returns an empty result with no harvest or year and leaves
            // Movements unchanged.
            if (movements == null)
            {
                return result;
            }

            // Stored on the instance, so later two-argument calls reuse these movements.
            Movements = movements;
            return Compute(harvest, harvestYear);
        }
    }
}
