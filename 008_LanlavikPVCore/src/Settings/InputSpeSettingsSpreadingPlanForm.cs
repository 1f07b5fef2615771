namespace Lanlavik.PV.Core.Settings {

	/// <summary>
	/// Formulaire de gestion des constantes du Modèle PE
	/// </summary>
	public class InputSpeSettingsSpreadingPlanForm : InputSpeSettingsForm {

		/// <summary>
		/// Constructeur du formulaire de gestion des constantes du Modèle PE
		/// </summary>
		public InputSpeSettingsSpreadingPlanForm()
			: base(Common.Parcels.Plot.SPESettingsKind.SpreadingPlanSettings) {
		}
	}
}
