/*
 * Hosts an InputHarvestInvoiceModule built for a given form kind, loads data through it, and
 * reports each session as a trace event. Loaded records the open time and clears the module's
 * SaveHistory. Closed sums that history into added, updated and deleted counts and sends them with
 * both timestamps. Two static print commands share one CanExecute check and both pass through
 * LaunchPrinting, which saves, collects the selected ids, builds printing parameters and a format
 * filter, and shows a modal printing dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Printing.SaleReport;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using System.Diagnostics;

namespace Lanlavik.PV.Core.Economic.Harvest
{
   /// <summary>
   /// The data form to display the list and details of Harvest Invoices
   /// </summary>
   public partial class InputHarvestInvoiceForm : UIEntityForm.UIEntityForm, IComponentConnector
   {
        #region private members ------------------------------------

        /// <summary>
        /// Set in the Loaded handler and read in the Closed handler; it stays at default(DateTime)
        /// if the form closes without having loaded.
        /// </summary>
        private DateTime _openTimestamp;

        /// <summary>
        /// Static, so every form instance shares these commands; each is created on the first read
        /// of its property getter.
        /// </summary>
        private static UIDelegateCommand _saleReportByThirdPrintingCommand = null;
        private static UIDelegateCommand _saleReportByHarvestPrintingCommand = null;

        #endregion

        private void InitializeModule(HarvestInvoiceFormKind kind)
        {
            // Called by the constructor right after InitializeComponent, so Module is set before
            // any Loaded, Closing or Closed handler dereferences it.
            this.Module = new InputHarvestInvoiceModule(kind);
        }

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public InputHarvestInvoiceModule Module
        {
            get
            {
                // A cast, so it throws if InternalModule holds any other type.
                return (InputHarvestInvoiceModule)base.InternalModule;
            }
            set
            {
                // The same object is stored in both base slots; the Closing handler reads it back
                // through InternalPVModule.
                base.InternalModule = value;
                this.InternalPVModule = value;
            }
        }

        public InputHarvestInvoiceForm(HarvestInvoiceFormKind kind)
        {
            InitializeComponent();

            this.InitializeModule(kind);
            this.Loaded += new RoutedEventHandler(InputHarvestInvoiceForm_Loaded);
            this.Closing += new CancelEventHandler(InputHarvestInvoiceForm_Closing);
            this.Closed += new EventHandler(InputHarvestInvoiceForm_Closed);
        }

        private void InputHarvestInvoiceForm_Loaded(object sender, RoutedEventArgs e)
        {
            // UtcNow with the "O" format gives round-trip ISO 8601 strings in UTC for the trace.
            _openTimestamp = DateTime.UtcNow;
            // Clearing here limits the counts sent on close to saves made after this load.
            this.Module.SaveHistory.Clear();
        }

        private void InputHarvestInvoiceForm_Closed(object sender, EventArgs e)
        {
            DateTime closeTimestamp = DateTime.UtcNow;

            Lanlavik.Diagnostics.Tracing.TraceEventParameters traceEvent = new Lanlavik.Diagnostics.Tracing.TraceEventParameters();
            traceEvent.SetProperty("HarvestInvoiceFormKind", Module.FormKind.ToString());
            traceEvent.SetProperty("OpenTimestamp", _openTimestamp.ToString("O"));
            traceEvent.SetProperty("CloseTimestamp", closeTimestamp.ToString("O"));
            // Each count sums one list across every SaveHistory entry: entries with Added counts 3
            // and 2 give "5", and an empty history gives "0". It is formatted with the invariant
            // culture.
            traceEvent.SetProperty("AddedCount", FormattableString.Invariant($"{Module.SaveHistory.Sum(item => item.Added.Count)}"));
            traceEvent.SetProperty("UpdatedCount", FormattableString.Invariant($"{Module.SaveHistory.Sum(item => item.Updated.Count)}"));
            traceEvent.SetProperty("DeletedCount", FormattableString.Invariant($"{Module.SaveHistory.Sum(item => item.Deleted.Count)}"));
            Lanlavik.Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoiceForm.InputHarvestInvoiceForm_Closed", traceEvent);
        }

        /// <summary>
        /// When we click on X, the module is not in editing mode, so we need to contextualize it to cancel edits on rows
        /// that have been left varying with the click on X, (we can't launch a query on a form that is closing)
        /// this should not be the case if the row was validated with ENTER
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InputHarvestInvoiceForm_Closing(Object sender, CancelEventArgs e)
        {
            // The module is used through two different IEditableObject interfaces: IsModifying
            // comes from the Lanlavik.Data one and CancelEdit from the System.ComponentModel one.
            // CancelEdit runs only when IsModifying is false.
            if (!((Lanlavik.Data.IEditableObject)this.InternalPVModule).IsModifying)
            {
                ((System.ComponentModel.IEditableObject)this.InternalPVModule).CancelEdit();
            }
        }

        /// <summary>
        /// Method to load data when shown
        /// </summary>
        protected override Boolean LoadData()
        {
            // The module's Boolean result is passed straight back as the base form's load result.
            return this.Module.LoadData();
        }
        
        public static UIDelegateCommand SaleReportByThirdPrintingCommand
        {
            get
            {
                // The first read creates the command, bound to this form type. Every later read
                // returns that same instance.
                if (_saleReportByThirdPrintingCommand == null)
                    _saleReportByThirdPrintingCommand = new UIDelegateCommand("SaleReportByThirdPrintingCommand", typeof(InputHarvestInvoiceForm), SaleReportByThirdPrintingCommand_Execute, SaleReportPrintingCommand_CanExecute);
                return _saleReportByThirdPrintingCommand;
            }
        }


        private static void SaleReportByThirdPrintingCommand_Execute(Object parameter)
        {
            // A non-module or null parameter makes Execute do nothing. The two Execute methods
            // differ only in the DocumentCode they pass.
            if (parameter != null && parameter is InputHarvestInvoiceModule)
            {
                InputHarvestInvoiceModule module = (InputHarvestInvoiceModule)parameter;
                DocumentCodes documentCode = DocumentCodes.SaleReportByThird;
                LaunchPrinting(module, documentCode);
            }
        }


        public static UIDelegateCommand SaleReportByHarvestPrintingCommand
        {
            get
            {
                if (_saleReportByHarvestPrintingCommand == null)
                    _saleReportByHarvestPrintingCommand = new UIDelegateCommand("SaleReportByHarvestPrintingCommand", typeof(InputHarvestInvoiceForm), SaleReportByHarvestPrintingCommand_Execute, SaleReportPrintingCommand_CanExecute);
                return _saleReportByHarvestPrintingCommand;
            }
        }


        private static void SaleReportByHarvestPrintingCommand_Execute(Object parameter)
        {
            if (parameter != null && parameter is InputHarvestInvoiceModule)
            {
                InputHarvestInvoiceModule module = (InputHarvestInvoiceModule)parameter;
                DocumentCodes documentCode = DocumentCodes.SaleReportByHarvest;
                LaunchPrinting(module, documentCode);
            }
        }

        
        private static void LaunchPrinting(InputHarvestInvoiceModule module, DocumentCodes documentCode)
        {
            // the Save takes the list back to the model, giving it some time to extract it to the selected dimension.  The Printing then takes the ids from the interface model (ItemsSource), and therefore does not take it from the CurrentItems 
            module.Manager.SaveExecutedDefault(null);

            // Must follow SaveExecutedDefault, because the ids come from the saved interface
            // model.
            List<Guid> selectedIds = module.PrintingSelectedIds();

            Lanlavik.PV.Common.Harvest.HarvestFilter inputFilter = new Lanlavik.PV.Common.Harvest.HarvestFilter();
            // The filter in para gets one Clone() of the module's DefaultFilter. A separate
            // Clone() is made below for the dialog constructor.
            inputFilter.DefaultFilterSettings = module.DefaultFilter.Clone();
            DocumentPrintingParameters para = new DocumentPrintingParameters();
            para.SelectedIds = selectedIds;
            // Both sale reports use InputKinds.HarvestByDimension; only DocumentCode tells them
            // apart.
            para.InputKind = InputKinds.HarvestByDimension;
            para.DocumentCode = documentCode;
            para.InputFilter = inputFilter;

            DefaultFilterSettings defaultFilter = module.DefaultFilter.Clone();
            FormatFilter fmtFilter = new FormatFilter();
            // The format lookup is keyed by the current PV context level and a fixed form id.
            fmtFilter.PVContextLevel = PVContextManager.CurrentSettingMode;
            fmtFilter.IdForm = "xHarvestForm";
            BusinessResult result;
            var formatToPrint = ServiceProviderHelper<IFormatService>.Instance.LoadFormat(fmtFilter, out result);
            // The using block disposes the dialog once ShowDialog returns.
            using (SaleReportPrintingForm popup = new SaleReportPrintingForm(formatToPrint, defaultFilter))
            {
                popup.ShowDialog(para);
            }
        }

        private static Boolean SaleReportPrintingCommand_CanExecute(Object parameter)
        {
            Boolean b = false;
            // Both print commands are disabled unless the parameter is an
            // InputHarvestInvoiceModule.
            if (parameter != null && parameter is InputHarvestInvoiceModule)
            {
                InputHarvestInvoiceModule module = (InputHarvestInvoiceModule)parameter;
                // The module must also have at least one current item. With 0 current items
                // CanExecute returns false, and with 1 or more it returns true.
                if (module.CurrentItems.Count > 0)
                    b = true;
            }
            return b;
        }
    }
}
