namespace Lanlavik.PV.Core.Economic
{
    using System;
    using System.CodeDom.Compiler;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>Entity view over the cost of one kind of an action (operation, equipment, farm labour, supplies).</summary>
    public class CostEconomicItemView : EntityViewBase<CostEconomicItem>
    {
        #region Descriptions
        /// <summary>Definition of the CostEconomicItemViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CostEconomicItem, CostEconomicItemView> CostEconomicItemViewInstance = new EntityInstanceProperty<CostEconomicItem, CostEconomicItemView>();

        /// <summary>Definition of the <see cref="EconomicItemId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CostEconomicItem, CostEconomicItemView, Guid> EconomicItemIdProperty = new EntityValueProperty<CostEconomicItem, CostEconomicItemView, Guid>("EconomicItemId");

        /// <summary>Definition of the <see cref="Kind" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CostEconomicItem, CostEconomicItemView, CalculatedEconomicKind> KindProperty = new EntityValueProperty<CostEconomicItem, CostEconomicItemView, CalculatedEconomicKind>("Kind");

        /// <summary>Definition of the <see cref="Value" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CostEconomicItem, CostEconomicItemView, decimal?> ValueProperty = new EntityValueProperty<CostEconomicItem, CostEconomicItemView, decimal?>("Value");

        /// <summary>Definition of the <see cref="Order" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CostEconomicItem, CostEconomicItemView, int> OrderProperty = new EntityValueProperty<CostEconomicItem, CostEconomicItemView, int>("Order");

        /// <summary>Definition of the <see cref="Details" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<CostEconomicItem, CostEconomicItemView, CostDetail, CostDetailView> DetailsProperty = new EntityListProperty<CostEconomicItem, CostEconomicItemView, CostDetail, CostDetailView>("Details");
        #endregion

        /// <summary>The graph's amount kind changed: what depends on it is read again.</summary>
        internal void AmountKindChanged()
        {
            RaiseDependOn("AmountKind");
        }

        #region Properties
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid EconomicItemId
        {
            get
            {
                return GetValue(EconomicItemIdProperty);
            }

            set
            {
                SetValue(EconomicItemIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CalculatedEconomicKind Kind
        {
            get
            {
                return GetValue(KindProperty);
            }

            set
            {
                SetValue(KindProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Value
        {
            get
            {
                return GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int Order
        {
            get
            {
                return GetValue(OrderProperty);
            }

            set
            {
                SetValue(OrderProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<CostDetailView> Details
        {
            get
            {
                return GetValue(DetailsProperty);
            }
        }
        #endregion
    }
}
