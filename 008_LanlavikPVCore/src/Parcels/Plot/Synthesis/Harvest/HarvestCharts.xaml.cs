/*
 * Turns clicks on chart series into updates of the module's current harvest cockpit item. The
 * constructor hooks four series of the HarvestGlobalCost chart. Three handlers take the item bound
 * to the clicked data point, stamp it with the series it came from (Price, Invoice or
 * PickingAutoconsumption) and pass it to Module. The ending-stock handler passes null instead.
 */
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Visifire.Charts;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis.Harvest
{
    public partial class HarvestCharts : UIControl
    {
        /// <summary>
        /// Must be assigned before the first click, because UpdateHarvestDetailed dereferences it.
        /// </summary>
        public PlotSynthesisModule Module { get; set; }

        public HarvestCharts()
        {
            // Runs first because it creates the HarvestGlobalCost element whose series are
            // subscribed to below.
            InitializeComponent();
            HarvestGlobalCost.HarvestDataSeries.MouseLeftButtonDown += HarvestDataSeries_MouseLeftButtonDown;
            HarvestGlobalCost.HarvestInvoiceDataSeries.MouseLeftButtonDown += HarvestInvoiceDataSeries_MouseLeftButtonDown;
            HarvestGlobalCost.HarvestEndingStockDataSeries.MouseLeftButtonDown += HarvestEndingStockDataSeries_MouseLeftButtonDown;
            HarvestGlobalCost.HarvestPickingAutoconsumptionDataSeries.MouseLeftButtonDown += HarvestPickingAutoconsumptionDataSeries_MouseLeftButtonDown;
        }

        private void HarvestEndingStockDataSeries_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the ending-stock series send null, so no item or origin reaches the
            // module.
            HarvestCockpitItemView HarvestCockpitItemView = null;
            UpdateHarvestDetailed(HarvestCockpitItemView);
        }

        private void HarvestInvoiceDataSeries_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var HarvestCockpitItemView = GetHarvestCockpitItemViewFromVisifireElement(e);
            HarvestCockpitItemView.VisifireOrigin = HarvestVisifireOrigin.Invoice;

            UpdateHarvestDetailed(HarvestCockpitItemView);
        }

        private void HarvestDataSeries_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var HarvestCockpitItemView = GetHarvestCockpitItemViewFromVisifireElement(e);
            HarvestCockpitItemView.VisifireOrigin = HarvestVisifireOrigin.Price;

            UpdateHarvestDetailed(HarvestCockpitItemView);
        }

        private void HarvestPickingAutoconsumptionDataSeries_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var HarvestCockpitItemView = GetHarvestCockpitItemViewFromVisifireElement(e);
            HarvestCockpitItemView.VisifireOrigin = HarvestVisifireOrigin.PickingAutoconsumption;

            UpdateHarvestDetailed(HarvestCockpitItemView);
        }

        private static HarvestCockpitItemView GetHarvestCockpitItemViewFromVisifireElement(MouseButtonEventArgs eventArgs)
        {
            // The clicked Path's Tag holds the Visifire ElementData, whose Element is the
            // DataPoint bound to the item. A click whose source or tag does not match this chain
            // throws.
            var harvestCockpitItemView = (HarvestCockpitItemView)((DataPoint)((ElementData)((Path)eventArgs.OriginalSource).Tag).Element).DataContext;
            return harvestCockpitItemView;
        }

        private void UpdateHarvestDetailed(object view)
        {
            // Passes the value through unchanged, null included.
            Module.UpdateCurrentHarvestCockpitItem(view);
        }
    }
}
