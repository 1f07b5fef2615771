using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Settings {
	/// <summary>
	/// Interaction logic for InputSpeSettingsForm.xaml
	/// </summary>
	public partial class InputSpeSettingsForm : UIForm {

		/// <summary>
		/// Gets my module
		/// </summary>
		public new InputSpeSettingsModule Module
		{
			get { return (InputSpeSettingsModule)base.InternalModule; }
			private set { base.InternalModule = value; }
		}

		/// <summary>
		/// Kind de la SPE
		/// </summary>
		readonly SPESettingsKind _settingsKind;

		/// <summary>
		/// Constructeur privé de la fenêtre de configuration SPE
		/// </summary>
		/// <param name="settingsKind">Type de SPE: paramétrage modèle SPE ou paramétrage modèle PE</param>
		protected InputSpeSettingsForm(SPESettingsKind settingsKind) {
			_settingsKind = settingsKind;
			// The module must exist before InitializeComponent so that bindings in the XAML find
			// it.
			this.Module = new InputSpeSettingsModule();
			this.InitializeComponent();
			this.Activated += InputSpeSettingsForm_Activated;
			switch(_settingsKind) {
				case SPESettingsKind.SpeSettings:
					Title = ApplicationResources.Instance.GetString("Core.Settings.InputSpeSettingsForm.Title");
					break;
				case SPESettingsKind.SpreadingPlanSettings:
					Title = ApplicationResources.Instance.GetString("Core.Settings.InputSpeSettingsForm.TitlePE");
					break;
				default:
					Title = String.Empty;
					break;
			}
		}

		void InputSpeSettingsForm_Activated(object sender, EventArgs e) {
			// Loading is deferred to the first activation and the handler is detached afterwards,
			// so the data and the unit title load once. Guid.Empty asks for the model settings
			// that are not tied to a farm.
			Module.Load(Guid.Empty, _settingsKind);
			// The unit symbol is passed to GetString rather than to string.Format, and Format gets
			// no other argument.
			xDistanceHandledTitle.Text = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Settings.InputSpeSettingsForm.DistanceHandledTitle", Module.DistanceLookupUnit.Symbol));
			Activated -= InputSpeSettingsForm_Activated;
		}
	}

	/// <summary>
	/// Formulaire de gestion des paramètres du modèle de SPE
	/// </summary>
	public class InputSpeSettingsModule : UIItemModule<SpeSettings, InputSpeSettings.SpeSettingsView>, IDistanceProvider {

		/// <summary>
		/// Unité des distances
		/// </summary>
		public LookupUnit DistanceLookupUnit { get; set; }

		/// <summary>
		/// Format distance
		/// </summary>
		public string DistanceFormat
		{
			// Groups thousands and keeps up to two decimals, for example 1234567.891 shows as
			// 1,234,567.89.
			get { return "##,###,##0.##"; }
		}

		/// <summary>
		/// Type de SPE
		/// </summary>
		public SPESettingsKind SettingsKind
		{
			get { return GetValue(SettingsKindProperty); }
			private set { SetValue(SettingsKindProperty, value); }
		}

		/// <summary>
		/// ViewValueProperty de la propriété SettingsKind
		/// </summary>
		public static readonly ViewValueProperty<InputSpeSettingsModule, SPESettingsKind> SettingsKindProperty =
			new ViewValueProperty<InputSpeSettingsModule, SPESettingsKind>(
			LambdaHelper.PropertyName<InputSpeSettingsModule>(module => module.SettingsKind));

		#region Constructeurs
		/// <summary>
		/// Constructeur du formulaire de gestion des paramètres de SPE
		/// </summary>
		public InputSpeSettingsModule() {
			Manager.SaveExecuted += Manager_SaveExecuted;
		}
		#endregion

		#region LoadAndSaveData

		/// <summary>
		/// Charger l'unité de mesure des Distances parcourues
		/// </summary>
		private void LoadUnit() {
			var lovDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
			Guid distanceUnitId = SettingsManager.GetSettings<UnitSettings>().DistanceUnitId;
			DistanceLookupUnit = lovDataProvider.GetEntity(distanceUnitId);
		}

		/// <summary>
		/// Chargement des données du formulaire
		/// </summary>
		public void Load(Guid farmId, SPESettingsKind settingsKind) {
			SettingsKind = settingsKind;
			LoadUnit();

			// One farm id is requested, so exactly one settings entry is read back at index 0.
			BusinessResult<List<SpeSettings>> businessResult = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings(new Guid[] { farmId }, settingsKind);
			CurrentEntity = businessResult.Value[0];
			// Checked after indexing, so an empty result throws before any business error is
			// reported.
			CheckBusinessResult(businessResult);
		}

		/// <summary>
		/// Sauvegarde des données du formulaire
		/// </summary>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e) {
			BusinessResult businessResult = ServiceProviderHelper<ISettingsService>.Instance.SaveSpeSettings(CurrentEntity);
			CheckBusinessResult(businessResult);
		}
		#endregion  LoadAndSaveData
	}
}
