using Lanlavik.Windows.Host;
using System.ComponentModel;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing.EconomicTechnicalItinerary
{
    /// <summary>
    /// Logique d'interaction pour EconomicTechnicalItineraryPrintingForm.xaml.
    /// </summary>
    public partial class EconomicTechnicalItineraryPrintingForm
    {
        #region Attributs

        /// <summary>
        /// Le présentateur permettant de définir le contenu de la zone de sélection.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        #endregion

        #region Propriétés

        /// <summary>
        /// Accès au module de l'impression de l'itinéraire technique économique.
        /// </summary>
        public EconomicTechnicalItineraryPrintingModule Module
        {
            get
            {
                // InternalModule is assigned in InitializeModule during construction, so this cast
                // is valid once the constructor has run.
                return (EconomicTechnicalItineraryPrintingModule)InternalModule;
            }
        }
        #endregion

        #region Constructeur

        /// <summary>
        /// Initialise une instance de la classe <see cref="EconomicTechnicalItineraryPrintingForm"/>.
        /// </summary>
        public EconomicTechnicalItineraryPrintingForm() : this(null, null)
        {
        }

        /// <summary>
        /// Initialise une instance de la classe <see cref="EconomicTechnicalItineraryPrintingForm"/>.
        /// </summary>
        /// <param name="mainFormatState">Le format state de la fiche mère.</param>
        /// <param name="defaultFilterSettings">Les filtres de selection par défaut.</param>
        public EconomicTechnicalItineraryPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // InitializeComponent must run first, because the named controls are used by every
            // step that follows.
            this.InitializeComponent();
            this.xDocumentPrintingButtonsControl.Focus();

            // The plot selection form must exist before the module, since the module is built from
            // that form's Module.
            SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            InitializeModule(selectedPlotPrintingForm);

            DefaultDialogHostButton = DialogHostButton.Ok;

            //// Gestion de Filtre + Evènement
            if (defaultFilterSettings != null)
            {
                // With default settings supplied, the filter is read-only at campaign level.
                // Without them, an empty filter module is created.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Campaign, defaultFilterSettings, Windows.Data.UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
            }

            // The printing choice control binds to the module only after DefaultFilterModule is
            // set.
            this.xPrintingChoiceControl.DataContext = Module;

            PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;

            this.Closing += new CancelEventHandler(this.EconomicTechnicalItineraryPrintingForm_Closing);

            // This must come after DefaultFilterModule is assigned, because it binds and
            // subscribes to that instance.
            this.InitDefaultFilterModule();
        }
        #endregion Constructeur

        #region Méthodes privées

        /// <summary>
        /// Gestion de Filtre + Evènement.
        /// </summary>
        private void InitDefaultFilterModule()
        {
            this.xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // The company and farm group fields in the filter control get RightType.None as their
            // override right.
            this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = Rights.RightType.None;
            this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Rights.RightType.None;

            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        /// <summary>
        /// Gestion de l'affichage année courant.
        /// </summary>
        /// <param name="sender">La source du déclenchement de l'événement.</param>
        /// <param name="e">Paramètres de l'événement.</param>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // The proposed filter is passed on before it is applied, so the module can react ahead
            // of the change.
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        /// <summary>
        /// Gestion de l'affichage année courant et N-1 dans les radio boutons.
        /// </summary>
        /// <param name="sender">La source du déclenchement de l'événement.</param>
        /// <param name="e">Paramètres de l'événement.</param>
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            this.ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, false);
            this.ExtendedRadioButton_2.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, true);
        }

        private void EconomicTechnicalItineraryPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled when the selection presenter does not close all of its content.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        /// <summary>
        /// Initialise l'impression de la sélection de la parcelle.
        /// </summary>
        /// <param name="mainFormatState">Le format state de la fiche mère.</param>
        /// <param name="defaultFilterSettings">Les filtres de sélection par défaut.</param>
        /// <returns>Retourne l'impression de la sélection de la parcelle.</returns>
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // The presenter wraps xSelectedEntitiesContentPresenter and is kept in a field so the
            // Closing handler can close its content later.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedPlotForm selectedPlotPrintingForm = null;
            try
            {
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingForm);
            }
            catch
            {
                if (selectedPlotPrintingForm != null)
                {
                    selectedPlotPrintingForm.Dispose();
                }

                throw;
            }

            return selectedPlotPrintingForm;
        }

        /// <summary>
        /// Initialise le module.
        /// </summary>
        /// <param name="selectedPlotPrintingForm">L'impression de la sélection de la parcelle.</param>
        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            InternalModule = new EconomicTechnicalItineraryPrintingModule(selectedPlotPrintingForm.Module);
        }
        #endregion Méthodes privées
    }
}
