/*
 * Builds the sale report print dialog. It shows a SelectedHarvestForm inside
 * xSelectedEntitiesContentPresenter, wraps that form's module in a SaleReportPrintingModule, and
 * binds the printing choice and default filter controls to it. Both constructors run the same
 * steps in the same order. They differ only in the format state and default filter settings handed
 * to the selection form, and in how the default filter module is created. The harvest radio
 * button's text follows the harvest year of each applied filter change, and closing is refused
 * while the hosted selection cannot close.
 */
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Printing.HarvestSelection;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.SaleReport
{
    public partial class SaleReportPrintingForm : UIForm
    {
        #region Variables d’instance
        private UIContentPresenter _selectionPresenter;
        #endregion Variables d’instance

        #region Proprietes

        public SaleReportPrintingModule Module
        {
            get { return (SaleReportPrintingModule)InternalModule; }      
        }

        #endregion Proprietes

        #region Constructeurs


        public SaleReportPrintingForm()
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();
            // Must run before InitializeModule, which needs the selection form's module. It also
            // creates _selectionPresenter, which the Closing handler relies on.
            var selectedHarvestForm = InitializeSelectedHarvestPrintingForm(null, null);
            {
                InitializeModule(selectedHarvestForm);
                DefaultDialogHostButton = DialogHostButton.OK;
                // InitDefaultFilterModule binds and subscribes to this module, so it is called
                // only after this assignment.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
                xPrintingChoiceControl.DataContext = Module;
                PrepareParamChanged += Module.HarvestSelectionPrintingFormPrepareParamChanged;
                Closing += HarvestReportPrintingForm_Closing;
                InitDefaultFilterModule();

            }
        }

        public SaleReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();
            var selectedHarvestForm = InitializeSelectedHarvestPrintingForm(mainFormatState, defaultFilterSettings);
            {
                InitializeModule(selectedHarvestForm);
                DefaultDialogHostButton = DialogHostButton.OK;
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Common, defaultFilterSettings);
                xPrintingChoiceControl.DataContext = Module;
                PrepareParamChanged += Module.HarvestSelectionPrintingFormPrepareParamChanged;
                Closing += HarvestReportPrintingForm_Closing;
                InitDefaultFilterModule();
            }
        }


        private void HarvestReportPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // The dialog stays open when CloseAll returns false for the hosted selection content.
            e.Cancel = !_selectionPresenter.CloseAll();
        }


        #endregion Constructeurs

        #region Methodes d’instance

        private SelectedHarvestForm InitializeSelectedHarvestPrintingForm(MainFormatState mainFormatState,DefaultFilterSettings defaultFilterSettings)
        {
            // Kept in a field so the Closing handler can close whatever this presenter shows.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedHarvestForm selectedHarvestForm;
            selectedHarvestForm = new SelectedHarvestForm(mainFormatState,defaultFilterSettings);
            {
                _selectionPresenter.Show(selectedHarvestForm);
            }
            return selectedHarvestForm;
        }

        private void InitializeModule(SelectedHarvestForm selectedHarvestForm)
        {
            InternalModule = new SaleReportPrintingModule(selectedHarvestForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // Company and farm group filters get an override right of None on this dialog.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Relabels the harvest radio button with the harvest year of the filters just applied.
            ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId);
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Hands the proposed filter values to the module while the change is still pending.
            Module.DefaultFilterChanging(e.ProposedValue);
        }
        #endregion Methodes d’instance


    }
}
