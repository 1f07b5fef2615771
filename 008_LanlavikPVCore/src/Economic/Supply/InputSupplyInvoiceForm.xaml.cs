/*
 * Code-behind for the supply invoice entry window, which creates its InputSupplyInvoiceModule and
 * loads items and persons through it. When the module's current item list empties, it jumps the
 * detail tab control to its first tab, and it restores the previous tab on a later change. It also
 * clears two lookup caches on unload and reports the window opening once to a stopwatch. It
 * exposes two static commands that print purchase reports from the module's default filter. Both
 * commands are enabled only when a module with at least one current item is passed as the command
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
using Lanlavik.PV.Core.Printing.PurchaseReport;
using Lanlavik.PV.Core.Supply;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Logique d'interaction pour InputSupplyInvoiceForm.xaml
    /// </summary>
    public partial class InputSupplyInvoiceForm : UIEntityForm.UIEntityForm
    {
        private void InitializeModule()
        {
            Module = new InputSupplyInvoiceModule();
        }

        public InputSupplyInvoiceModule Module
        {
            // Reads back whatever the setter stored in InternalModule, so it throws an
            // InvalidCastException if a module of another type was assigned there.
            get
            {
                return (InputSupplyInvoiceModule)InternalModule;
            }
            set
            {
                // The same instance is stored under both base-class fields, so the PV-specific
                // field and the UI module field never point at different modules.
                InternalPVModule = value;
                InternalModule = (IUIModule)value;
            }
        }

        #region Constructor & method

        public InputSupplyInvoiceForm()
        {
            // Timing starts before component initialization so that the opening time reported from
            // the Loaded handler includes building the visual tree.
            _stopWatch = Stopwatch.StartNew();
            InitializeComponent();
            // Runs after InitializeComponent, and Module must exist before the next line
            // subscribes to its CurrentItems collection.
            InitializeModule();
            Module.CurrentItems.CollectionChanged += new NotifyCollectionChangedEventHandler(CurrentItems_CollectionChanged);
            // Routes the import controls' commands to this form, so the form's command bindings
            // handle them.
            xImportWizard.CommandTarget = this;
            xImportBellatroCompta.CommandTarget = this;
            xInputSupplyInvoiceMaster.PreviousDataValueCopying += XInputSupplyInvoiceMaster_PreviousDataValueCopying;
            Closing += InputSupplyInvoiceForm_Closing;
            Loaded += InputSupplyInvoiceForm_Loaded;
        }

        /// <summary>
        /// Method subscribing to the end of the window loading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InputSupplyInvoiceForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the opening get tracked only once, even if Loaded is
            // raised again after the window is re-added to a visual tree.
            Loaded -= InputSupplyInvoiceForm_Loaded;
            TrackOpening();
        }

        /// <summary>
        /// Track the opening of the window
        /// </summary>
        private void TrackOpening()
        {
            StopStopwatch("Stocks_Ouvrir_Facture", null);
        }

        /// <summary>
        /// Set while the tab control has been moved to tab 0 because the item list emptied;
        /// _oldIndex holds the tab to restore.
        /// </summary>
        private bool _change;
        private int _oldIndex;

        void CurrentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Example: tab 2 is selected and the list is cleared, so _oldIndex becomes 2 and tab 0
            // is shown. When an item is added, the else branch restores tab 2. Any notification
            // that comes while the flag is set restores the index, including one that leaves the
            // list empty.
            if (Module.CurrentItems.Count == 0
                && _change == false
                && xInputSupplyInvoiceDetailControl.xInputSupplyInvoiceExtendedTabControl.SelectedIndex != -1)
            {
                _change = true;
                _oldIndex = xInputSupplyInvoiceDetailControl.xInputSupplyInvoiceExtendedTabControl.SelectedIndex;
                xInputSupplyInvoiceDetailControl.xInputSupplyInvoiceExtendedTabControl.SelectedIndex = 0;
            }
            else
            {
                if (_change)
                {
                    _change = false;
                    xInputSupplyInvoiceDetailControl.xInputSupplyInvoiceExtendedTabControl.SelectedIndex = _oldIndex;
                }
            }
        }

        /// <summary>
        /// Méthode appelée lors du déchargement de la vue
        /// </summary>
        protected override void ClearCache()
        {
            // The supply and external-third lookup providers are cleared before the base cache, so
            // the next opening reloads their data.
            Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).Clear();
            Module.InstanceFor<Third.ExternalThird.LookupExternalThirdDataProvider>(Third.ExternalThird.LookupExternalThirdDataProvider.Description).Clear();
            base.ClearCache();
        }

        /// <summary>
        /// Méthode appelée à la fermeture de la vue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSupplyInvoiceForm_Closing(object sender, CancelEventArgs e)
        {
            // The module is cast to two different IEditableObject interfaces: the IsModifying
            // check uses the Lanlavik.Data one and CancelEdit uses the System.ComponentModel one.
            if (!((Lanlavik.Data.IEditableObject)InternalPVModule).IsModifying)
            {
                ((System.ComponentModel.IEditableObject)InternalPVModule).CancelEdit();
            }
        }

        /// <summary>
        /// method subscribing to the DataValue loss focus in the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void XInputSupplyInvoiceMaster_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            if (e.LostFocusColumn == xColumnSupplyDiscountTotal || e.LostFocusColumn == xColumnSupplyDiscountTotalPercentage)
            {
                // Only the two discount-total columns mark the event handled; a focus loss on any
                // other column leaves it unhandled.
                e.Handled = true;
            }
        }

        #endregion Constructor & method

        protected override bool LoadData()
        {
            // The base class is always told the load succeeded; failures are not reported through
            // this return value.
            Module.LoadData(SupplyEntryInfoLevel.ItemsAndPersons);
            return true;
        }

        /// <summary>
        /// Print and change the printing state
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="selectedIds">Selected identifiers</param>
        /// <param name="documentCode">Code of the document.</param>
        /// <param name="inputKind">Input kind</param>
        private static void LaunchPrinting(FilterBase filter, List<Guid> selectedIds, DocumentCodes documentCode, InputKinds inputKind)
        {
            UIForm printingForm;
            using (printingForm = new UIForm())
            {
                var parameters = new DocumentPrintingParameters
                {
                    InputFilter = filter,
                    SelectedIds = selectedIds,
                    DocumentCode = documentCode,
                    InputKind = inputKind
                };

                // Only the two purchase reports are supported. They open a
                // PurchaseReportPrintingForm built from the filter's default settings, with farm
                // selection printed as a selection page. Any other document code throws
                // NotSupportedException before a dialog is shown.
                if (documentCode == DocumentCodes.StockPurchaseColumnReport || documentCode == DocumentCodes.StockPurchaseLineReport)
                {
                    printingForm = new PurchaseReportPrintingForm(filter.DefaultFilterSettings);
                    parameters.DetailPrintingParameters = new FarmSelectionPrintingParameters
                    {
                        FarmPrinting = FarmPrintings.SelectionPage
                    };
                }
                else
                {
                    throw new NotSupportedException();
                }
                printingForm.ShowDialog(parameters);
            }
        }

        #region PurchaseReportPrintingCommand

        private static UIDelegateCommand _purchaseReportPrintingCommand;

        public static UIDelegateCommand PurchaseReportPrintingCommand
        {
            get
            {
                // The command is created lazily on first access and then shared by every instance
                // of the form.
                if (InputSupplyInvoiceForm._purchaseReportPrintingCommand == null)
                {
                    InputSupplyInvoiceForm._purchaseReportPrintingCommand = new UIDelegateCommand(nameof(PurchaseReportPrintingCommand), typeof(InputSupplyInvoiceForm), PurchaseReportPrintingCommand_Execute, PurchaseReportPrintingCommand_CanExecute, new IExtendedInputGesture[0]);
                }
                return InputSupplyInvoiceForm._purchaseReportPrintingCommand;
            }
        }

        private static void PurchaseReportPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputSupplyInvoiceModule)
            {
                // The module's default filter is wrapped in a new FilterBase, and its FarmIds
                // become the selected identifiers, so the report covers the farms of the current
                // filter.
                var filter = ((InputSupplyInvoiceModule)parameter).DefaultFilter;
                LaunchPrinting(new FilterBase() { DefaultFilterSettings = filter }, filter.FarmIds, DocumentCodes.StockPurchaseColumnReport, InputKinds.None);
            }
        }

        private static bool PurchaseReportPrintingCommand_CanExecute(object parameter)
        {
            bool result = false;
            // The command is enabled only when the parameter is an InputSupplyInvoiceModule that
            // has at least one current item; null or any other parameter type disables it.
            if (parameter != null && parameter is InputSupplyInvoiceModule && ((InputSupplyInvoiceModule)parameter).CurrentItems.Count > 0)
            {
                result = true;
            }
            return result;
        }

        #endregion PurchaseReportPrintingCommand

        #region PurchaseReportByProviderPrintingCommand

        private static UIDelegateCommand _purchaseReportByProviderPrintingCommand;

        public static UIDelegateCommand PurchaseReportByProviderPrintingCommand
        {
            get
            {
                if (InputSupplyInvoiceForm._purchaseReportByProviderPrintingCommand == null)
                {
                    InputSupplyInvoiceForm._purchaseReportByProviderPrintingCommand = new UIDelegateCommand(nameof(PurchaseReportByProviderPrintingCommand), typeof(InputSupplyInvoiceForm), PurchaseReportByProviderPrintingCommand_Execute, PurchaseReportByProviderPrintingCommand_CanExecute, new IExtendedInputGesture[0]);
                }
                return InputSupplyInvoiceForm._purchaseReportByProviderPrintingCommand;
            }
        }

        private static void PurchaseReportByProviderPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputSupplyInvoiceModule)
            {
                var filter = ((InputSupplyInvoiceModule)parameter).DefaultFilter;
                // This command differs from the column report only by the document code, which
                // selects the line report layout in LaunchPrinting.
                LaunchPrinting(new FilterBase() { DefaultFilterSettings = filter }, filter.FarmIds, DocumentCodes.StockPurchaseLineReport, InputKinds.None);
            }
        }

        private static bool PurchaseReportByProviderPrintingCommand_CanExecute(object parameter)
        {
            bool result = false;
            if (parameter != null && parameter is InputSupplyInvoiceModule && ((InputSupplyInvoiceModule)parameter).CurrentItems.Count > 0)
            {
                result = true;
            }
            return result;
        }

        #endregion PurchaseReportByProviderPrintingCommand
    }
}
