using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings {

	/// <summary>
	/// Arguments de l'évènement déclenché lors de modification d'un Paramétrage des attractions
	/// </summary>
	public sealed class InputAttractionSettingsNotifierEventArgs : SettingsNotifierEventArgs<AttractionSettings> {

	}
}
