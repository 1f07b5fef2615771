/*
 * Hosts the input transfer invoice screen. The constructor builds the XAML, creates an
 * InputTransferInvoiceModule as the form's module, and hooks the master grid's previous-value
 * copying event to mark it handled for the destination farm column. Data loading is passed to the
 * module. Two static, lazily built commands open the purchase report printing dialog and take a
 * module as their command parameter. Both are enabled only while that module has current items,
 * and both hand its default filter and farm IDs to a shared helper that picks the report kind.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Lanlavik.PV.Core.UIEntityForm;

using Lanlavik.Windows.Controls;

using Lanlavik.Windows.Input;


using Lanlavik.PV.Common;

using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Core.Printing.PurchaseReport;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    public partial class InputTransferInvoiceForm : UIEntityForm.UIEntityForm
    {
        #region variables
        /// <summary>
        /// Static, so the command built on first read of its property is shared by every form
        /// instance.
        /// </summary>
        private static UIDelegateCommand _purchaseReportPrintingCommand;
        private static UIDelegateCommand _purchaseReportByProviderPrintingCommand;
        #endregion
        #region Module

        private void InitializeModule()
        {
            this.Module = new InputTransferInvoiceModule();
        }

        public InputTransferInvoiceModule Module
        {
            get
            {
                return ((InputTransferInvoiceModule)InternalModule);
            }
            set
            {
                // Both base slots get the same instance. The getter reads InternalModule and casts
                // it, so if that slot held another type the cast would throw InvalidCastException.
                InternalPVModule = value;
                InternalModule = value;
            }
        }
        #endregion

        #region Constructor

        public InputTransferInvoiceForm()
        {

            InitializeComponent();

            InitializeModule();

            // Subscribed only after InitializeComponent, because that call assigns the named
            // element xInputTransferInvoiceMaster; before it the field is null.
            this.xInputTransferInvoiceMaster.PreviousDataValueCopying += new EventHandler<Lanlavik.Windows.Controls.PreviousDataValueCopyingEventArgs>(this.XInputTransferInvoiceMaster_PreviousDataValueCopying);

        }
        #endregion
        #region gestion des événements
        void XInputTransferInvoiceMaster_PreviousDataValueCopying(object sender, Lanlavik.Windows.Controls.PreviousDataValueCopyingEventArgs e)
        {
            // Only the destination farm column is marked handled. For every other column the event
            // stays unhandled and the grid's own behaviour applies.
            if (e.LostFocusColumn == xDestinationFarmColumn)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region base entity

        protected override bool LoadData()
        {
            Module.LoadData();
            // Always reports success, so a failure inside Module.LoadData can only surface as an
            // exception.
            return true;
        }

        #endregion
        #region onglet Tableau

        private static void LaunchPrinting(FilterBase filter, List<Guid> selectedIds, DocumentCodes documentCode, InputKinds inputKind)
        {

            DocumentPrintingParameters parameters = new DocumentPrintingParameters
            {
                InputFilter = filter,
                SelectedIds = selectedIds,
                DocumentCode = documentCode,
                InputKind = inputKind
            };
            // Any other document code builds the parameters but opens nothing.
            if (documentCode == DocumentCodes.PurchaseReport || documentCode == DocumentCodes.PurchaseReportByProvider)
            {
                // The using block disposes the dialog once the modal ShowDialog call returns.
                using (var purchaseReportForm = new PurchaseReportPrintingForm(filter.DefaultFilterSettings))
                {
                    // Farm-level detail is switched off for both report kinds.
                    parameters.DetailPrintingParameters = new FarmSelectionPrintingParameters
                    {
                        FarmPrinting = FarmPrintings.NoFarm,
                    };
                    purchaseReportForm.ShowDialog(parameters);
                }
            }
        }

        public static UIDelegateCommand PurchaseReportPrintingCommand
        {
            get
            {
                // Built on first access. Later reads return the same command object.
                if (_purchaseReportPrintingCommand == null)
                {
                    _purchaseReportPrintingCommand = new UIDelegateCommand("PurchaseReportPrintingCommand",
                                                                             typeof(InputTransferInvoiceForm),
                                                                             new Action<object>(PurchaseReportPrintingCommand_Execute),
                                                                             new Func<object, bool>(PurchaseReportPrintingCommand_CanExecute));
                }
                return _purchaseReportPrintingCommand;
            }
        }

        private static void PurchaseReportPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputTransferInvoiceModule)
            {
                DefaultFilterSettings defaultFilterSettings = ((InputTransferInvoiceModule)parameter).DefaultFilter;

                // Nothing from the module's current rows is passed along. The report is scoped
                // only by the default filter and its FarmIds, which also serve as the selected
                // IDs.
                LaunchPrinting(new FilterBase { DefaultFilterSettings = defaultFilterSettings },
                               defaultFilterSettings.FarmIds,
                               DocumentCodes.PurchaseReport,
                               InputKinds.Individual);
            }
        }


        private static bool PurchaseReportPrintingCommand_CanExecute(object parameter)
        {
            bool can = false;
            //gestion de l'état du bouton PurchaseReportPrintingCommand
            if (parameter != null && parameter is InputTransferInvoiceModule && ((InputTransferInvoiceModule)parameter).CurrentItems.Count > 0)
            {
                can = true;
            }
            return can;
        }

        public static UIDelegateCommand PurchaseReportByProviderPrintingCommand
        {
            get
            {
                if (_purchaseReportByProviderPrintingCommand == null)
                {
                    // Reuses PurchaseReportPrintingCommand_CanExecute, so both printing buttons
                    // are enabled and disabled together.
                    _purchaseReportByProviderPrintingCommand = new UIDelegateCommand("PurchaseReportByProviderPrintingCommand",
                                                                             typeof(InputTransferInvoiceModule),
                                                                             new Action<object>(PurchaseReportByProviderPrintingCommand_Execute),
                                                                             new Func<object, bool>(PurchaseReportPrintingCommand_CanExecute));
                }
                return _purchaseReportByProviderPrintingCommand;
            }
        }

        /// <summary>
        /// Matches the plain purchase report execute step except for the document code, so the
        /// dialog opens for the by-provider report with the same filter and farm IDs.
        /// </summary>
        private static void PurchaseReportByProviderPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputTransferInvoiceModule)
            {
                DefaultFilterSettings defaultFilterSettings = ((InputTransferInvoiceModule)parameter).DefaultFilter;

                LaunchPrinting(new FilterBase { DefaultFilterSettings = defaultFilterSettings },
                               defaultFilterSettings.FarmIds,
                               DocumentCodes.PurchaseReportByProvider,
                               InputKinds.Individual);
            }
        }

        #endregion
    }
}
