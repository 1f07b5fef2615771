using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings {

	/// <summary>
	/// Arguments de l'évènement déclenché lors de modification de la configuration den Actions
	/// </summary>
	public sealed class ActionSettingsNotifierEventArgs : SettingsNotifierEventArgs<ActionSettings> {

	}
}
