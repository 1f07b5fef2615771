using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputDebugParamsSettings
{
	public class DebugParamsSettingsView : SettingsBaseView<DebugParamsSettings>
	{
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityInstanceProperty<DebugParamsSettings, DebugParamsSettingsView> DebugParamsSettingsViewInstance = new EntityInstanceProperty<DebugParamsSettings, DebugParamsSettingsView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityListProperty<DebugParamsSettings, DebugParamsSettingsView, DebugParamsItem, DebugParamsItemView> DebugParamsItemsProperty = new EntityListProperty<DebugParamsSettings, DebugParamsSettingsView, DebugParamsItem, DebugParamsItemView>("DebugParamsItems");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<DebugParamsItemView> DebugParamsItems => GetValue(DebugParamsItemsProperty);


        #endregion

	}
}
