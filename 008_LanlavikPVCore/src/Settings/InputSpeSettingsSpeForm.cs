namespace Lanlavik.PV.Core.Settings {

	/// <summary>
	/// Formulaire de gestion des constantes du Modèle SPE
	/// </summary>
	public class InputSpeSettingsSpeForm : InputSpeSettingsForm {

		/// <summary>
		/// Constructeur du formulaire de gestion des constantes du Modèle SPE
		/// </summary>
		public InputSpeSettingsSpeForm()
			: base(Common.Parcels.Plot.SPESettingsKind.SpeSettings) {
		}
	}
}
