/*
 * Builds the purchase report printing dialog. It shows a SelectedFarmForm in a content presenter,
 * wraps that form's module in a PurchaseReportPrintingModule, and binds the printing-choice and
 * default-filter controls to it. Both constructors follow the same order, because Module reads
 * InternalModule and works only after InitializeModule has run. Default-filter changes go to the
 * module before they apply, and the harvest-year radio label is refreshed after they apply.
 * Closing the dialog is cancelled unless every selection window in the presenter closes.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing.PurchaseReport
{
    /// <summary>
    /// Interaction logic for PurchaseReportPrintingForm.xaml
    /// </summary>
    public partial class PurchaseReportPrintingForm : UIForm
    {
        // 599361
        private UIContentPresenter _selectionPresenter;

        public PurchaseReportPrintingModule Module
        {
            // Reads InternalModule through a cast, so it can be used only after InitializeModule
            // has assigned it.
            get { return (PurchaseReportPrintingModule)InternalModule; }
        }

        public PurchaseReportPrintingForm()
        {
            InitializeComponent();

            xDocumentPrintingButtonsControl.Focus(); // 581749

            // The selection form is created and shown first because InitializeModule builds the
            // printing module from that form's Module.
            SelectedFarmForm farmSelectionPrintingForm = InitializeSelectedFarmPrintingForm();
            {
                InitializeModule(farmSelectionPrintingForm);

                DefaultDialogHostButton = DialogHostButton.OK;

                // Without caller settings, the default filter module is created with null. The
                // other constructor passes the ClientFarm level and the supplied settings.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
                xPrintingChoiceControl.DataContext = Module;

                // The module handles parameter preparation for the farm selection, so this
                // subscription needs Module to exist already.
                PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.FarmSelectionPrintingForm_PrepareParamChanged);
                Closing += PurchaseReportPrintingForm_Closing; // 599361

                // Runs last because it binds to Module.DefaultFilterModule and subscribes to its
                // events, so that property must already be assigned.
                InitDefaultFilterModule();
            }
        }

        // 617468
        public PurchaseReportPrintingForm(DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();

            SelectedFarmForm farmSelectionPrintingForm = InitializeSelectedFarmPrintingForm();
            {
                InitializeModule(farmSelectionPrintingForm);

                DefaultDialogHostButton = DialogHostButton.OK;

                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.ClientFarm, defaultFilterSettings);
                xPrintingChoiceControl.DataContext = Module;

                PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.FarmSelectionPrintingForm_PrepareParamChanged);
                Closing += PurchaseReportPrintingForm_Closing; // 599361

                InitDefaultFilterModule();
            }
        }

        // 599361
        // Permet de savoir si les fenêtres de sélection peuvent être toutes fermées lors de l'appui sur OK
        private void PurchaseReportPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // If CloseAll returns false, the close is cancelled and the dialog stays open while
            // any selection window refuses to close.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        private SelectedFarmForm InitializeSelectedFarmPrintingForm()
        {
            // The presenter is kept in a field so the Closing handler can later close everything
            // it shows.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedFarmForm selectedFarmPrintingForm;

            // The form stays shown in the presenter; its Module is used in InitializeModule.
            selectedFarmPrintingForm = new SelectedFarmForm();
            {
                _selectionPresenter.Show(selectedFarmPrintingForm);
            }

            return selectedFarmPrintingForm;
        }

        private void InitializeModule(SelectedFarmForm selectedFarmPrintingForm)
        {
            // The printing module shares the selection form's module, so farm selections made in
            // that form are visible to the printing module.
            InternalModule = new PurchaseReportPrintingModule(selectedFarmPrintingForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // The company and farm-group parts of the default filter are read-only in this dialog.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.ReadOnlyAccess; 
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.ReadOnlyAccess; 
            // FilterChanging lets the module see the proposed value before it is applied.
            // FilterChanged only updates the UI afterwards.
            Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
            Module.DefaultFilterModule.FilterChanged += new EventHandler<DefaultFilterSettingsChangedEventArgs>(DefaultFilterModule_FilterChanged);
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        /// <summary>
        /// Puts the harvest-year label for the newly chosen HarvestYearId on the first radio
        /// button.
        /// </summary>
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            //On met à jour le radio button harvestlabel pour savoir quelle année de campagne on est 
            ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId);
        }
    }
}
