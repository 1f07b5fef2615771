/*
 * Builds the harvest report printing dialog. The constructor shows a plot selection form inside a
 * content presenter, wraps that form's module in a HarvestReportPrintingModule stored as the
 * form's module, and gives it a default filter module. Parameter preparation by the dialog is
 * routed to the module. Filter changes proposed through the default filter control are forwarded
 * to the module's DefaultFilterChanging. Closing is cancelled whenever the presenter fails to
 * close what it shows.
 */
using Lanlavik.Data.FormatState;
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

namespace Lanlavik.PV.Core.Printing.HarvestReport
{
	/// <summary>
	/// Interaction logic for HarvestReportPrintingForm.xaml
	/// </summary>
	public partial class HarvestReportPrintingForm : Lanlavik.Progiciel.Windows.UIForm
	{

		#region Fields

		/// <summary>
		/// Presenter des formulaire selectionnés.
		/// </summary>
		private Progiciel.Windows.Host.UIContentPresenter _selectionPresenter;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Retourne le module associé au fomulaire de sélection des parcelles à imprimer.
		/// </summary>
		public HarvestReportPrintingModule Module
		{
			get
			{
				// Valid only after InitializeModule has stored a HarvestReportPrintingModule in
				// InternalModule, so the constructor must not read Module before that call.
				return (HarvestReportPrintingModule)InternalModule;
			}
		}

		#endregion Properties

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public HarvestReportPrintingForm() : this(null, null)
		{ }

		/// <summary>
		/// Constructor.
		/// </summary>
		public HarvestReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			this.InitializeComponent();

			this.xDocumentPrintingButtonsControl.Focus();

			// The selection form must exist first because InitializeModule builds the printing
			// module from that form's Module.
			SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
			InitializeModule(selectedPlotPrintingForm);
			DefaultDialogHostButton = DialogHostButton.Print;

			// Supplied settings give a read-only, user-level filter module, and a null argument
			// (as from the parameterless constructor) gives a default instance.
			if(defaultFilterSettings != null)
			{
				this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.User, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
			}
			else
			{
				this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
			}

			this.xPrintingChoiceControl.DataContext = this.Module;
			this.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.PlotSelectionPrintingForm_PrepareParamChanged);

			this.Closing += HarvestReportPrintingForm_Closing;

			// Runs last because it binds the filter control to Module.DefaultFilterModule, which
			// is assigned only a few lines above.
			InitDefaultFilterModule();
		}

		private void HarvestReportPrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled whenever CloseAll reports false.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

		private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			_selectionPresenter = new Progiciel.Windows.Host.UIContentPresenter(this.xSelectedEntitiesContentPresenter);
			SelectedPlotForm selectedPlotPrintingForm = null;
			SelectedPlotForm selectedPlotPrintingForm2 = null;
			// The local is cleared only after Show succeeds, so the finally block disposes the new
			// form only if Show throws. If the SelectedPlotForm constructor itself throws, there
			// is nothing to dispose.
			try
			{
				selectedPlotPrintingForm2 = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
				_selectionPresenter.Show(selectedPlotPrintingForm2);
				selectedPlotPrintingForm = selectedPlotPrintingForm2;
				selectedPlotPrintingForm2 = null;
			}
			finally
			{
				if(selectedPlotPrintingForm2 != null)
				{
					selectedPlotPrintingForm2.Dispose();
				}
			}
			return selectedPlotPrintingForm;
		}

		private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
		{
			InternalModule = new HarvestReportPrintingModule(selectedPlotPrintingForm.Module);
		}

		/// <summary>
		/// Configure le module pour les filtres par défaut
		/// </summary>
		private void InitDefaultFilterModule()
		{
			this.xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

			// On désactive la modification des exploitations et des lots pour ne pas avoir de modification possible du filtre annuel
			this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.ReadOnly;
			// Both overrides are read-only, so companies and farm groups cannot be edited from
			// this dialog.
			this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.ReadOnly;

			// Each proposed filter change is handed to the module, which reloads the selection
			// with it.
			Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
		}

		private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
		{
			Module.DefaultFilterChanging(e.ProposedValue);
		}

		#endregion Constructor
	}
}
