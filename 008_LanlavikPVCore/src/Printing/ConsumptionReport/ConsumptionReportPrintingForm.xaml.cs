using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing.ConsumptionReport
{
    /// <summary>Logique d'interaction pour ConsumptionReportPrintingForm.xaml</summary>
    public partial class ConsumptionReportPrintingForm : UIForm
    {
        /// <summary>Présentateur du formulaire de la liste des parcelles sélectionnées.</summary>
        private UIContentPresenter _selectionPresenter;
        /// <summary>Module du rapport de consommation</summary>
        public ConsumptionReportPrintinModule Module { get { return (ConsumptionReportPrintinModule)InternalModule; } }
        /// <summary>Nouvelle instance de la boîte de dialogue d'impression du rapport de consommation.</summary>
        public ConsumptionReportPrintingForm() : this(null, null) { }

        /// <summary>Nouvelle instance de la boîte de dialogue d'impression du rapport de consommation.</summary>
        public ConsumptionReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // Builds the named XAML elements, radio buttons included, which the filter handler
            // writes to.
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            // The plot selection form takes the same format state and filters that this dialog
            // receives.
            SelectedPlotForm plottingDoneSelectionForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            InitializeModule(plottingDoneSelectionForm);

            DefaultDialogHostButton = DialogHostButton.Cancel;
            // With filters passed in, the filter module is fixed to the farm level and read-only;
            // with none, it is built from null and left editable.
            if (defaultFilterSettings != null)
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Exploitation, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            else
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);

            xPrintingChoiceControl.DataContext = this.Module;
            // This dialog selects plots, so the plot-selection handler prepares its parameters.
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.PlotSelectionPrintingForm_PrepareParamChanged);
            Closing += new System.ComponentModel.CancelEventHandler(ConsumptionReportPrintingForm_Closing);
            // Runs last because it binds the control to the filter module set just above.
            InitDefaultFilterModule();
        }

        private void ConsumptionReportPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window stays open when the selection presenter refuses to close what it shows.
            e.Cancel = !_selectionPresenter.CloseAll();
        }


        /// <summary>Initialise la fenêtre du choix des parcelles.</summary>
        /// <returns>fenêtre du choix des parcelles</returns>
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedPlotForm selectedPlotPrintingForm = null;
            try
            {
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingForm);
            }
            catch
            {
                // Dispose runs only when Show throws, once the form was built.
                if (selectedPlotPrintingForm != null)
                    selectedPlotPrintingForm.Dispose();
                throw;
            }
            // Returns null only when the SelectedPlotForm constructor threw, and then that
            // exception escapes.
            return selectedPlotPrintingForm;
        }

        /// <summary>Initialise le Module du rapport de consommation</summary>
        /// <param name="selectedPlotPrintingForm">Formulaire de la liste des parcelles sélectionnées.</param>
        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            InternalModule = new ConsumptionReportPrintinModule(selectedPlotPrintingForm.Module);
        }

        /// <summary>Permet d'initialiser le module de filtres.</summary>
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.NoRight;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.NoRight;
            Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
            // Besides validating changes, this dialog also follows applied changes to update the
            // harvest labels.
            Module.DefaultFilterModule.FilterChanged += new EventHandler<DefaultFilterSettingsChangedEventArgs>(DefaultFilterModule_FilterChanged);
        }

        /// <summary>Gère le changement des filtres par défaut persistés en base.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Both choices are labelled from the same harvest year; the boolean alone decides
            // which label each one gets.
            ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, false);
            ExtendedRadioButton_2.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, true);
        }

        /// <summary>Validation avec les attentes de filtres valides arrivant du module de filtres</summary>
        /// <param name="sender"></param>
        /// <param name="e">les attentes de valeurs de filtres</param>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Each proposed filter value goes to the module before it is applied.
            this.Module.DefaultFilterChanging(e.ProposedValue);
        }
    }
}
