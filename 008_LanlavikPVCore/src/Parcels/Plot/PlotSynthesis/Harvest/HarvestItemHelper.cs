/*
 * Helpers over harvest cockpit items: one shortens harvest names for display, and the other merges
 * items into one entry per HarvestId. The merge sums surfaces and stock figures and, for
 * multi-farm aggregation, also sums prices weighted by quantities.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Harvest
{
    public static class HarvestItemHelper
    {
        /// <summary>
        /// Names longer than this are cut to exactly this many characters.
        /// </summary>
        private const Int32 _maxChar = 10;

        public static string GetShortHarvestName(HarvestCockpitItem entity)
        {
            string result = entity.HarvestName;
            // A null HarvestName throws here because Length is read without a check; 'Winter
            // wheat' (12 characters) becomes 'Winter whe'.
            if (result.Length > _maxChar)
            {
                result = entity.HarvestName.Substring(0, _maxChar);
            }

            return result;
        }

        /// <summary>
        /// Mutates the items themselves: the first item seen for a HarvestId is stored in result,
        /// and later items with that id are added into it.
        /// </summary>
        public static void AggregateDatas(List<HarvestCockpitItem> harvestItemsToAffect, Dictionary<Guid, HarvestCockpitItem> result, bool isMultiFarmAggregation)
        {
            // A null list leaves result unchanged.
            if (harvestItemsToAffect is null)
            {
                return;
            }


            foreach (HarvestCockpitItem harvestItem in harvestItemsToAffect)
            {
                if (result.ContainsKey(harvestItem.HarvestId))
                {
                    result[harvestItem.HarvestId].TotalWorkedSurface += harvestItem.TotalWorkedSurface;
                    AggregateStockValues(harvestItem.Stock, result[harvestItem.HarvestId].Stock);
                    // Without multi-farm aggregation, the stored item keeps its own Price and
                    // later items' prices are not added.
                    if (isMultiFarmAggregation)
                    {
                        AggregatePriceValues(harvestItem, result[harvestItem.HarvestId].Price);
                    }
                }
                else
                {
                    if (isMultiFarmAggregation)
                    {
                        // Turns the averages into quantity-weighted totals so later items can
                        // simply be added: AveragePrice 10 with StockedInvoice 3 and PickedInvoice
                        // 2 becomes 50. No division back to an average happens in this class.
                        harvestItem.Price.AveragePrice = (harvestItem.Stock.StockedInvoice + harvestItem.Stock.PickedInvoice) * harvestItem.Price.AveragePrice;
                        harvestItem.Price.AverageUnitPrice = (harvestItem.Stock.DeliveredAction + harvestItem.Stock.StockedAction) * harvestItem.Price.AverageUnitPrice;
                    }

                    result.Add(harvestItem.HarvestId, harvestItem);
                }
            }
        }

        private static void AggregatePriceValues(HarvestCockpitItem harvestItemToAffect, HarvestCockpitItemPriceDetail harvestItemWithSum)
        {
            // Weights by the incoming item's own quantities: price 20 with 1 stocked and 4 picked
            // adds 100, taking 50 to 150.
            harvestItemWithSum.AveragePrice += (harvestItemToAffect.Stock.StockedInvoice + harvestItemToAffect.Stock.PickedInvoice) * harvestItemToAffect.Price.AveragePrice;
            harvestItemWithSum.AverageUnitPrice += (harvestItemToAffect.Stock.DeliveredAction + harvestItemToAffect.Stock.StockedAction) * harvestItemToAffect.Price.AverageUnitPrice;
        }

        private static void AggregateStockValues(HarvestCockpitItemStockDetail harvestItemToAffect, HarvestCockpitItemStockDetail harvestItemWithSum)
        {
            // Field-by-field sums of the eight stock figures into the accumulator.
            harvestItemWithSum.BeginStock += harvestItemToAffect.BeginStock;
            harvestItemWithSum.EndingStock += harvestItemToAffect.EndingStock;
            harvestItemWithSum.PickedInvoice += harvestItemToAffect.PickedInvoice;
            harvestItemWithSum.AutoConsumedInvoice += harvestItemToAffect.AutoConsumedInvoice;
            harvestItemWithSum.StockedInvoice += harvestItemToAffect.StockedInvoice;
            harvestItemWithSum.DeliveredInvoice += harvestItemToAffect.DeliveredInvoice;
            harvestItemWithSum.DeliveredAction += harvestItemToAffect.DeliveredAction;
            harvestItemWithSum.StockedAction += harvestItemToAffect.StockedAction;
        }
    }
}
