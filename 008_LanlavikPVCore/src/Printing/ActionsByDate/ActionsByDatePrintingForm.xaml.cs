using System;
using System.ComponentModel;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.ActionsByDate
{
	/// <summary>
	/// Formulaire d'impression récapitulative des entités sélectionnées.
	/// </summary>
	public partial class ActionsByDatePrintingForm : UIForm
	{
		#region Champs

		private UIContentPresenter _selectionPresenter;

		private readonly MainFormatState _mainFormatState;
		private RightType _endingDateOverrideRightType;

		#endregion

		#region Propriétés

		/// <summary>
		/// Module du formulaire.
		/// </summary>
		public ActionsByDatePrintingModule Module
		{
			get { return (ActionsByDatePrintingModule)InternalModule; }
		}

		#endregion

		#region Constructeurs

		/// <summary>
		/// Constructeur par défaut.
		/// </summary>
		public ActionsByDatePrintingForm() : this(null, RightType.None) { }

		/// <summary>
		/// Constructeur avec le gestionnaire des formats.
		/// </summary>
		/// <param name="mainFormatState">Gestionnaire des formats en cours.</param>
		/// <param name="endingDateOverrideRightType">Droit d'accès à la redéfinition des dates.</param>
		public ActionsByDatePrintingForm(MainFormatState mainFormatState, RightType endingDateOverrideRightType) : this(mainFormatState, endingDateOverrideRightType, null) { }

		/// <summary>
		/// Constructeur avec les paramètres de filtre par défaut.
		/// </summary>
		/// <param name="mainFormatState">Gestionnaire des formats en cours.</param>
		/// <param name="endingDateOverrideRightType">Droit d'accès à la redéfinition des dates.</param>
		/// <param name="defaultFilterSettings">The settings.</param>
		public ActionsByDatePrintingForm(MainFormatState mainFormatState, RightType endingDateOverrideRightType, DefaultFilterSettings defaultFilterSettings)
		{
			InitializeComponent();

			xDocumentPrintingButtonsControl.Focus();

			_mainFormatState = mainFormatState;
			_endingDateOverrideRightType = endingDateOverrideRightType;

			// The selection form must exist before the module, because the module is built from
			// its Module, and it reads the two fields assigned just above.
			SelectedActionPrintingForm actionSelectionPrintingForm = this.InitializeSelectedActionPrintingForm();
			// Module casts InternalModule, so nothing may use Module before this line, including
			// the filter setup below.
			this.InitializeModule(actionSelectionPrintingForm);

			base.DefaultDialogHostButton = DialogHostButton.Cancel;

			if (defaultFilterSettings != null)
			{
				// Caller-supplied filter settings are shown read-only at enterprise level, so the
				// user cannot change the caller's filters.
				Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Enterprise, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
			}
			else
			{
				Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
			}
			xPrintingChoiceControl.DataContext = Module;
			// On déclenche la méthode de présélection
			PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.ActionSelectionPrintingForm_PrepareParamChanged);
			Closing += new CancelEventHandler(this.WorkSheetPrintingForm_Closing);

			// This must run after DefaultFilterModule is assigned, since it binds to and
			// subscribes on that instance.
			InitDefaultFilterModule();
		}

		#endregion

		#region Méthodes privées

		private void WorkSheetPrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled whenever the hosted selection view refuses to close;
			// _selectionPresenter is always set by the constructor, so it is available here.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

		private SelectedActionPrintingForm InitializeSelectedActionPrintingForm()
		{
			_selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
			SelectedActionPrintingForm selectedActionPrintingForm = null;
			// With the default constructor, the format state is null and the override right is
			// RightType.None.
			selectedActionPrintingForm = new SelectedActionPrintingForm(_mainFormatState, _endingDateOverrideRightType);
			_selectionPresenter.Show(selectedActionPrintingForm);

			return selectedActionPrintingForm;
		}

		private void InitializeModule(SelectedActionPrintingForm selectedActionPrintingForm)
		{
			InternalModule = new ActionsByDatePrintingModule(selectedActionPrintingForm.Module);
		}

		#endregion

		#region DefaultFilterSettings

		private void InitDefaultFilterModule()
		{
			xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

			// à nullé les réécritures de droit du contrôle qui restent "Variant" contrairement aux autres forms où les champs sont présents sur le form
			xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
			xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;

			// Each proposed filter value is passed on to the module, so the subscription stays
			// tied to this DefaultFilterModule instance.
			Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
		}

		private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
		{
			Module.DefaultFilterChanging(e.ProposedValue);
		}

		#endregion
	}
}
