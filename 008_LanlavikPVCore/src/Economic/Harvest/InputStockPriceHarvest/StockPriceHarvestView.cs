namespace Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Economic.Harvest;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Entity view over the stock and price of a harvest for a farm and a harvest year (<see cref="StockPriceHarvest"/>),
    /// with its stock movements; quantities and prices are shown in the harvest's unit through its conversion.
    /// </summary>
    public class StockPriceHarvestView : EntityViewBase<StockPriceHarvest>
    {
        #region Descriptions
        /// <summary>Definition of the StockPriceHarvestViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<StockPriceHarvest, StockPriceHarvestView> StockPriceHarvestViewInstance = new EntityInstanceProperty<StockPriceHarvest, StockPriceHarvestView>();

        /// <summary>Definition of the <see cref="HarvestId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid> HarvestIdProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid>("HarvestId");

        /// <summary>Definition of the <see cref="HarvestYearId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid> HarvestYearIdProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid>("HarvestYearId");

        /// <summary>Definition of the <see cref="FarmId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid> FarmIdProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid>("FarmId");

        /// <summary>Definition of the <see cref="Price" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> PriceProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("Price");

        /// <summary>Definition of the <see cref="Items" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<StockPriceHarvest, StockPriceHarvestView, ItemStockPriceHarvest, ItemStockPriceHarvestView> ItemsProperty = new EntityListProperty<StockPriceHarvest, StockPriceHarvestView, ItemStockPriceHarvest, ItemStockPriceHarvestView>("Items");

        /// <summary>Definition of the <see cref="BeginStock" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal> BeginStockProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal>("BeginStock");

        /// <summary>Definition of the <see cref="EndingStock" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal> EndingStockProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal>("EndingStock");

        /// <summary>Definition of the <see cref="Production" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> ProductionProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("Production");

        /// <summary>Definition of the <see cref="Delivered" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> DeliveredProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("Delivered");

        /// <summary>Definition of the <see cref="UnStocked" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> UnStockedProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("UnStocked");

        /// <summary>Definition of the <see cref="PickedAndAutoconsumed" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> PickedAndAutoconsumedProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("PickedAndAutoconsumed");

        /// <summary>Definition of the <see cref="AveragePrice" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> AveragePriceProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("AveragePrice");

        /// <summary>Definition of the <see cref="IsHarvestUsed" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, bool> IsHarvestUsedProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, bool>("IsHarvestUsed");

        /// <summary>Definition of the <see cref="FarmName" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string> FarmNameProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string>("FarmName");

        /// <summary>Definition of the <see cref="HarvestName" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string> HarvestNameProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string>("HarvestName");

        /// <summary>Definition of the <see cref="VegetalProductId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, short?> VegetalProductIdProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, short?>("VegetalProductId");

        /// <summary>Definition of the <see cref="UnitId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid> UnitIdProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, Guid>("UnitId");

        /// <summary>Definition of the <see cref="UnitHarvest" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string> UnitHarvestProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string>("UnitHarvest");

        /// <summary>Definition of the <see cref="Conversion" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?> ConversionProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, decimal?>("Conversion");

        /// <summary>Definition of the <see cref="BotanicalSpeciesName" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string> BotanicalSpeciesNameProperty = new EntityValueProperty<StockPriceHarvest, StockPriceHarvestView, string>("BotanicalSpeciesName");
        #endregion

        /// <summary>
        /// The prices a row shows follow the module's harvest price kind, which is not a property of the row: the module
        /// calls this when the kind changes, so that the prices are shown again.
        /// </summary>
        public void HarvestPriceKindChanged()
        {
            RaisePropertyChanged(nameof(Price));
            RaisePropertyChanged(nameof(AveragePrice));
        }

        #region Conversion
        /// <summary>
        /// A quantity in the harvest's unit: divided by the conversion (returned as it is when the conversion is zero, null
        /// when either is null).
        /// </summary>
        public decimal? Convert(decimal? toConvert)
        {
            if (Conversion == 0)
            {
                return toConvert;
            }

            if (toConvert != null && Conversion != null)
            {
                return toConvert.Value / Conversion.Value;
            }

            return null;
        }

        /// <summary>
        /// A price in the harvest's unit: multiplied by the conversion (the counterpart of <see cref="Convert"/>), returned
        /// as it is when the conversion is null.
        /// </summary>
        public decimal? ReverseConvert(decimal? toConvert)
        {
            if (toConvert != null && Conversion != null)
            {
                return toConvert.Value * Conversion.Value;
            }

            return toConvert;
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets the value of the HarvestId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestId
        {
            get
            {
                return GetValue(HarvestIdProperty);
            }

            set
            {
                SetValue(HarvestIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the HarvestYearId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId
        {
            get
            {
                return GetValue(HarvestYearIdProperty);
            }

            set
            {
                SetValue(HarvestYearIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the FarmId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmId
        {
            get
            {
                return GetValue(FarmIdProperty);
            }

            set
            {
                SetValue(FarmIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Price property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Price
        {
            get
            {
                return GetValue(PriceProperty);
            }

            set
            {
                SetValue(PriceProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Items property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ItemStockPriceHarvestView> Items
        {
            get
            {
                return GetValue(ItemsProperty);
            }
        }

        /// <summary>Gets or sets the value of the BeginStock property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal BeginStock
        {
            get
            {
                return GetValue(BeginStockProperty);
            }

            set
            {
                SetValue(BeginStockProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the EndingStock property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal EndingStock
        {
            get
            {
                return GetValue(EndingStockProperty);
            }

            set
            {
                SetValue(EndingStockProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Production property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Production
        {
            get
            {
                return GetValue(ProductionProperty);
            }

            set
            {
                SetValue(ProductionProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Delivered property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Delivered
        {
            get
            {
                return GetValue(DeliveredProperty);
            }

            set
            {
                SetValue(DeliveredProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the UnStocked property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? UnStocked
        {
            get
            {
                return GetValue(UnStockedProperty);
            }

            set
            {
                SetValue(UnStockedProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the PickedAndAutoconsumed property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PickedAndAutoconsumed
        {
            get
            {
                return GetValue(PickedAndAutoconsumedProperty);
            }

            set
            {
                SetValue(PickedAndAutoconsumedProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the AveragePrice property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? AveragePrice
        {
            get
            {
                return GetValue(AveragePriceProperty);
            }

            set
            {
                SetValue(AveragePriceProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the IsHarvestUsed property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool IsHarvestUsed
        {
            get
            {
                return GetValue(IsHarvestUsedProperty);
            }

            set
            {
                SetValue(IsHarvestUsedProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the FarmName property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmName
        {
            get
            {
                return GetValue(FarmNameProperty);
            }

            set
            {
                SetValue(FarmNameProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the HarvestName property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string HarvestName
        {
            get
            {
                return GetValue(HarvestNameProperty);
            }

            set
            {
                SetValue(HarvestNameProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the VegetalProductId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? VegetalProductId
        {
            get
            {
                return GetValue(VegetalProductIdProperty);
            }

            set
            {
                SetValue(VegetalProductIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the UnitId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UnitId
        {
            get
            {
                return GetValue(UnitIdProperty);
            }

            set
            {
                SetValue(UnitIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the UnitHarvest property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UnitHarvest
        {
            get
            {
                return GetValue(UnitHarvestProperty);
            }

            set
            {
                SetValue(UnitHarvestProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Conversion property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Conversion
        {
            get
            {
                return GetValue(ConversionProperty);
            }

            set
            {
                SetValue(ConversionProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the BotanicalSpeciesName property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string BotanicalSpeciesName
        {
            get
            {
                return GetValue(BotanicalSpeciesNameProperty);
            }

            set
            {
                SetValue(BotanicalSpeciesNameProperty, value);
            }
        }
        #endregion
    }
}
