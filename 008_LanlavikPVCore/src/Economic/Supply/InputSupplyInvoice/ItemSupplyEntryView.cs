namespace Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Entity view over a line of a supply entry (<see cref="ItemSupplyEntry"/>): the supply, its unit, quantity, price and
    /// discount, and the amounts the entry's totals are made of. The discount percentage, net amount and net price are kept
    /// by the view (not saved), as on the entry's description.
    /// </summary>
    public class ItemSupplyEntryView : EntityViewBase<ItemSupplyEntry>
    {
        #region Descriptions
        /// <summary>Definition of the ItemSupplyEntryViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ItemSupplyEntry, ItemSupplyEntryView> ItemSupplyEntryViewInstance = new EntityInstanceProperty<ItemSupplyEntry, ItemSupplyEntryView>();

        /// <summary>Definition of the <see cref="Id" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid> IdProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid>("Id");

        /// <summary>Definition of the <see cref="SupplyId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid> SupplyIdProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid>("SupplyId");

        /// <summary>Definition of the <see cref="UnitId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid> UnitIdProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid>("UnitId");

        /// <summary>Definition of the <see cref="SupplyEntryId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid> SupplyEntryIdProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid>("SupplyEntryId");

        /// <summary>Definition of the <see cref="Quantity" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> QuantityProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("Quantity");

        /// <summary>Definition of the <see cref="Price" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> PriceProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("Price");

        /// <summary>Definition of the <see cref="DiscountAmount" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> DiscountAmountProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("DiscountAmount");

        /// <summary>Definition of the <see cref="SupplyOrder" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, int> SupplyOrderProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, int>("SupplyOrder");

        /// <summary>Definition of the <see cref="PurchaseUnit" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, bool?> PurchaseUnitProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, bool?>("PurchaseUnit");

        /// <summary>Definition of the <see cref="StockBeforeEntry" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> StockBeforeEntryProperty = new EntityValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("StockBeforeEntry");

        /// <summary>Definition of the <see cref="SupplyBatchNumberIds" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid> SupplyBatchNumberIdsProperty = new EntityListPrimitiveProperty<ItemSupplyEntry, ItemSupplyEntryView, Guid>("SupplyBatchNumberIds");

        /// <summary>Definition of the <see cref="PercentageAmount" /> property</summary>
        public static readonly ViewValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> PercentageAmountProperty = new ViewValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("PercentageAmount");

        /// <summary>Definition of the <see cref="NetAmount" /> property</summary>
        public static readonly ViewValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> NetAmountProperty = new ViewValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("NetAmount");

        /// <summary>Definition of the <see cref="NetPrice" /> property</summary>
        public static readonly ViewValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?> NetPriceProperty = new ViewValueProperty<ItemSupplyEntry, ItemSupplyEntryView, decimal?>("NetPrice");
        #endregion

        #region Computed properties
        /// <summary>Gross amount of the line: quantity times unit price (null unless both are set).</summary>
        [DependOn("Quantity")]
        [DependOn("Price")]
        public decimal? GrossAmount
        {
            get
            {
                if (Quantity.HasValue && Price.HasValue)
                {
                    return Quantity * Price;
                }

                return null;
            }
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets the value of the Id property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }

            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the SupplyId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SupplyId
        {
            get
            {
                return GetValue(SupplyIdProperty);
            }

            set
            {
                SetValue(SupplyIdProperty, value);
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

        /// <summary>Gets or sets the value of the SupplyEntryId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SupplyEntryId
        {
            get
            {
                return GetValue(SupplyEntryIdProperty);
            }

            set
            {
                SetValue(SupplyEntryIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Quantity property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Quantity
        {
            get
            {
                return GetValue(QuantityProperty);
            }

            set
            {
                SetValue(QuantityProperty, value);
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

        /// <summary>Gets or sets the value of the DiscountAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? DiscountAmount
        {
            get
            {
                return GetValue(DiscountAmountProperty);
            }

            set
            {
                SetValue(DiscountAmountProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the SupplyOrder property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int SupplyOrder
        {
            get
            {
                return GetValue(SupplyOrderProperty);
            }

            set
            {
                SetValue(SupplyOrderProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the PurchaseUnit property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? PurchaseUnit
        {
            get
            {
                return GetValue(PurchaseUnitProperty);
            }

            set
            {
                SetValue(PurchaseUnitProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the StockBeforeEntry property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? StockBeforeEntry
        {
            get
            {
                return GetValue(StockBeforeEntryProperty);
            }

            set
            {
                SetValue(StockBeforeEntryProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the SupplyBatchNumberIds property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<Guid> SupplyBatchNumberIds
        {
            get
            {
                return GetValue<IList<Guid>>(SupplyBatchNumberIdsProperty);
            }

            set
            {
                SetValue<IList<Guid>>(SupplyBatchNumberIdsProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the PercentageAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PercentageAmount
        {
            get
            {
                return GetValue(PercentageAmountProperty);
            }

            set
            {
                SetValue(PercentageAmountProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the NetAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NetAmount
        {
            get
            {
                return GetValue(NetAmountProperty);
            }

            set
            {
                SetValue(NetAmountProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the NetPrice property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NetPrice
        {
            get
            {
                return GetValue(NetPriceProperty);
            }

            set
            {
                SetValue(NetPriceProperty, value);
            }
        }
        #endregion
    }
}
