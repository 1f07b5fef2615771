/*
 * Builds a printing dialog for the farm fertilizer log around an embedded plot selection form. The
 * constructor shows the selection form, builds a FertilizerDiaryPrintingModule from that form's
 * module, then chooses the default filter module and binds the controls to it. Because Module
 * reads InternalModule, these steps depend on their order. Filter edits reach the printing module
 * through FilterChanging, and a close is refused while the selection presenter's content will not
 * close.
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

namespace Lanlavik.PV.Core.Printing.FertilizerDiary
{
    /// <summary>
    /// Interaction logic for FertilizerDiaryPrintingForm.xaml
    /// </summary>
    public partial class FertilizerDiaryPrintingForm
    {
        /// <summary>
        /// Set in InitializeSelectedPlotPrintingForm; the Closing handler calls CloseAll on it.
        /// </summary>
        private UIContentPresenter _selectionPresenter;
        /// <summary>
        /// Only valid once InitializeModule has stored the printing module in InternalModule.
        /// </summary>
        public FertilizerDiaryPrintingModule Module => (FertilizerDiaryPrintingModule)InternalModule;

        /// <summary>
        /// Passes nulls, which leads to the editable filter module created from null.
        /// </summary>
        public FertilizerDiaryPrintingForm()
            : this(null, null)
        {
        }

        public FertilizerDiaryPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            var selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            // Depends on the selection form shown just before, whose module the printing module
            // wraps.
            InitializeModule(selectedPlotPrintingForm);
            DefaultDialogHostButton = DialogHostButton.OK;

            // Supplied settings become a read-only tenant-level filter; otherwise the filter
            // module is built from null and stays editable.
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

            Closing += FertilizerDiaryPrintingForm_Closing;

            // Kept after the filter module assignment, since it attaches the control and the
            // FilterChanging handler to that module.
            InitDefaultFilterModule();
        }

        void FertilizerDiaryPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // When CloseAll returns false, the dialog's close is cancelled.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        /// <summary>
        /// The plot form is disposed only if Show fails; after a successful Show it stays with the
        /// selection presenter.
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
                // The failure propagates out of the constructor once the half-built form is
                // disposed.
                throw;
            }

            return selectedPlotPrintingForm;
        }

        void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            InternalModule = new FertilizerDiaryPrintingModule(selectedPlotPrintingForm.Module);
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
            // Forwards just the proposed filter settings to the printing module.
            Module.DefaultFilterChanging(e.ProposedValue);
        }
    }
}
