/*
 * Shows and edits one supply's stock and price figures for a StockPriceSupply entity, using the
 * property descriptors built in the static constructor. Stored quantities and prices are rescaled
 * by Conversion: Convert divides a quantity by it, and ReverseConvert multiplies a price by it. A
 * price typed through PriceConvert is divided back before it is stored. The ending stock value is
 * converted stock times a converted price. Whether that price comes from Price or from
 * EndingStockPrice depends on the owning InputStockPriceSupplyModule's SupplyPriceKindId. The
 * colour and tooltip properties are derived from these values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Media;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Engine.DataAccess.Stock;

namespace Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply {
    public class StockPriceSupplyView : EntityViewBase<StockPriceSupply> {
        /// <summary>
        /// Each static descriptor stands for one stored value of the entity, and the instance
        /// properties at the end of the class read and write through GetValue and SetValue with it.
        /// </summary>
        public static readonly EntityInstanceProperty<StockPriceSupply, StockPriceSupplyView> StockPriceSupplyViewInstance;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> EndingStockProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> EndingStockPreviousProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, Guid> FarmIdProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string> FarmNameProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, Guid> SupplyIdProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string> SupplyKindNameProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string> SupplyNameProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> TotalConsumptionProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> TotalInvoiceProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> TotalPickedProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string> UnitSupplyProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, bool?> IsSupplyUsedProperty;
        public static readonly EntityListProperty<StockPriceSupply, StockPriceSupplyView, ItemStockPriceSupply, ItemStockPriceSupplyView> ItemStockPriceSuppliesProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> TotalGapInventoryProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> PriceProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, Guid> HarvestYearIdProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, bool?> IsStockNotConsistencyProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> WeightedAveragePriceProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> EndingStockPriceProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?> ConversionProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string> BotanicalSpeciesNameProperty;
        public static readonly EntityValueProperty<StockPriceSupply, StockPriceSupplyView, System.DateTime?> LastDateForUseProperty;

        /// <summary>
        /// Each descriptor's string matches the view property that reads it, and it is the name
        /// that DependOn and RaisePropertyChanged refer to, so a rename must change all of them
        /// together.
        /// </summary>
        static StockPriceSupplyView() {
            StockPriceSupplyViewInstance = new EntityInstanceProperty<StockPriceSupply, StockPriceSupplyView>();
            EndingStockProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("EndingStock");
            EndingStockPreviousProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("EndingStockPrevious");
            FarmIdProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, Guid>("FarmId");
            FarmNameProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string>("FarmName");
            SupplyIdProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, Guid>("SupplyId");
            SupplyKindNameProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string>("SupplyKindName");
            SupplyNameProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string>("SupplyName");
            TotalConsumptionProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("TotalConsumption");
            TotalInvoiceProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("TotalInvoice");
            TotalPickedProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("TotalPicked");
            UnitSupplyProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string>("UnitSupply");
            IsSupplyUsedProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, bool?>("IsSupplyUsed");
            ItemStockPriceSuppliesProperty = new EntityListProperty<StockPriceSupply, StockPriceSupplyView, ItemStockPriceSupply, ItemStockPriceSupplyView>("ItemStockPriceSupplies");
            TotalGapInventoryProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("TotalGapInventory");
            PriceProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("Price");
            HarvestYearIdProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, Guid>("HarvestYearId");
            IsStockNotConsistencyProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, bool?>("IsStockNotConsistency");
            WeightedAveragePriceProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("WeightedAveragePrice");
            EndingStockPriceProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("EndingStockPrice");
            ConversionProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, decimal?>("Conversion");
            BotanicalSpeciesNameProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, string>("BotanicalSpeciesName");
            LastDateForUseProperty = new EntityValueProperty<StockPriceSupply, StockPriceSupplyView, System.DateTime?>("LastDateForUse");
            // The lower bound of zero applies to the stored Price, which is also the value that
            // the PriceConvert setter writes.
            PriceProperty.MinValue = 0;
        }

        /// <summary>
        /// A new brush is built on every read, and the checks run in order: an inconsistent stock
        /// shows blue even when it is negative, a negative stock shows red, and anything else,
        /// including a null stock, shows black.
        /// </summary>
        public SolidColorBrush EndingStockForeground {
            get {
                // IsStockNotConsistency must hold a value here, because reading Value from an
                // empty bool? throws.
                if (IsStockNotConsistency.Value) { return new SolidColorBrush(Colors.Blue); }
                {
                    var tmp = EndingStock;
                    if (tmp < 0 && tmp != null) { return new SolidColorBrush(Colors.Red); }
                    return new SolidColorBrush(Colors.Black);
                }

            }
        }

        /// <summary>
        /// Only a positive converted stock yields a value; a zero, negative or null stock gives
        /// null. For example, EndingStock 500 with Conversion 10 gives 50, and Price 3
        /// reverse-converts to 30, so the result is 1500, the same as 500 times 3.
        /// </summary>
        [DependOn("EndingStock", "Price", "EndingStockPrice")]
        public decimal? EndingStockValue {
            get {
                var endingStockConvert = EndingStockConvert;
                if (endingStockConvert != null) {
                    endingStockConvert = EndingStockConvert;
                    if (endingStockConvert.Value > 0) {
                        // When SupplyPriceKindId is 2 the converted Price is used; any other kind
                        // uses the converted EndingStockPrice. A null price in either branch gives
                        // null.
                        if (((InputStockPriceSupplyModule)Module).SupplyPriceKindId == 2) {
                            var value = EndingStockConvert.Value;
                            endingStockConvert = PriceConvert;
                            if (endingStockConvert == null) { return default(decimal?); }
                            return value * endingStockConvert;
                        }
                        else {
                            var value = EndingStockConvert.Value;
                            endingStockConvert = ReverseConvert(EndingStockPrice);
                            if (endingStockConvert == null) { return default(decimal?); }
                            return value * endingStockConvert;
                        }

                    }
                }
                // This is reached when the converted stock is null or not above zero.
                endingStockConvert = null;
                return endingStockConvert;
            }
        }

        /// <summary>
        /// This picks the same unconverted price that EndingStockValue uses, so the tooltip can
        /// show it after ReverseConvert with the same factor.
        /// </summary>
        private decimal? AbastracPrice { get { return ((InputStockPriceSupplyModule)Module).SupplyPriceKindId == 2 ? Price : EndingStockPrice; } }

        public string EndingStockValueToolTip {
            get {
                // The tooltip appears only when there is a positive stock value. Its arguments are
                // the value, the converted price, the converted stock and the localized name of
                // the current price kind. The format string prefixes positive numbers with "+" and
                // negative ones with "-", and prints zero as "0.00" with no sign.
                if (EndingStockValue.HasValue && EndingStockValue.Value > 0) { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockValueToolTip", string.Format(CultureInfo.CurrentCulture, "{0:+###,###,##0.00;-###,###,##0.00;0.00}", EndingStockValue), string.Format(CultureInfo.CurrentCulture, "{0:+###,###,##0.00;-###,###,##0.00;0.00}", ReverseConvert(AbastracPrice)), string.Format(CultureInfo.CurrentCulture, "{0:+###,###,##0.00;-###,###,##0.00;0.00}", EndingStockConvert), ApplicationResources.Instance.GetString(EnumHelper.GetResourceId((SupplyPriceKind)((InputStockPriceSupplyModule)Module).SupplyPriceKindId))); }
                return null;
            }
        }
        /// <summary>
        /// The stored quantities below go through Convert, which divides by Conversion, and the
        /// prices go through ReverseConvert, which multiplies by it.
        /// </summary>
        public decimal? EndingStockPreviousConvert { get { return Convert(EndingStockPrevious); } }
        public decimal? TotalInvoiceConvert { get { return Convert(TotalInvoice); } }
        public decimal? TotalGapInventoryConvert { get { return Convert(TotalGapInventory); } }
        /// <summary>
        /// The DependOn name lets EndingStockValue, which depends on EndingStock, be refreshed
        /// through this converted figure.
        /// </summary>
        [DependOn("EndingStock")]
        public decimal? EndingStockConvert { get { return Convert(EndingStock); } }

        public decimal? TotalConsumptionConvert {
            get {
                var totalConsumption = Convert(TotalConsumption);
                if (totalConsumption == null) { return null; }

                // The converted consumption is negated, so a consumption of 40 with Conversion 4
                // shows as -10.
                return -totalConsumption.Value;
            }
        }

        public decimal? WeightedAveragePriceConvert { get { return ReverseConvert(WeightedAveragePrice); } }

        public decimal? PriceConvert {
            get {
                return ReverseConvert(Price);
            }
            // The typed price is divided back before storage, so entering 30 with Conversion 10
            // stores Price 3, and reading PriceConvert returns 30 again.
            set { Price = Convert(value); }
        }

        [DependOn("TotalPicked")]
        public decimal? TotalPickedConvert { get { return Convert(TotalPicked); } }

        /// <summary>
        /// The quantity is divided by Conversion: 500 with Conversion 10 gives 50. A null input or
        /// a null Conversion gives null.
        /// </summary>
        public decimal? Convert(decimal? toConvert) {
            // A zero Conversion returns the input unchanged, which keeps the division below from
            // dividing by zero.
            if (Conversion == 0) {
                return toConvert;
            }
            if (toConvert != null && Conversion != null) {
                var value = toConvert;
                var conversion = Conversion;
                if (!(value != null & conversion != null))
                {
                    return default(decimal?);
                }

                return value.GetValueOrDefault() / conversion.GetValueOrDefault();
            }

            return null;
        }

        /// <summary>
        /// The price is multiplied by Conversion, so 3 with Conversion 10 gives 30. When the input
        /// or Conversion is null, the input is returned as it is.
        /// </summary>
        public decimal? ReverseConvert(decimal? toConvert) {
            if (toConvert != null && Conversion != null) {
                var value = toConvert;
                var conversion = Conversion;
                if (!(value != null & conversion != null))
                {
                    return default(decimal?);
                }

                return value.GetValueOrDefault() * conversion.GetValueOrDefault();
            }

            return toConvert;
        }

        public string SupplyKindNameAndBotanicalSpeciesName {
            // The species name is appended after " - " only when it is non-empty; otherwise the
            // kind name is shown alone.
            get { if (BotanicalSpeciesName.IsNullOrEmpty()) return SupplyKindName; return SupplyKindName + " - " + BotanicalSpeciesName; }
        }

        /// <summary>
        /// SupplyPriceKindId lives on the module and is not a DependOn name, so callers must invoke
        /// this after the kind changes for EndingStockValue and its tooltip to refresh.
        /// </summary>
        public void SupplyPriceKindChanged() {
            RaisePropertyChanged("EndingStockValue");
            RaisePropertyChanged("EndingStockValueToolTip");
        }

        public decimal? EndingStock {
            get { return GetValue<decimal?>(EndingStockProperty); }
            set { SetValue<decimal?>(EndingStockProperty, value); }
        }

        public decimal? EndingStockPrevious {
            get { return GetValue<decimal?>(EndingStockPreviousProperty); }
            set { SetValue<decimal?>(EndingStockPreviousProperty, value); }
        }

        public Guid FarmId {
            get { return GetValue<Guid>(FarmIdProperty); }
            set { SetValue<Guid>(FarmIdProperty, value); }
        }

        public string FarmName {
            get { return GetValue<string>(FarmNameProperty); }
            set { SetValue<string>(FarmNameProperty, value); }
        }

        public Guid SupplyId {
            get { return GetValue<Guid>(SupplyIdProperty); }
            set { SetValue<Guid>(SupplyIdProperty, value); }
        }

        public string SupplyKindName {
            get { return GetValue<string>(SupplyKindNameProperty); }
            set { SetValue<string>(SupplyKindNameProperty, value); }
        }

        public string SupplyName {
            get { return GetValue<string>(SupplyNameProperty); }
            set { SetValue<string>(SupplyNameProperty, value); }
        }

        public decimal? TotalConsumption {
            get { return GetValue<decimal?>(TotalConsumptionProperty); }
            set { SetValue<decimal?>(TotalConsumptionProperty, value); }
        }

        public decimal? TotalInvoice {
            get { return GetValue<decimal?>(TotalInvoiceProperty); }
            set { SetValue<decimal?>(TotalInvoiceProperty, value); }
        }

        public decimal? TotalPicked {
            get { return GetValue<decimal?>(TotalPickedProperty); }
            set { SetValue<decimal?>(TotalPickedProperty, value); }
        }

        public string UnitSupply {
            get { return GetValue<string>(UnitSupplyProperty); }
            set { SetValue<string>(UnitSupplyProperty, value); }
        }

        public bool? IsSupplyUsed {
            get { return GetValue<bool?>(IsSupplyUsedProperty); }
            set { SetValue<bool?>(IsSupplyUsedProperty, value); }
        }

        /// <summary>
        /// The item list is reached only through the descriptor and has no setter, so callers
        /// change its contents rather than replacing the list.
        /// </summary>
        public ListView<ItemStockPriceSupplyView> ItemStockPriceSupplies {
            get { return GetValue<ListView<ItemStockPriceSupplyView>>(ItemStockPriceSuppliesProperty); }
        }

        public decimal? TotalGapInventory {
            get { return GetValue<decimal?>(TotalGapInventoryProperty); }
            set { SetValue<decimal?>(TotalGapInventoryProperty, value); }
        }

        /// <summary>
        /// Price feeds EndingStockValue directly only when SupplyPriceKindId is 2; otherwise
        /// EndingStockPrice is used.
        /// </summary>
        public decimal? Price {
            get { return GetValue<decimal?>(PriceProperty); }
            set { SetValue<decimal?>(PriceProperty, value); }
        }

        public Guid HarvestYearId {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue<Guid>(HarvestYearIdProperty, value); }
        }

        /// <summary>
        /// A true value turns the ending stock blue in EndingStockForeground, whatever the sign of
        /// the stock.
        /// </summary>
        public bool? IsStockNotConsistency {
            get { return GetValue<bool?>(IsStockNotConsistencyProperty); }
            set { SetValue<bool?>(IsStockNotConsistencyProperty, value); }
        }

        public decimal? WeightedAveragePrice {
            get { return GetValue<decimal?>(WeightedAveragePriceProperty); }
            set { SetValue<decimal?>(WeightedAveragePriceProperty, value); }
        }

        public decimal? EndingStockPrice {
            get { return GetValue<decimal?>(EndingStockPriceProperty); }
            set { SetValue<decimal?>(EndingStockPriceProperty, value); }
        }

        /// <summary>
        /// Conversion drives every converted figure: zero makes Convert return the input unchanged,
        /// and null makes Convert return null while ReverseConvert returns the input unchanged.
        /// </summary>
        public decimal? Conversion {
            get { return GetValue<decimal?>(ConversionProperty); }
            set { SetValue<decimal?>(ConversionProperty, value); }
        }

        public string BotanicalSpeciesName {
            get { return GetValue<string>(BotanicalSpeciesNameProperty); }
            set { SetValue<string>(BotanicalSpeciesNameProperty, value); }
        }

        public System.DateTime? LastDateForUse {
            get { return GetValue<System.DateTime?>(LastDateForUseProperty); }
            set { SetValue<System.DateTime?>(LastDateForUseProperty, value); }
        }
    }
}
