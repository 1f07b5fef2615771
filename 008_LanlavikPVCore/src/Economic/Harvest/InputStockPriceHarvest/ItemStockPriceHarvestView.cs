using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Economic.Harvest;

namespace Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest
{
    public class ItemStockPriceHarvestView : global::Lanlavik.Windows.Data.EntityViewBase<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest>
    {
        public string IconId
        {
            get
            {
                switch (ItemKind)
                {
                    case ItemKind.MovementFact:
                    case ItemKind.RefundFact:
                        return "IconeSaisieFacturesFourn";
                    case ItemKind.RefundAuto:
                    case ItemKind.RefundPicking:
                        return "Icone-5544BD32";
                    case ItemKind.OpMovement:
                    case ItemKind.OpPhy:
                        return "IconeSaisieIntervention";
                    default:
                        return string.Empty;
                }
            }
        }

        public InputStockPriceHarvestModule StockModule
        {
            get { return Module as InputStockPriceHarvestModule; }
        }

        public string KindLabel
        {
            get
            {
                switch (ItemKind)
                {
                    case ItemKind.Begin:
                        return StockModule.BeginStockHeader.Replace("\n", " ");
                    case ItemKind.RefundPicking:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.PickingInvoice");
                    case ItemKind.RefundAuto:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.AutoConsumptionInvoice");
                    case ItemKind.MovementFact:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.DeliveredInvoice");
                    case ItemKind.RefundFact:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.StockedInvoice");
                    case ItemKind.OpPhy:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.StockedAction");
                    case ItemKind.OpMovement:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.DeliveredAction");
                    case ItemKind.End:
                        return StockModule.EndingStockHeader.Replace("\n", " ");
                    default:
                        return string.Empty;
                }
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView> ItemStockPriceHarvestViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<global::System.DateTime>> DateItemProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<global::System.DateTime>>("DateItem");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.DateTime> DateItem
        {
            get
            {
                return GetValue<global::System.Nullable<global::System.DateTime>>(DateItemProperty);
            }
            set
            {
                SetValue<global::System.Nullable<global::System.DateTime>>(DateItemProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Guid> ItemIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Guid>("ItemId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid ItemId
        {
            get
            {
                return GetValue<global::System.Guid>(ItemIdProperty);
            }
            set
            {
                SetValue<global::System.Guid>(ItemIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::Lanlavik.PV.Common.Economic.Harvest.ItemKind> ItemKindProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::Lanlavik.PV.Common.Economic.Harvest.ItemKind>("ItemKind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.PV.Common.Economic.Harvest.ItemKind ItemKind
        {
            get
            {
                return GetValue<global::Lanlavik.PV.Common.Economic.Harvest.ItemKind>(ItemKindProperty);
            }
            set
            {
                SetValue<global::Lanlavik.PV.Common.Economic.Harvest.ItemKind>(ItemKindProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>> QuantityProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>>("Quantity");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> Quantity
        {
            get
            {
                return GetValue<global::System.Nullable<decimal>>(QuantityProperty);
            }
            set
            {
                SetValue<global::System.Nullable<decimal>>(QuantityProperty, value);
            }
        }

        public string StrQuantity
        {
            get
            {
                switch (this.ItemKind)
                {
                    case ItemKind.RefundFact:
                    case ItemKind.RefundPicking:
                    case ItemKind.RefundAuto:
                        return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:+###,###,##0.00;-###,###,##0.00;0.00}", -this.StockPriceHarvestView.Convert(this.Quantity));
                    case ItemKind.OpPhy:
                        return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:+###,###,##0.00;-###,###,##0.00;0.00}", this.StockPriceHarvestView.Convert(this.Quantity));
                    default:
                        return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,###,##0.00;}", this.StockPriceHarvestView.Convert(this.Quantity));
                }
            }
        }

        public StockPriceHarvestView StockPriceHarvestView
        {
            get { return this.ParentView as StockPriceHarvestView; }
        }

        public string StrWorkedSurfaceInUserUnit
        {
            get
            {
                if (this.ItemKind == ItemKind.OpMovement || this.ItemKind == ItemKind.OpPhy)
                {
                    var format = Lanlavik.PV.Common.Parcel.ParcelRule.SurfaceFormat(this.StockModule.UnitSettings, Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.MainSurface);
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:" + format + "}", WorkedSurfaceInUserUnit);
                }
                return string.Empty;
            }
        }

        public decimal WorkedSurfaceInUserUnit
        {
            get
            {
                return this.WorkedSurface.HasValue ? this.WorkedSurface.Value / this.StockModule.PlotUnit.Conversion : decimal.Zero;
            }
        }

        public string StrYield
        {
            get
            {
                if (this.ItemKind == ItemKind.OpMovement || this.ItemKind == ItemKind.OpPhy)
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,##0.00}", this.Yield);
                }
                return string.Empty;
            }
        }
        public decimal Yield
        {
            get
            {
                return this.Quantity.HasValue && this.WorkedSurfaceInUserUnit != decimal.Zero ? this.StockPriceHarvestView.Convert(this.Quantity).Value / this.WorkedSurfaceInUserUnit : decimal.Zero;
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>> WorkedSurfaceProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>>("WorkedSurface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> WorkedSurface
        {
            get
            {
                return GetValue<global::System.Nullable<decimal>>(WorkedSurfaceProperty);
            }
            set
            {
                SetValue<global::System.Nullable<decimal>>(WorkedSurfaceProperty, value);
            }
        }

        public string StrStock
        {
            get
            {
                if (this.ItemKind == ItemKind.End || this.ItemKind == ItemKind.Begin)
                    return string.Empty;
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,###,##0.00}", this.StockPriceHarvestView.Convert(this.Stock));
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>> PriceProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>>("Price");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> Price
        {
            get
            {
                return GetValue<global::System.Nullable<decimal>>(PriceProperty);
            }
            set
            {
                SetValue<global::System.Nullable<decimal>>(PriceProperty, value);
            }
        }

        public string StrPrice
        {
            get
            {
                switch (this.ItemKind)
                {
                    case ItemKind.MovementFact:
                    case ItemKind.RefundFact:
                    case ItemKind.RefundPicking:
                    case ItemKind.RefundAuto:
                        return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,##0.00}", this.StockPriceHarvestView.ReverseConvert(this.Price));
                    default:
                        return string.Empty;
                }
            }
        }

        public string StrAmount
        {
            get
            {
                switch (this.ItemKind)
                {
                    case ItemKind.MovementFact:
                    case ItemKind.RefundFact:
                    case ItemKind.RefundPicking:
                    case ItemKind.RefundAuto:
                        return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,##0.00}", this.StockPriceHarvestView.ReverseConvert(this.Price) * this.StockPriceHarvestView.Convert(this.Quantity));
                    default:
                        return string.Empty;
                }
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>> StockProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, global::System.Nullable<decimal>>("Stock");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> Stock
        {
            get
            {
                return GetValue<global::System.Nullable<decimal>>(StockProperty);
            }
            set
            {
                SetValue<global::System.Nullable<decimal>>(StockProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, string> CodeProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.Harvest.ItemStockPriceHarvest, global::Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest.ItemStockPriceHarvestView, string>("Code");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get
            {
                return GetValue<string>(CodeProperty);
            }
            set
            {
                SetValue<string>(CodeProperty, value);
            }
        }

        public string ToolTip
        {
            get
            {
                switch (this.ItemKind)
                {
                    case ItemKind.MovementFact:
                    case ItemKind.RefundFact:
                    case ItemKind.RefundPicking:
                    case ItemKind.RefundAuto:
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.ToolTipDoubleClick");
                    case ItemKind.OpPhy:
                    case ItemKind.OpMovement:
                        var function = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("99");
                        if (function != null && function.RightType != Rights.RightType.Nothing)
                            return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.ToolTipDoubleClick");
                        break;
                }
                return null;
            }
        }
    }
}
