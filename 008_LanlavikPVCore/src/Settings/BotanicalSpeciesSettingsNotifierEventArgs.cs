using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings {

	/// <summary>
	/// Arguments de l'évènement déclenché lors de modification d'un Paramétrage des espèces botaniques
	/// </summary>
	public sealed class BotanicalSpeciesSettingsNotifierEventArgs : SettingsNotifierEventArgs<BotanicalSpeciesSettings> {

	}
}
