using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Export.WizardExport
{
    public class ExportConceptView : EntityViewBase<ExportConcept>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExportConcept, ExportConceptView> ExportConceptViewInstance =
            new EntityInstanceProperty<ExportConcept, ExportConceptView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExportConcept, ExportConceptView, Concept> ConceptProperty =
            new EntityValueProperty<ExportConcept, ExportConceptView, Concept>("Concept");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<ExportConcept, ExportConceptView, ExportVariable, ExportVariableView> ExportVariablesProperty =
            new EntityListProperty<ExportConcept, ExportConceptView, ExportVariable, ExportVariableView>("ExportVariables");

        public ExportConceptView()
        { }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Concept Concept
        {
            get { return base.GetValue<Concept>(ConceptProperty); }
            set { base.SetValue<Concept>(ConceptProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ExportVariableView> ExportVariables
        {
            get { return base.GetValue<ListView<ExportVariableView>>(ExportVariablesProperty); }
        }
    }
}
