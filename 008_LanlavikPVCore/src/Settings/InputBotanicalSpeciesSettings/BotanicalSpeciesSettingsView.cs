using System.CodeDom.Compiler;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputBotanicalSpeciesSettings
{
	public class BotanicalSpeciesSettingsView : SettingsBaseView<BotanicalSpeciesSettings>
	{
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityInstanceProperty<BotanicalSpeciesSettings, BotanicalSpeciesSettingsView> BotanicalSpeciesSettingsViewInstance = new EntityInstanceProperty<BotanicalSpeciesSettings, BotanicalSpeciesSettingsView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityListProperty<BotanicalSpeciesSettings, BotanicalSpeciesSettingsView, BotanicalSpecies, BotanicalSpeciesView> BotanicalSpeciesProperty = new EntityListProperty<BotanicalSpeciesSettings, BotanicalSpeciesSettingsView, BotanicalSpecies, BotanicalSpeciesView>("BotanicalSpecies");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<BotanicalSpeciesView> BotanicalSpecies => GetValue(BotanicalSpeciesProperty);


        #endregion

	}
}
