/*
 * Builds a printing dialog: a plot-selection form is shown inside a content presenter, and a
 * TechnicalItineraryPrintingModule wrapping that form's module becomes this form's module. The
 * constructor's order matters: the plot form is created first, then the module, then the default
 * filter module, which is bound and subscribed last. Filter changes are forwarded to the module,
 * and the two harvest-year radio buttons are relabelled after each change. Closing the window is
 * refused while the presenter cannot close its content.
 */
using System.ComponentModel;
using System.Windows.Controls;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;



namespace Lanlavik.PV.Core.Printing.TechnicalItinerary
{
    /// <summary>
    /// Interaction logic for TechnicalItineraryPrintingForm.xaml
    /// </summary>
    public partial class TechnicalItineraryPrintingForm : UIForm
    {
        /// <summary>
        /// Holds the selected-plot form inside xSelectedEntitiesContentPresenter; it is set during
        /// construction and asked to close its content when this form closes.
        /// </summary>
        UIContentPresenter _selectionPresenter;

        /// <summary>
        /// Casts InternalModule, so it is null until InitializeModule has run; every use of Module
        /// in the constructor comes after that call.
        /// </summary>
        public TechnicalItineraryPrintingModule Module { get { return (TechnicalItineraryPrintingModule)InternalModule; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="TechnicalItineraryPrintingForm"/> class.
        /// </summary>
        public TechnicalItineraryPrintingForm() : this(null, null) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="TechnicalItineraryPrintingForm"/> class.
        /// </summary>
        /// <param name="mainFormatState">State of the main format.</param>
        public TechnicalItineraryPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            this.InitializeComponent();
            this.xDocumentPrintingButtonsControl.Focus();

            // The plot form must exist first, because the printing module is built around its
            // Module.
            SelectedPlotForm selectedPlotPrintingForm = this.InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            this.InitializeModule(selectedPlotPrintingForm);

            this.DefaultDialogHostButton = DialogHostButton.Ok;

            // With supplied settings, the filter module is created at report level and read-only;
            // the parameterless constructor passes null, so only the null-argument variant is
            // built.
            if (defaultFilterSettings != null)
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.Report, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            else
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
            
            this.xPrintingChoiceControl.DataContext = Module;
            this.PrepareParamChanged += this.Module.PlotSelectionPrintingForm_PrepareParamChanged;
            this.Closing += TechnicalItineraryPrintingForm_Closing;
            // Runs last because it binds and subscribes to the DefaultFilterModule assigned just
            // above.
            this.InitDefaultFilterModule();
        }

        private void InitDefaultFilterModule()
        {
            this.xDefaultFilterSettingsControl.DataContext = this.Module.DefaultFilterModule;
            this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.None;
            this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.None;
            this.Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            this.Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Passes the proposed filter value to the module before the change takes effect.
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
             // Both labels come from the new harvest year, with only the boolean argument
             // differing, so the radio buttons follow the selected year.
             this.ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, false);
             this.ExtendedRadioButton_2.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, true);
        }
        

        private void TechnicalItineraryPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // If the presenter cannot close its content, the window close is cancelled.
            e.Cancel = !this._selectionPresenter.CloseAll();
        }

        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            this._selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);

            SelectedPlotForm selectedPlotPrintingForm = null;
            try
            {
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                this._selectionPresenter.Show(selectedPlotPrintingForm);
            }
            catch
            {
                // The form is disposed only when its constructor succeeded but Show failed; the
                // exception is then rethrown unchanged.
                if (selectedPlotPrintingForm != null)
                    selectedPlotPrintingForm.Dispose();
                throw;
            }
            return selectedPlotPrintingForm;
        }

        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            this.InternalModule = new TechnicalItineraryPrintingModule(selectedPlotPrintingForm.Module);
        }
    }
}
