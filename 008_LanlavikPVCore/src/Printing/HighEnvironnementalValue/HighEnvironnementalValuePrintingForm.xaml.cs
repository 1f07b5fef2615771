using Lanlavik.Rights;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing.HighEnvironnementalValue
{
	/// <summary>
	/// Interaction logic for HighEnvironnementalValuePrintingForm.xaml
	/// </summary>
	public partial class HighEnvironnementalValuePrintingForm : Lanlavik.Progiciel.Windows.UIForm
	{
		/// <summary>
		/// Presenter des formulaire selectionnés.
		/// </summary>
		private Progiciel.Windows.Host.UIContentPresenter _selectionPresenter;

		/// <summary>
		/// Retourne le module associé au formulaire d'impression de la valeur environnementale
		/// </summary>
		public HighEnvironnementalValuePrintingModule Module
		{
			get
			{
				return (HighEnvironnementalValuePrintingModule)InternalModule;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public HighEnvironnementalValuePrintingForm() : this(null)
		{ }

		/// <summary>
		/// Constructor.
		/// </summary>
		public HighEnvironnementalValuePrintingForm(DefaultFilterSettings defaultFilterSettings)
		{
			this.InitializeComponent();

			// Gives keyboard focus to the print buttons when the form opens.
			this.xDocumentPrintingButtonsControl.Focus();

			// The selection form must exist before the module, since the module is built from its
			// Module.
			SelectedFarmForm selectedFarmPrintingForm = InitializeSelectedFarmPrintingForm();
			InitializeModule(selectedFarmPrintingForm);
			DefaultDialogHostButton = DialogHostButton.Print;

			if(defaultFilterSettings != null)
			{
				// Supplied settings are shown read-only; without them an editable default filter
				// module is created.
				this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.User, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
			}
			else
			{
				this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
			}

			this.xPrintingChoiceControl.DataContext = this.Module;
			// The handler lives on the module, so Module must be set before this subscription.
			this.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.FarmSelectionPrintingForm_PrepareParamChanged);

			this.Closing += HighEnvironnementalValuePrintingForm_Closing;

			InitDefaultFilterModule();
		}

		private void HighEnvironnementalValuePrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled when the hosted selection form refuses to close.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

		/// <summary>
		/// Initialise la vue de la sélection des exploitations.
		/// </summary>
		private SelectedFarmForm InitializeSelectedFarmPrintingForm()
		{
			// Ownership transfer: the second variable is cleared only after Show succeeds, so the
			// finally block disposes the form only if construction or Show threw.
			SelectedFarmForm selectedFarmPrintingForm = null;
			SelectedFarmForm selectedFarmPrintingForm2 = null;
			try
			{
				_selectionPresenter = new Progiciel.Windows.Host.UIContentPresenter(this.xSelectedEntitiesContentPresenter);
				selectedFarmPrintingForm2 = new SelectedFarmForm();
				_selectionPresenter.Show(selectedFarmPrintingForm2);
				selectedFarmPrintingForm = selectedFarmPrintingForm2;
				selectedFarmPrintingForm2 = null;
			}
			finally
			{
				if(selectedFarmPrintingForm2 != null)
				{
					selectedFarmPrintingForm2.Dispose();
				}
			}
			return selectedFarmPrintingForm;
		}

		/// <summary>
		/// Initialise le module de la Sélection des exploitations.
		/// </summary>
		private void InitializeModule(SelectedFarmForm selectedFarmPrintingForm)
		{
			InternalModule = new HighEnvironnementalValuePrintingModule(selectedFarmPrintingForm.Module);
		}

		/// <summary>
		/// Configure le module pour les filtres par défaut
		/// </summary>
		private void InitDefaultFilterModule()
		{
			this.xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

			// On désactive la sélection des exploitations et des lots pour ne pas avoir de modification possible du filtre annuel
			this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.ReadOnly;
			this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.ReadOnly;

			Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
		}

		/// <summary>
		/// Forwards the proposed filter to the module before it is committed.
		/// </summary>
		private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
		{
			Module.DefaultFilterChanging(e.ProposedValue);
		}
	}
}
