using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    public class TransportParametersBaseView<T> : EntityViewBase<T> where T : TransportParametersBase
    {
        #region FileName

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FileName
        {
            get
            {
                return GetValue(FileNameProperty);
            }
            set
            {
                SetValue(FileNameProperty, value);
            }
        }
        #endregion
        #region FlowCutKind

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FlowCutKind FlowCutKind
        {
            get
            {
                return GetValue(FlowCutKindProperty);
            }
            set
            {
                SetValue(FlowCutKindProperty, value);
            }
        }

        #endregion

        #region Static elements

        #region FileName

        /// <summary>
        /// Propriété statique représentant la propriété FileName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, TransportParametersBaseView<T>, string> FileNameProperty
            = new EntityValueProperty<T, TransportParametersBaseView<T>, string>("FileName");

        #endregion
        #region FlowCutKind

        /// <summary>
        /// Propriété statique représentant la propriété FlowCutKind
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, TransportParametersBaseView<T>, FlowCutKind> FlowCutKindProperty
            = new EntityValueProperty<T, TransportParametersBaseView<T>, FlowCutKind>("FlowCutKind");

        #endregion
        #region TransportParametersBaseViewInstance

        /// <summary>
        /// Propriété statique de l'entité actuellement instanciée
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, TransportParametersBaseView<T>> TransportParametersBaseViewInstance
            = new EntityInstanceProperty<T, TransportParametersBaseView<T>>();

        #endregion

        #endregion
    }
}
