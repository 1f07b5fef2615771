namespace Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis
{
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    partial class LeafAnalysisView
    {
        /// <summary>Description of <see cref="LeafAnalysisViewInstance"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LeafAnalysis, LeafAnalysisView> LeafAnalysisViewInstance = new EntityInstanceProperty<LeafAnalysis, LeafAnalysisView>();

        /// <summary>Description de <see cref="Id"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysis, LeafAnalysisView, System.Guid> IdProperty = new EntityValueProperty<LeafAnalysis, LeafAnalysisView, System.Guid>("Id");

        /// <summary>Identifiant de l'analyse.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        /// <summary>Description de <see cref="Elements"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LeafAnalysis, LeafAnalysisView, LeafAnalysisElements, LeafAnalysisElementsView> ElementsProperty = new EntityReferenceProperty<LeafAnalysis, LeafAnalysisView, LeafAnalysisElements, LeafAnalysisElementsView>("Elements");

        /// <summary>Macroéléments.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LeafAnalysisElementsView Elements
        {
            get { return this.GetValue(ElementsProperty); }
        }

        /// <summary>Description de <see cref="Micronutrients"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LeafAnalysis, LeafAnalysisView, LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView> MicronutrientsProperty = new EntityReferenceProperty<LeafAnalysis, LeafAnalysisView, LeafAnalysisMicronutrients, LeafAnalysisMicronutrientsView>("Micronutrients");

        /// <summary>Oligo-éléments.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LeafAnalysisMicronutrientsView Micronutrients
        {
            get { return this.GetValue(MicronutrientsProperty); }
        }

        /// <summary>Description de <see cref="Description"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LeafAnalysis, LeafAnalysisView, LeafAnalysisDescription, LeafAnalysisDescriptionView> DescriptionProperty = new EntityReferenceProperty<LeafAnalysis, LeafAnalysisView, LeafAnalysisDescription, LeafAnalysisDescriptionView>("Description");

        /// <summary>Description de l'analyse.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LeafAnalysisDescriptionView Description
        {
            get { return this.GetValue(DescriptionProperty); }
        }
    }
}
