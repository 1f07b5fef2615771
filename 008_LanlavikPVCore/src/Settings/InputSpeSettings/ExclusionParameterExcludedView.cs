using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
	public class ExclusionParameterExcludedView : ExclusionParameterBaseView<ExclusionParameterExcluded>
	{
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityInstanceProperty<ExclusionParameterExcluded, ExclusionParameterExcludedView> ExclusionParameterExcludedViewInstance = new EntityInstanceProperty<ExclusionParameterExcluded, ExclusionParameterExcludedView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<ExclusionParameterExcluded, ExclusionParameterExcludedView, bool?> IsExcludedProperty = new EntityValueProperty<ExclusionParameterExcluded, ExclusionParameterExcludedView, global::System.Boolean?>("IsExcluded");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsExcluded
        {
            get
            {
                return GetValue(IsExcludedProperty);
            }
            set
            {
                SetValue(IsExcludedProperty, value);
            }
        }

        #endregion

	}
}
