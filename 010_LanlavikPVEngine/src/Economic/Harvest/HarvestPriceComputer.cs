/*
 * Computes a weighted average price per harvest for one harvest year from the invoice movements in
 * Movements, which must be set before Compute is called. DeliveredInvoice movements go into the
 * inbound totals, and StockgedInvoice, PickedInvoice and AutoConsumedInvoice movements into the
 * outbound totals. Action movements are not read. The single-harvest overload fills one
 * HarvestPrice. The Harvests overload repeats it for each harvest and gathers the results in a
 * HarvestPrices keyed by harvest id.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class HarvestPriceComputer
    {
        public Movements Movements
        {
            get;
            set;
        }

        public HarvestPrice Compute(Utility.Harvest harvest, System.Guid farmId, HarvestYear harvestYear)
        {
            var price = new HarvestPrice();
            price.FarmId = farmId;
            price.Harvest = harvest;
            price.HarvestYearId = harvestYear.HarvestYearId;

            // Null means no movement of that group was found; the final test relies on this to
            // tell "no invoices" from "invoices summing to zero".
            decimal? inboundQt = null;
            decimal? inboundValue = null;
            decimal? outboundQt = null;
            decimal? outboundValue = null;

            var deliveredInvoice = Movements.Get(harvest, harvestYear, ItemKind.DeliveredInvoice);
            if (deliveredInvoice != null)
            {
                inboundQt = deliveredInvoice.Sum(item => item.Quantity);
                // A movement without a price adds zero value but still adds its quantity, which
                // lowers the average.
                inboundValue = deliveredInvoice.Sum(item => item.Price.GetValueOrDefault() * item.Quantity);
            }

            var stockedInvoiceMov = Movements.Get(harvest, harvestYear, ItemKind.StockgedInvoice);
            if (stockedInvoiceMov != null)
            {
                // GetValueOrDefault turns a still-null running total into 0, so the three outbound
                // kinds add up into one sum.
                outboundQt = outboundQt.GetValueOrDefault() + stockedInvoiceMov.Sum(item => item.Quantity);
                outboundValue = outboundValue.GetValueOrDefault() + stockedInvoiceMov.Sum(item => item.Price.GetValueOrDefault() * item.Quantity);
            }

            var pickedInvoiceMov = Movements.Get(harvest, harvestYear, ItemKind.PickedInvoice);
            if (pickedInvoiceMov != null)
            {
                outboundQt = outboundQt.GetValueOrDefault() + pickedInvoiceMov.Sum(item => item.Quantity);
                outboundValue = outboundValue.GetValueOrDefault() + pickedInvoiceMov.Sum(item => item.Price.GetValueOrDefault() * item.Quantity);
            }

            var autoConsumerInvoice = Movements.Get(harvest, harvestYear, ItemKind.AutoConsumedInvoice);
            if (autoConsumerInvoice != null)
            {
                outboundQt = outboundQt.GetValueOrDefault() + autoConsumerInvoice.Sum(item => item.Quantity);
                outboundValue = outboundValue.GetValueOrDefault() + autoConsumerInvoice.Sum(item => item.Price.GetValueOrDefault() * item.Quantity);
            }

            // When no invoice movement matched at all, AveragePrice is left unassigned.
            if (inboundQt != null || outboundQt != null)
            {
                var totalQt = outboundQt.GetValueOrDefault() + inboundQt.GetValueOrDefault();
                var totalValue = outboundValue.GetValueOrDefault() + inboundValue.GetValueOrDefault();
                // Inbound and outbound are added together the same way. Example: delivered 10 at 2
                // plus picked 5 at 4 gives 40 / 15 ≈ 2.67. A zero total quantity, such as +5 and
                // −5, yields 0 instead of dividing by zero.
                price.AveragePrice = totalQt != 0 ? totalValue / totalQt : 0;
            }

            return price;
        }

        public HarvestPrices Compute(Utility.Harvests harvests, System.Guid farmId, HarvestYear harvestYear)
        {
            var prices = new HarvestPrices();

            // HarvestPrices keys by harvest id, so two harvests sharing an id keep only the later
            // price.
            foreach (var item in harvests.Content)
            {
                var price = Compute(item, farmId, harvestYear);
                prices.Add(price);
            }

            return prices;
        }
    }
}
