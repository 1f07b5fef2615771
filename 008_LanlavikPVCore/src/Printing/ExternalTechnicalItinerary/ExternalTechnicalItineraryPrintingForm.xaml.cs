using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;


namespace Lanlavik.PV.Core.Printing.ExternalTechnicalItinerary
{
    /// <summary>
    /// Logique d'interaction pour ExternalTechnicalItineraryPrintingForm.xaml
    /// </summary>
    public partial class ExternalTechnicalItineraryPrintingForm : Progiciel.Windows.UIForm
    {
        #region Members
        private Progiciel.Windows.Host.UIContentPresenter _selectionPresenter;
        #endregion

        #region Contructor
        /// <summary>
        /// Without arguments the form gets no format state and falls back to the saved default
        /// filter.
        /// </summary>
        public ExternalTechnicalItineraryPrintingForm()
            : this(null, null)
		{
		}

		public ExternalTechnicalItineraryPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			//Initialisation graphique :
			InitializeComponent();

			//Initialisation des présenteurs et du contenu graphique :
            var selectedPlotPF = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);

			//Initialisation du module métier :
			InitializeModule(selectedPlotPF);

			//Paramètrage graphique :
			DefaultDialogHostButton = Windows.Host.DialogHostButton.Cancel;

			//Initialisation du filtre par défaut :
			if (defaultFilterSettings != null)
			{
				//Si on a un paramétre en entrée, on le renseigne - aucun droit de changer le contexte :
				Module.DefaultFilterModule = new Core.Settings.InputDefaultFilterSettingsModule(PVContextLevel.Farms, 
					defaultFilterSettings, 
					Windows.Data.UIModuleBaseOptions.ReadOnly);
			}
			else
			{
				//Sinon on prend le paramètre sauegardé :
				Module.DefaultFilterModule = new Core.Settings.InputDefaultFilterSettingsModule(null);
			}
			//Initialisation du context :
			xPrintingChoiceControl.DataContext = Module;

			//Convention de programmation : on écoute l'évènement ici :
			PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;

			// Evenement de fermeture de la fenêtre :
			Closing += ExternalTechnicalItineraryPrintingForm_Closing;

			//Initialisation du module filtre par défaut :
			InitDefaultFilterModule();
		}
		#endregion

	

		#region DefaultFilter
		private void InitDefaultFilterModule()
		{
			//Branchement du filtre : il ne doit pas être changeable :
			xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // Companies and farm groups stay read-only even when the saved filter is used.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.ReadOnly;
			xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.ReadOnly;

			//Convention de programmation : on écoute l'évènement ici :
			Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
			Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
		}

		/// <summary>
		/// Evènement de changement du filtre par défaut
		/// </summary>
		private void DefaultFilterModule_FilterChanging(object sender, Core.Settings.DefaultFilterSettingsChangingEventArgs e)
		{
			// Reloads the selection with the proposed filter before the change is committed.
			Module.DefaultFilterChanging(e.ProposedValue);
		}

		private void DefaultFilterModule_FilterChanged(object sender, Core.Settings.DefaultFilterSettingsChangedEventArgs e)
		{
			// Both radio labels follow the new harvest year; the second call passes true for the
			// date-to-date wording.
			HarvestExtendedRadioButton.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, false);
			DateToDateExtendedRadioButton.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, true);
		}
		#endregion

		#region Closing
		/// <summary>
		/// Méthode de traitement de l'événement "Closing" de la fenêtre
		/// </summary>
		/// <param name="sender">L'objet à l'origine de l'évènement</param>
		/// <param name="e">Les paramètres associés à l'évènement</param>
		private void ExternalTechnicalItineraryPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled if any hosted selection content refuses to close.
			e.Cancel = !_selectionPresenter.CloseAll();
		}
		#endregion

		#region Controller Selected Plot
		private Core.Printing.SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, 
			DefaultFilterSettings defaultFilterSettings)
		{
			_selectionPresenter = new Progiciel.Windows.Host.UIContentPresenter(xSelectedEntitiesContentPresenter);

			// The selection form stays shown in the presenter and its Module is used afterwards.
			var form = new Core.Printing.SelectedPlotForm(mainFormatState, defaultFilterSettings);
			_selectionPresenter.Show(form);
			return form;
		}
		#endregion

		#region Module
		private void InitializeModule(Core.Printing.SelectedPlotForm selectedPlotPrintingForm)
		{
            InternalModule = new ExternalTechnicalItineraryPrintingModule(selectedPlotPrintingForm.Module);
		}
		#endregion
	
	
	    #region Properties
        public ExternalTechnicalItineraryPrintingModule Module
        {
            get { return (ExternalTechnicalItineraryPrintingModule)InternalModule; }
        }
		#endregion
    }
}
