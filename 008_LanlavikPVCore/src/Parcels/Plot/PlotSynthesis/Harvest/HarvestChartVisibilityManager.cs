/*
 * Sets WPF Visibility flags on harvest cockpit views and their items. The defaults collapse the
 * detail panels and clear ShowError. CalculateHarvestDetailVisibility opens an item's panels based
 * on its VisifireOrigin, an eco-rights flag and a price kind id.
 */
using System.Windows;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;

namespace Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Harvest
{
    public static class HarvestChartVisibilityManager
    {
        public static void InitDefaultVisibility(HarvestCockpitView result)
        {
            result.DisplayDetail = Visibility.Collapsed;
            result.ShowError = false;
        }

        /// <summary>
        /// Collapses the view's detail and, for each item, the other and common details;
        /// DisplayPMVDetail is left as it was.
        /// </summary>
        public static void InitDefaultItemsVisibilities(HarvestCockpitView result)
        {
            result.DisplayDetail = Visibility.Collapsed;
            foreach (HarvestCockpitItemView harvestCockpitItemView in result.HarvestCockpitItems)
            {
                InitDefaultItemVisibility(harvestCockpitItemView);
            }
        }

        public static void InitDefaultItemVisibility(HarvestCockpitItemView result)
        {
            result.DisplayOtherDetail = Visibility.Collapsed;
            result.DisplayCommonDetail = Visibility.Collapsed;
        }

        public static void CalculateHarvestDetailVisibility(HarvestCockpitItemView entityView, bool hasEcoRight, short harvestPriceKindId)
        {
            HarvestVisifireOrigin origin = entityView.VisifireOrigin;
            // Stock, Action and Unit origins show the common detail plus exactly one of the other
            // and PMV details.
            if (origin == HarvestVisifireOrigin.Stock || origin == HarvestVisifireOrigin.Action || origin == HarvestVisifireOrigin.Unit)
            {
                entityView.DisplayCommonDetail = Visibility.Visible;
                // PMV replaces the other detail only with eco rights, a Stock origin and a price
                // kind id equal to HarvestDetailPriceKind.Stock.
                if (hasEcoRight && origin == HarvestVisifireOrigin.Stock && harvestPriceKindId == (short)HarvestDetailPriceKind.Stock)
                {
                    entityView.DisplayOtherDetail = Visibility.Collapsed;
                    entityView.DisplayPMVDetail = Visibility.Visible;
                }
                else
                {
                    entityView.DisplayOtherDetail = Visibility.Visible;
                    entityView.DisplayPMVDetail = Visibility.Collapsed;
                }
            }
            else
            {
                // Other origins hide the other and PMV details but leave DisplayCommonDetail
                // unchanged.
                entityView.DisplayOtherDetail = Visibility.Collapsed;
                entityView.DisplayPMVDetail = Visibility.Collapsed;
            }
        }

        internal static void ResetAllVisibilities(HarvestCockpitView result)
        {
            // Items first, then the view; both steps set DisplayDetail to Collapsed.
            InitDefaultItemsVisibilities(result);
            InitDefaultVisibility(result);
        }
    }
}
