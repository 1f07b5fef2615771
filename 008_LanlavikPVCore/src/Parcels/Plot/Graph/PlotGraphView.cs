using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// Vue de type Entity du Type PlotGraph.
    /// </summary>
    public class PlotGraphView : EntityViewBase<PlotGraph>
    {
        public decimal SumCosts { get; set; }
        public string PlotUnitSymbol { get; set; }
        public string PlotYieldSymbol { get; set; }
        public decimal Area { get; set; }
        public decimal Yield { get; set; }

        // Les décorations
        #region Entity

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "PlotGraphViewInstance".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotGraph, PlotGraphView> PlotGraphViewInstance = new EntityInstanceProperty<PlotGraph, PlotGraphView>();

        #endregion Entity

        #region Attributes

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "TitleProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraph, PlotGraphView, string> TitleProperty = new EntityValueProperty<PlotGraph, PlotGraphView, string>("Title");

        #endregion Attributes

        #region Associations

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "HomeProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<PlotGraph, PlotGraphView, PlotGraphHomeItem, PlotGraphHomeItemView> HomeProperty = new EntityReferenceProperty<PlotGraph, PlotGraphView, PlotGraphHomeItem, PlotGraphHomeItemView>("Home");

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "CostsProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PlotGraph, PlotGraphView, PlotGraphCostItem, PlotGraphCostItemView> CostsProperty = new EntityListProperty<PlotGraph, PlotGraphView, PlotGraphCostItem, PlotGraphCostItemView>("Costs");

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "ProfitabilityProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<PlotGraph, PlotGraphView, PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView> ProfitabilityProperty = new EntityReferenceProperty<PlotGraph, PlotGraphView, PlotGraphProfitabilityItem, PlotGraphProfitabilityItemView>("Profitability");

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "FertisProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PlotGraph, PlotGraphView, PlotGraphFertiItem, PlotGraphFertiItemView> FertisProperty = new EntityListProperty<PlotGraph, PlotGraphView, PlotGraphFertiItem, PlotGraphFertiItemView>("Fertis");

        #endregion Associations

        #region Properties

        /// <summary>
        /// Propriété "Title".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Title
        {
            get
            {
                return GetValue<string>(TitleProperty);
            }

            set
            {
                SetValue<string>(TitleProperty, value);
            }
        }

        /// <summary>
        /// Propriété "Home".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotGraphHomeItemView Home
        {
            get
            {
                return GetValue<PlotGraphHomeItemView>(HomeProperty);
            }
        }

        /// <summary>
        /// Propriété "Costs".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PlotGraphCostItemView> Costs
        {
            get
            {
                return GetValue<ListView<PlotGraphCostItemView>>(CostsProperty);
            }
        }

        /// <summary>
        /// Propriété "Profitability".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotGraphProfitabilityItemView Profitability
        {
            get
            {
                return GetValue<PlotGraphProfitabilityItemView>(ProfitabilityProperty);
            }
        }

        /// <summary>
        /// Propriété "Fertis".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PlotGraphFertiItemView> Fertis
        {
            get
            {
                return GetValue<ListView<PlotGraphFertiItemView>>(FertisProperty);
            }
        }

        #endregion Properties

        /// <summary>
        /// Propriété "AmountKind" représentant Type du CostGraph.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AmountKind AmountKind
        {
            get
            {
                return GetValue(AmountKindProperty);
            }

            set
            {
                SetValue(AmountKindProperty, value);
            }
        }
        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphView" "AmountKindProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraph, PlotGraphView, AmountKind> AmountKindProperty = new EntityValueProperty<PlotGraph, PlotGraphView, AmountKind>("AmountKind");
    }
}
