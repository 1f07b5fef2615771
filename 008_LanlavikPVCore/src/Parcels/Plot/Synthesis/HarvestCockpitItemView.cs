using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Harvest;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    public class HarvestCockpitItemView : EntityViewBase<HarvestCockpitItem>
    {
        public HarvestCockpitView Parent => ParentView as HarvestCockpitView;

        private decimal ConvertToYieldUnit(decimal v)
        {
            var parent = Parent;
            return parent == null ? v : parent.ConvertToYieldUnit(v);
        }

        private decimal ConvertDenomToYieldUnit(decimal v)
        {
            var parent = Parent;
            return parent == null ? v : parent.ConvertDenomToYieldUnit(v);
        }

        private string GetYieldUnitSymbol()
        {
            var parent = Parent;
            return parent == null ? string.Empty : parent.GetYieldUnitSymbol();
        }

        /// <summary>
        /// VisifireOrigin Property.
        /// </summary>
        public HarvestVisifireOrigin VisifireOrigin
        {
            get { return GetValue<HarvestVisifireOrigin>(VisifireOriginProperty); }
            set { SetValue<HarvestVisifireOrigin>(VisifireOriginProperty, value); }
        }

        public static readonly ViewValueProperty<HarvestCockpitItem, HarvestCockpitItemView, HarvestVisifireOrigin> VisifireOriginProperty = new ViewValueProperty<HarvestCockpitItem, HarvestCockpitItemView, HarvestVisifireOrigin>(nameof(VisifireOrigin), ViewPropertyOptions.None);
        public string ShortHarvestName
        {
            get
            {
                return HarvestItemHelper.GetShortHarvestName(Entity);
            }
        }

        /// <summary>
        /// Get the top title
        /// </summary>
        [DependOn("VisifireOrigin")]
        public string DetailTopTitle
        {
            get
            {
                string detailtTopTitle = string.Empty;
                switch (VisifireOrigin)
                {
                    case HarvestVisifireOrigin.Delay:
                        detailtTopTitle = "Core.Parcels.Plot.%Activity%.PlotSynthesisForm.HarvestDoughnutTitle";
                        break;
                    case HarvestVisifireOrigin.Invoicing:
                        detailtTopTitle = "Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceDoughnutTitle";
                        break;
                    case HarvestVisifireOrigin.Incomes:
                        detailtTopTitle = "Core.Parcels.Plot.PlotSynthesisForm.PickingAutoconsumingDoughnutTitle";
                        break;
                }

                var item = Entity;
                return ApplicationResources.Instance.GetString(detailtTopTitle, item.HarvestName, GetYieldUnitSymbol());
            }
        }

        /// <summary>
        /// Get the donut center title
        /// </summary>
        [DependOn("VisifireOrigin")]
        public decimal DonutCenterTitle
        {
            get
            {
                var item = Entity;
                switch (VisifireOrigin)
                {
                    case HarvestVisifireOrigin.Delay:
                        return decimal.Round(ConvertToYieldUnit(item.Stock.DeliveredAction + item.Stock.StockedAction), 2);

                    case HarvestVisifireOrigin.Invoicing:
                        return decimal.Round(ConvertToYieldUnit(item.Stock.StockedInvoice + item.Stock.DeliveredInvoice), 2);

                    case HarvestVisifireOrigin.Incomes:
                        return decimal.Round(ConvertToYieldUnit(item.Stock.PickedInvoice + item.Stock.AutoConsumedInvoice), 2);
                }
                throw new NotImplementedException();
            }
        }

        [DependOn("VisifireOrigin")]
        public HarvestItemDoughnutDetailUI HarvestCockpitItemStockDetailsUIRender
        {
            get
            {
                return ConstructHarvestCockpitItemStockDetailUIRender();
            }
        }

        #region Helpers

        private HarvestItemDoughnutDetailUI ConstructHarvestCockpitItemStockDetailUIRender()
        {
            var item = Entity;

            HarvestItemDoughnutDetailUI result = new HarvestItemDoughnutDetailUI();

            GaugePercentage gaugePercentage;
            string yieldUnitSymbol = GetYieldUnitSymbol();
            switch (VisifireOrigin)
            {
                case HarvestVisifireOrigin.Delay:
                    gaugePercentage = CalculatePercentageValues(item.Stock.DeliveredAction, item.Stock.StockedAction);

                    result.DeliveredDetail = new CommonDetailUI(gaugePercentage, decimal.Round(ConvertToYieldUnit(item.Stock.DeliveredAction), 2), yieldUnitSymbol, "#08892e");
                    result.DeliveredDetail.LabelText = ResourcesString.GetString("Core.Parcels.Plot.%Activity%.PlotSynthesisForm.Harvest") + " " + ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestLegendDelivery");

                    result.StockDetail = new CommonDetailUI(gaugePercentage, decimal.Round(ConvertToYieldUnit(item.Stock.StockedAction), 2), yieldUnitSymbol, "#37cc62");
                    result.StockDetail.LabelText = ResourcesString.GetString("Core.Parcels.Plot.%Activity%.PlotSynthesisForm.Harvest") + " " + ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestLegendStock");

                    break;

                case HarvestVisifireOrigin.Invoicing:
                    gaugePercentage = CalculatePercentageValues(item.Stock.DeliveredInvoice, item.Stock.StockedInvoice);

                    result.DeliveredDetail = new CommonDetailUI(gaugePercentage, decimal.Round(ConvertToYieldUnit(item.Stock.DeliveredInvoice), 2), yieldUnitSymbol, "#008DCC");
                    result.DeliveredDetail.ToolTipText = ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceLegend") + " " + ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestLegendDelivery");
                    result.DeliveredDetail.LabelText = ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceDeliveryLegend");

                    result.StockDetail = new CommonDetailUI(gaugePercentage, decimal.Round(ConvertToYieldUnit(item.Stock.StockedInvoice), 2), yieldUnitSymbol, "#8FDBF1");
                    result.StockDetail.ToolTipText = ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceLegend") + " " + ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestLegendStock");
                    result.StockDetail.LabelText = ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceStockLegend");

                    break;

                case HarvestVisifireOrigin.Incomes:
                    gaugePercentage = CalculatePercentageValues(item.Stock.PickedInvoice, item.Stock.AutoConsumedInvoice);

                    result.DeliveredDetail = new CommonDetailUI(gaugePercentage, decimal.Round(ConvertToYieldUnit(item.Stock.PickedInvoice), 2), yieldUnitSymbol, "#FFC90E");
                    result.DeliveredDetail.LabelText = ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.PickedLegend");

                    result.StockDetail = new CommonDetailUI(gaugePercentage, decimal.Round(ConvertToYieldUnit(item.Stock.AutoConsumedInvoice), 2), yieldUnitSymbol, "#FF7F27");
                    result.StockDetail.LabelText = ResourcesString.GetString("Core.Parcels.Plot.PlotSynthesisForm.AutoconsumedLegend");
                    break;

                default:
                    throw new NotImplementedException();
            }

            return result;
        }

        private static GaugePercentage CalculatePercentageValues(decimal? deliveryTotal, decimal? stockTotal)
        {
            const int MaxEndStockPercentage = 99;
            const int MaxEndDeliveryPercentage = 97;
            const int PercentByStockedValueCount = 1;
            GaugePercentage result = new GaugePercentage();
            decimal total = (deliveryTotal.Value + stockTotal.Value);
            if (total == 0)
            {
                return result;
            }

            //If stock and || delivery == 0 --> diviser par zéro
            if (deliveryTotal.Value == 0)
            {
                result.StartStockPercentage = 0;
                result.EndStockPercentage = result.TotalPercentage;

                result.StartDeliveryPercentage = null;
                result.EndDeliveryPercentage = null;

                return result;
            }

            if (stockTotal.Value == 0)
            {
                result.StartStockPercentage = null;
                result.EndStockPercentage = null;

                result.StartDeliveryPercentage = 0;
                result.EndDeliveryPercentage = result.TotalPercentage;

                return result;
            }

            //Ensure Delivery treatment
            result.StartDeliveryPercentage = 0;
            result.EndDeliveryPercentage = (int)(deliveryTotal.Value / total * result.TotalPercentage);

            //Cannot be 100%
            if (result.EndDeliveryPercentage == MaxEndStockPercentage)
            {
                result.EndDeliveryPercentage = MaxEndDeliveryPercentage;
            }

            //Ensure Stock treatment
            result.StartStockPercentage = result.EndDeliveryPercentage + PercentByStockedValueCount;
            result.EndStockPercentage = result.TotalPercentage - PercentByStockedValueCount;

            return result;
        }

        #endregion Helpers

        public decimal HarvestValue
        {
            get
            {
                var item = Entity;
                return ConvertToYieldUnit(item.Stock.DeliveredAction + item.Stock.StockedAction);
            }
        }

        public string HarvestTooltip
        {
            get
            {
                Guid unitId = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == (int)PlotKindName.Plot_Type).UnitId;
                LookupUnit unit = null;
                if (!unitId.IsNullOrEmpty())
                {
                    unit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }
                var item = Entity;
                decimal harvestValue = HarvestValue;
                decimal value = unit != null && unit.Conversion != 0 ? (TotalWorkedSurface.Value / unit.Conversion) : 0;
                decimal ratio = value != 0 ? harvestValue / value : 0;
                string unitSymbol = unit != null ? unit.Symbol : string.Empty;
                string yieldUnitSymbol = GetYieldUnitSymbol();
                string tooltip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestTooltip", decimal.Round(harvestValue, 2), yieldUnitSymbol, decimal.Round((decimal)ratio, 2), unitSymbol);
                return string.Join("\n", item.HarvestName, tooltip);
            }
        }

        public decimal HarvestInvoiceValue
        {
            get
            {
                var item = Entity;
                return ConvertToYieldUnit(item.Stock.StockedInvoice + item.Stock.DeliveredInvoice);
            }
        }

        public string HarvestInvoiceTooltip
        {
            get
            {
                var item = Entity;
                decimal totalStock = item.Stock.BeginStock + item.Stock.StockedAction + item.Stock.DeliveredAction;
                decimal invoicedHarvestPercentage = totalStock != 0 ? (item.Stock.StockedInvoice + item.Stock.DeliveredInvoice) / totalStock : 0;
                int yieldYear = item.YearId;
                string tooltip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceTooltip",
                    decimal.Round(this.HarvestInvoiceValue, 2),
                    this.GetYieldUnitSymbol(),
                    decimal.Round((decimal)(invoicedHarvestPercentage * 100), 2),
                    yieldYear
                                                );
                return string.Join("\n", item.HarvestName, tooltip);
            }
        }

        public decimal HarvestStockValue
        {
            get
            {
                var item = Entity;
                return ConvertToYieldUnit(item.Stock.EndingStock);
            }
        }

        public string HarvestStockTooltip
        {
            get
            {
                var item = Entity;
                string tooltip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestStockTooltip",
                    decimal.Round((decimal)this.HarvestStockValue, 2),
                    this.GetYieldUnitSymbol()
                                                );
                return string.Join("\n", item.HarvestName, tooltip);
            }
        }

        public decimal HarvestPickingAutoconsumptionValue
        {
            get
            {
                var item = Entity;
                return ConvertToYieldUnit(item.Stock.PickedInvoice + item.Stock.AutoConsumedInvoice);
            }
        }

        public string HarvestPickingAutoconsumptionTooltip
        {
            get
            {
                var item = Entity;
                decimal totalStock = item.Stock.BeginStock + item.Stock.DeliveredAction + item.Stock.StockedAction;
                decimal autoConsumedOrPickedPercentage = totalStock != 0 ? (item.Stock.PickedInvoice + item.Stock.AutoConsumedInvoice) / totalStock : 0;
                int yieldYear = item.YearId;
                string tooltip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestPickingAutoconsumptionTooltip",
                    decimal.Round(this.HarvestPickingAutoconsumptionValue, 2),
                    this.GetYieldUnitSymbol(),
                    decimal.Round((decimal)(autoConsumedOrPickedPercentage * 100), 2),
                    yieldYear
                                                );
                return string.Join("\n", item.HarvestName, tooltip);
            }
        }

        /// <summary>
        /// Get the common legend data
        /// </summary>
        [DependOn("VisifireOrigin")]
        public List<CommonDetailUI> CommonLegend
        {
            get
            {
                return GetCommonLegend();
            }
        }

        private List<CommonDetailUI> GetCommonLegend()
        {
            List<CommonDetailUI> commonLegendTotal = new List<CommonDetailUI>();
            commonLegendTotal.Add(HarvestCockpitItemStockDetailsUIRender.DeliveredDetail);
            commonLegendTotal.Add(HarvestCockpitItemStockDetailsUIRender.StockDetail);

            var item = Entity;

            switch (VisifireOrigin)
            {
                case HarvestVisifireOrigin.Delay:
                    CommonDetailUI commonLegend = new CommonDetailUI();
                    commonLegend.UnitSymbol = GetYieldUnitSymbol();
                    commonLegend.Value = decimal.Round(ConvertToYieldUnit(item.Stock.DeliveredAction + item.Stock.StockedAction), 2);
                    commonLegend.LabelText = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceLegendTotalTitle");
                    commonLegend.Color = Brushes.Transparent;
                    commonLegendTotal.Add(commonLegend);
                    break;

                case HarvestVisifireOrigin.Invoicing:
                    commonLegend = new CommonDetailUI();
                    commonLegend.UnitSymbol = GetYieldUnitSymbol();
                    commonLegend.Value = decimal.Round(ConvertToYieldUnit(item.Stock.StockedInvoice + item.Stock.DeliveredInvoice), 2);
                    commonLegend.LabelText = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.HarvestInvoiceLegendTotalTitle");
                    commonLegend.Color = Brushes.Transparent;
                    commonLegendTotal.Add(commonLegend);
                    break;

                case HarvestVisifireOrigin.Incomes:
                    commonLegend = new CommonDetailUI();
                    commonLegend.UnitSymbol = GetYieldUnitSymbol();
                    commonLegend.Value = decimal.Round(ConvertToYieldUnit(item.Stock.PickedInvoice + item.Stock.AutoConsumedInvoice), 2);
                    commonLegend.LabelText = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.Total");
                    commonLegend.Color = Brushes.Transparent;
                    commonLegendTotal.Add(commonLegend);
                    break;
            }

            return commonLegendTotal;
        }


        /// <summary>
        /// Determine if the other detail Labels are visible.
        /// </summary>
        public Visibility DisplayOtherDetail
        {
            get { return GetValue<Visibility>(DisplayOtherDetailProperty); }
            set { SetValue<Visibility>(DisplayOtherDetailProperty, value); }
        }

        /// <summary>
        /// Determine if the Common Labels are visible.
        /// </summary>
        public Visibility DisplayCommonDetail
        {
            get { return GetValue<Visibility>(DisplayCommonDetailProperty); }
            set { SetValue<Visibility>(DisplayCommonDetailProperty, value); }
        }

        /// <summary>
        /// Determine if the PMV Labels are visible.
        /// </summary>
        public Visibility DisplayPMVDetail
        {
            get { return GetValue<Visibility>(DisplayPMVDetailProperty); }
            set { SetValue<Visibility>(DisplayPMVDetailProperty, value); }
        }

        public string TrendArrow
        {
            get
            {
                if (Trend >= 0)
                {
                    return Trend == 0 ? "EqualArrow" : "RisingArrow";
                }
                else
                {
                    return "DownArrow";
                }
            }
        }

        public string TrendColor
        {
            get
            {
                if (Trend >= 0)
                {
                    return Trend == 0 ? "Orange" : "Green";
                }
                else
                {
                    return "Red";
                }
            }
        }

        public static Brush PMVLegendColor => (Brush)new BrushConverter().ConvertFrom("#008DCC");

        public string TrendLabel
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0:+0.##;-0.##;0} {1} / {2}", Trend, CurrencySymbol, GetYieldUnitSymbol()); }
        }

        public decimal Trend
        {
            get
            {
                HarvestCockpitItem item = this.Entity;
                decimal actualValue = ConvertDenomToYieldUnit(item.Price.AveragePrice);
                decimal precedenValue = ConvertDenomToYieldUnit(item.Price.PreviousAveragePrice);

                return actualValue - precedenValue;
            }
        }

        private string CurrencySymbol { get; } = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol;

        public string ActualPMVLabel
        {
            get
            {
                HarvestCockpitItem item = this.Entity;
                decimal actualValue = this.ConvertDenomToYieldUnit(item.Price.AveragePrice);
                return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1} / {2}", actualValue, this.CurrencySymbol, this.GetYieldUnitSymbol());
            }
        }

        [DependOn(nameof(VisifireOrigin))]
        public bool EnableTooltipVisibility
        {
            get
            {
                EconomicUserSettings settings = SettingsManager.GetSettings<EconomicUserSettings>();
                return this.VisifireOrigin == HarvestVisifireOrigin.Invoicing && settings.HarvestPriceKindId == (int)HarvestPriceKind.Price;
            }
        }

        [DependOn("VisifireOrigin")]
        public string FirstRangeLabel
        {
            get
            {
                if (this.VisifireOrigin != HarvestVisifireOrigin.Invoicing)
                {
                    return string.Empty;
                }

                HarvestCockpitItem item = this.Entity;
                decimal deliveredInvoice = ConvertToYieldUnit(item.Stock.DeliveredInvoice);
                return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1} / {2}", deliveredInvoice, GetYieldUnitSymbol(), RangeLabelPriceToDisplay());
            }
        }

        private string RangeLabelPriceToDisplay()
        {
            HarvestCockpitItem item = this.Entity;
            decimal priceToDisplay = DisplayPMVDetail == Visibility.Visible ? item.Price.AveragePrice : item.Price.AverageUnitPrice;
            priceToDisplay = ConvertDenomToYieldUnit(priceToDisplay);
            return string.Format(CultureInfo.CurrentCulture, "{0:0.##} ({1}/{2})", priceToDisplay, CurrencySymbol, GetYieldUnitSymbol());
        }

        [DependOn("VisifireOrigin")]
        public string SecondRangeLabel
        {
            get
            {
                if (this.VisifireOrigin != HarvestVisifireOrigin.Invoicing)
                {
                    return string.Empty;
                }

                HarvestCockpitItem item = this.Entity;
                decimal stockedInvoice = ConvertToYieldUnit(item.Stock.StockedInvoice);
                return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1} / {2}", stockedInvoice, GetYieldUnitSymbol(), RangeLabelPriceToDisplay());
            }
        }

        public string PMVLegendTooltip
        {
            get
            {
                HarvestCockpitItem item = this.Entity;
                decimal previousPrice = decimal.Round(ConvertDenomToYieldUnit(item.Price.PreviousAveragePrice), 2);
                decimal actualPrice = decimal.Round(ConvertDenomToYieldUnit(item.Price.AveragePrice), 2);
                decimal PMVtrend = actualPrice - previousPrice;

                string currencyYield = this.CurrencySymbol + "/" + this.GetYieldUnitSymbol();
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.PMVTrendTooltip", previousPrice.ToString() + currencyYield, actualPrice.ToString() + currencyYield, PMVtrend >= 0 ? "+" + PMVtrend.ToString() + currencyYield : PMVtrend.ToString() + currencyYield);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string HarvestName
        {
            get { return GetValue<string>(HarvestNameProperty); }
            set { SetValue<string>(HarvestNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UnitId
        {
            get { return GetValue<Guid>(UnitIdProperty); }
            set { SetValue<Guid>(UnitIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestId
        {
            get { return GetValue<Guid>(HarvestIdProperty); }
            set { SetValue<Guid>(HarvestIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HarvestCockpitItemStockDetailView Stock
        {
            get { return GetValue<HarvestCockpitItemStockDetailView>(StockProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HarvestCockpitItemPriceDetailView Price
        {
            get { return GetValue<HarvestCockpitItemPriceDetailView>(PriceProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? YearId
        {
            get { return GetValue<int?>(YearIdProperty); }
            set { SetValue<int?>(YearIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalWorkedSurface
        {
            get { return GetValue<decimal?>(TotalWorkedSurfaceProperty); }
            set { SetValue<decimal?>(TotalWorkedSurfaceProperty, value); }
        }

        public static readonly ViewBase<HarvestCockpitItem>.ViewValueProperty<HarvestCockpitItemView, Visibility> DisplayOtherDetailProperty = new ViewBase<HarvestCockpitItem>.ViewValueProperty<HarvestCockpitItemView, Visibility>(nameof(DisplayOtherDetail));
        public static readonly ViewBase<HarvestCockpitItem>.ViewValueProperty<HarvestCockpitItemView, Visibility> DisplayCommonDetailProperty = new ViewBase<HarvestCockpitItem>.ViewValueProperty<HarvestCockpitItemView, Visibility>(nameof(DisplayCommonDetail));
        public static readonly ViewBase<HarvestCockpitItem>.ViewValueProperty<HarvestCockpitItemView, Visibility> DisplayPMVDetailProperty = new ViewBase<HarvestCockpitItem>.ViewValueProperty<HarvestCockpitItemView, Visibility>(nameof(DisplayPMVDetail));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<HarvestCockpitItem, HarvestCockpitItemView> HarvestCockpitItemViewInstance = new EntityInstanceProperty<HarvestCockpitItem, HarvestCockpitItemView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, string> HarvestNameProperty = new EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, string>("HarvestName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, Guid> UnitIdProperty = new EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, Guid>("UnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, Guid> HarvestIdProperty = new EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, Guid>("HarvestId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<HarvestCockpitItem, HarvestCockpitItemView, HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView> StockProperty = new EntityReferenceProperty<HarvestCockpitItem, HarvestCockpitItemView, HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView>("Stock");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<HarvestCockpitItem, HarvestCockpitItemView, HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView> PriceProperty = new EntityReferenceProperty<HarvestCockpitItem, HarvestCockpitItemView, HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView>("Price");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, int?> YearIdProperty = new EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, int?>("YearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, decimal?> TotalWorkedSurfaceProperty = new EntityValueProperty<HarvestCockpitItem, HarvestCockpitItemView, decimal?>("TotalWorkedSurface");
    }
}
