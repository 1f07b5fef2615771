/*
 * Builds a printing dialog for the fertilizer spreading summary by plot around an embedded plot
 * selection form. The constructor shows that form, builds a
 * FertiPlotFertilizerSummaryPrintingModule from its module, then assigns the default filter module
 * and binds controls. Module is a cast of InternalModule, so nothing may touch it before
 * InitializeModule. Filter edits are relayed to the printing module, and closing is cancelled if
 * the selection presenter cannot close what it shows.
 */
using System.ComponentModel;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.FertilizerSummary
{
    /// <summary>
    /// Interaction logic for FertiPlotFertilizerSummaryPrintingForm.xaml
    /// </summary>
    public partial class FertiPlotFertilizerSummaryPrintingForm
    {
        /// <summary>
        /// Assigned in InitializeSelectedPlotPrintingForm; the Closing handler asks it to close all
        /// content.
        /// </summary>
        private UIContentPresenter _selectionPresenter;
        public FertiPlotFertilizerSummaryPrintingModule Module
        {
            // The cast depends on InitializeModule having run first.
            get { return ((FertiPlotFertilizerSummaryPrintingModule)InternalModule); }
        }

        /// <summary>
        /// Null settings select the editable filter module created from null.
        /// </summary>
        public FertiPlotFertilizerSummaryPrintingForm()
            : this(null, null)
        {
        }

        public FertiPlotFertilizerSummaryPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            var selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            // Needs the selection form from the previous step, because the printing module is
            // created from that form's module.
            InitializeModule(selectedPlotPrintingForm);
            DefaultDialogHostButton = DialogHostButton.OK;

            // Known settings are shown read-only at tenant level; with none, an editable filter
            // module is created from null.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Tenant, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {

                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);

            }
            xPrintingChoiceControl.DataContext = Module;
            PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;

            Closing += FertiPlotFertilizerSummaryPrintingForm_Closing;

            // Must come after the filter module is assigned, since it binds the control to it and
            // subscribes to its FilterChanging event.
            InitDefaultFilterModule();
        }

        void FertiPlotFertilizerSummaryPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // The close goes ahead only when CloseAll returns true.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        /// <summary>
        /// The plot form is disposed only when showing it fails; on success it stays shown in the
        /// selection presenter and the returned instance remains usable.
        /// </summary>
        SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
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
                if (selectedPlotPrintingForm != null)
                {
                    selectedPlotPrintingForm.Dispose();
                }
                // After disposing the partly built form, the exception leaves the constructor
                // unchanged.
                throw;
            }

            return selectedPlotPrintingForm;
        }

        void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            InternalModule = new FertiPlotFertilizerSummaryPrintingModule(selectedPlotPrintingForm.Module);
        }
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;

            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Only the proposed settings reach the printing module.
            Module.DefaultFilterChanging(e.ProposedValue);
        }
    }
}
