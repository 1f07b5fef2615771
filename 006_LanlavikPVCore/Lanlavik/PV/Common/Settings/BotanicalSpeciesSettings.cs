using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Botanical species settings: the botanical species kept by the company or the individual.</summary>
    public class BotanicalSpeciesSettings : SettingsBase
    {
        public BotanicalSpeciesCollection BotanicalSpecies { get; set; }
    }
}
