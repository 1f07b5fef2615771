/*
 * Backs a WPF screen that lists stock price supplies and prints reports from them. The constructor
 * starts a stopwatch, sets up the module and the XAML, and applies the right read from function
 * "150"; the first Loaded event stops that stopwatch. Four static print commands receive the
 * module as their parameter, each is enabled only when the module has current items, and all route
 * to LaunchPrinting, which picks the printing form from the document code. A click on one named
 * image column runs the module's WAPDetailCommand, and TextStockConverter paints text red when it
 * starts with a minus sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Printing.PurchaseReport;
using Lanlavik.PV.Core.Printing.StockPriceSupply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Microsoft.Windows.Controls;
using MouseButtonEventHandler = System.Windows.Input.MouseButtonEventHandler;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Interaction logic for InputStockPriceSupplyForm.xaml
    /// </summary>
    public partial class InputStockPriceSupplyForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// The stopwatch starts first so the opening time it measures includes building the module
        /// and the XAML components. The module is set before InitializeComponent, so it already
        /// exists while the components are built. When the right on function "150" is HideReadOnly,
        /// the slave part gets that same right.
        /// </summary>
        public InputStockPriceSupplyForm()
        {
            _stopWatch = Stopwatch.StartNew();
            this.InitializeModule();
            this.InitializeComponent();
            FunctionManager.SetOverrideVisibility(this.Navigator, Visibility.Collapsed);
            if (FunctionManager.Instance.GetFunction("150").RightType == Lanlavik.Rights.RightType.HideReadOnly)
            {
                this.SlaveRightType = Lanlavik.Rights.RightType.HideReadOnly;
            }
            Loaded += InputStockPriceSupplyForm_Loaded;
        }

        void InputStockPriceSupplyForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the form is put back into the visual tree, so the handler
            // removes itself and the opening is tracked only once.
            Loaded -= InputStockPriceSupplyForm_Loaded;
            TrackOpening();
        }

        void TrackOpening()
        {
            // Stops the stopwatch started in the constructor and reports the elapsed time under
            // the key "Stocks_Ouverture".
            this.StopStopwatch("Stocks_Ouverture", null);
        }

#region Module

        private void InitializeModule()
        {
            this.Module = new InputStockPriceSupplyModule();
        }

        /// <summary>
        /// The getter casts base.InternalModule back to the concrete module type. The setter writes
        /// the same instance into both InternalModule and InternalPVModule, so both base slots
        /// always refer to one module.
        /// </summary>
        public InputStockPriceSupplyModule Module
        {
            get { return (InputStockPriceSupplyModule) base.InternalModule; }
            set
            {
                base.InternalModule = value;
                InternalPVModule = value;
            }
        }
#endregion

#region Master
        /// <summary>
        /// When no item is current, the first item is made current. If that move fails because the
        /// list is empty, the slave part is switched to HideHasReadOnly. IsFirstLoad is cleared on
        /// the first pass through here.
        /// </summary>
        protected override void MasterMoveOnCurrent()
        {
            //détermine les droits d'accès en fonction des fermes remontés par le service                
            if (this.Module.CurrentItems.CurrentItem == null)
            {
                if (!this.Module.CurrentItems.MoveCurrentToFirst())
                {
                    this.SlaveRightType = Lanlavik.Rights.RightType.HideHasReadOnly;
                }
            }
            if (IsFirstLoad)
            {
                IsFirstLoad = false;
            }
        }
#endregion

#region Navigator

        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new StockPriceSupplyBusinessFilterForm(this.Module.BusinessFilterModule);
        }
        /// <summary>
        /// The &amp;&amp; short-circuits: base.LoadData runs only when the module loaded its data,
        /// and a failed module load makes the whole load return false.
        /// </summary>
        protected override bool LoadData()
        {
            return this.Module.LoadData() && base.LoadData();
        }
#endregion

        #region Print
        /// <summary>
        /// Wraps the filter, the ids, the document code and the input kind into one parameter
        /// object. The switch then chooses the form and the detail parameters. Both purchase report
        /// codes share PurchaseReportPrintingForm with FarmPrinting set to PurchaseReport, so only
        /// DocumentCode in the parameters tells them apart. Any other code throws
        /// NotImplementedException before a dialog is shown.
        /// </summary>
        private static void LaunchPrinting(FilterBase filter, List<Guid> selectedIds, DocumentCodes documentCode, InputKinds inputKind)
        {
            UIForm printingForm;
            DocumentPrintingParameters documentPrintingParameters = new DocumentPrintingParameters()
                                                                        {
                                                                            InputFilter = filter,
                                                                            SelectedIds = selectedIds,
                                                                            DocumentCode = documentCode,
                                                                            InputKind = inputKind
                                                                        };
            switch (documentCode)
            {
                case DocumentCodes.StockPriceSupplySyntheticPrint:
                case DocumentCodes.StockPriceSupplyDetailedPrint:
                    printingForm = new StockPriceSupplyPrintingForm();
                    documentPrintingParameters.DetailPrintingParameters = new SupplySelectionPrintingParameters();
                    break;
                case DocumentCodes.PurchaseReportPrint:
                case DocumentCodes.PurchaseReportByProviderPrint:
                    printingForm = new PurchaseReportPrintingForm(filter.DefaultFilterSettings);
                    documentPrintingParameters.DetailPrintingParameters =
                        new FarmSelectionPrintingParameters
                            {
                                FarmPrinting = FarmPrintings.PurchaseReport
                            };
                    break;
                default:
                    throw new NotImplementedException();
            }
            // The dialog is modal, so the calling command returns only after the printing form is
            // closed.
            printingForm.ShowDialog(documentPrintingParameters);
        }

        /// <summary>
        /// The command is built on first access and then reused. The backing field is static, so
        /// every instance of the form shares the one command.
        /// </summary>
        public static UIDelegateCommand StockPriceSupplySyntheticPrintingCommand
        {
            get
            {
                return _stockPriceSupplySyntheticPrintingCommand ?? (_stockPriceSupplySyntheticPrintingCommand =
                    new UIDelegateCommand("StockPriceSupplySyntheticPrintingCommand",
                                          typeof(InputStockPriceSupplyForm),
                        StockPriceSupplySyntheticPrintingCommand_Execute, PrintingCommand_CanExecute));
            }
        }

        /// <summary>
        /// Parameters that are not the module are ignored. When the filter's default settings do
        /// not hold exactly one farm group, a violation that needs user validation is raised
        /// through the module, and nothing is printed. Otherwise the SupplyId of each selected item
        /// is sent for the synthetic print.
        /// </summary>
        static private void StockPriceSupplySyntheticPrintingCommand_Execute(object parameter)
        {
            if (parameter is InputStockPriceSupplyModule)
            {
                InputStockPriceSupplyModule module = (InputStockPriceSupplyModule)parameter;

                if (!module.StockFilter.DefaultFilterSettings.HaveOnlyOneFarmGroup)
                {
                    BusinessResult businessResult = new BusinessResult();
                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.RequireUserValidate,
                                                  "Core.Economic.Supply.InputStockPriceSupplyForm.FarmGroupIdsWarning");
                    module.ThrowBusinessResult(businessResult);
                }
                else
                {
                    LaunchPrinting(module.StockFilter,
                                   module.CurrentItems.SelectedItems.Select(item => item.SupplyId).ToList(),
                                   DocumentCodes.StockPriceSupplySyntheticPrint,
                                   InputKinds.StockPriceSupply);
                }
            }
        }

        public static UIDelegateCommand StockPriceSupplyDetailedPrintingCommand
        {
            get
            {
                return _stockPriceSupplyDetailedPrintingCommand
                       ?? (_stockPriceSupplyDetailedPrintingCommand = new UIDelegateCommand("StockPriceSupplyDetailedPrintingCommand",
                           typeof(InputStockPriceSupplyForm),
                                                StockPriceSupplyDetailedPrintingCommand_Execute,
                                                PrintingCommand_CanExecute));
            }
        }

        /// <summary>
        /// Works like the synthetic print but collects the supply ids in a loop before the
        /// farm-group check, so it builds the list even when the check then stops the print.
        /// </summary>
        static private void StockPriceSupplyDetailedPrintingCommand_Execute(object parameter)
        {
            if (parameter is InputStockPriceSupplyModule)
            {
                InputStockPriceSupplyModule module = (InputStockPriceSupplyModule)parameter;
                var items = module.CurrentItems.SelectedItems;
                List<Guid> supplyIds = new List<Guid>();
                foreach (var item in items)
                {
                    supplyIds.Add(item.SupplyId);
                }

                if (!module.StockFilter.DefaultFilterSettings.HaveOnlyOneFarmGroup)
                {
                    BusinessResult businessResult = new BusinessResult();
                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.RequireUserValidate,
                                                  "Core.Economic.Supply.InputStockPriceSupplyForm.FarmGroupIdsWarning");
                    module.ThrowBusinessResult(businessResult);
                }
                else
                {
                    LaunchPrinting(module.StockFilter,
                                   supplyIds,
                                   DocumentCodes.StockPriceSupplyDetailedPrint,
                                   InputKinds.StockPriceSupply);
                }
            }
        }

        /// <summary>
        /// Returns true only when the parameter is the module and CurrentItems holds at least one
        /// item. The selection is not checked, so the command can run with nothing selected, and
        /// the id list passed on is then empty.
        /// </summary>
        static private bool PrintingCommand_CanExecute(object parameter)
        {
            bool canExecute = false;
            if (parameter is InputStockPriceSupplyModule)
            {
                if (((InputStockPriceSupplyModule)parameter).CurrentItems.Count > 0)
                {
                    canExecute = true;
                }
            }
            return canExecute;
        }

        public static UIDelegateCommand PurchaseReportPrintingCommand
        {
            get
            {
                return _purchaseReportPrintingCommand ?? (_purchaseReportPrintingCommand =
                    new UIDelegateCommand("PurchaseReportPrintingCommand",
                                          typeof(InputStockPriceSupplyForm),
                        PurchaseReportPrintingCommand_Execute, PurchaseReportPrintingCommand_CanExecute));
            }
        }

        /// <summary>
        /// Unlike the stock price prints, this passes FarmId rather than SupplyId, uses
        /// InputKinds.None and has no farm-group check. Select is not followed by Distinct, so
        /// three selected rows of one farm put that farm's id into the list three times.
        /// </summary>
        static private void PurchaseReportPrintingCommand_Execute(object parameter)
        {
            if (parameter is InputStockPriceSupplyModule)
            {
                InputStockPriceSupplyModule module = (InputStockPriceSupplyModule)parameter;
                LaunchPrinting(module.StockFilter,
                               module.CurrentItems.SelectedItems.Select(item => item.FarmId).ToList(),
                               DocumentCodes.PurchaseReportPrint,
                               InputKinds.None);
            }
        }
        /// <summary>
        /// Same rule as PrintingCommand_CanExecute: the module must have at least one current item.
        /// </summary>
        static private bool PurchaseReportPrintingCommand_CanExecute(object parameter)
        {
            bool canExecute = false;
            if (parameter is InputStockPriceSupplyModule)
            {
                if (((InputStockPriceSupplyModule)parameter).CurrentItems.Count > 0)
                {
                    canExecute = true;
                }
            }
            return canExecute;
        }

        public static UIDelegateCommand PurchaseReportByProviderPrintingCommand
        {
            get
            {
                return _purchaseReportByProviderPrintingCommand ?? (_purchaseReportByProviderPrintingCommand =
                    new UIDelegateCommand("PurchaseReportByProviderPrintingCommand",
                                          typeof(InputStockPriceSupplyForm),
                        PurchaseReportByProviderPrintingCommand_Execute, PurchaseReportByProviderPrintingCommand_CanExecute));
            }
        }

        /// <summary>
        /// Identical to PurchaseReportPrintingCommand_Execute except for the document code, which
        /// LaunchPrinting maps to the same form and detail parameters.
        /// </summary>
        static private void PurchaseReportByProviderPrintingCommand_Execute(object parameter)
        {
            if (parameter is InputStockPriceSupplyModule)
            {
                InputStockPriceSupplyModule module = (InputStockPriceSupplyModule)parameter;
                LaunchPrinting(module.StockFilter,
                               module.CurrentItems.SelectedItems.Select(item => item.FarmId).ToList(),
                               DocumentCodes.PurchaseReportByProviderPrint,
                               InputKinds.None);
            }
        }
        /// <summary>
        /// Same rule as the other CanExecute methods: enabled only when the module has at least one
        /// current item.
        /// </summary>
        static private bool PurchaseReportByProviderPrintingCommand_CanExecute(object parameter)
        {
            bool canExecute = false;
            if (parameter is InputStockPriceSupplyModule)
            {
                if (((InputStockPriceSupplyModule)parameter).CurrentItems.Count > 0)
                {
                    canExecute = true;
                }
            }
            return canExecute;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Backing fields for the lazily created commands. They are static, so the commands outlive
        /// any single form instance.
        /// </summary>
        private static UIDelegateCommand _stockPriceSupplySyntheticPrintingCommand;
        private static UIDelegateCommand _stockPriceSupplyDetailedPrintingCommand;
        private static UIDelegateCommand _purchaseReportPrintingCommand;
        private static UIDelegateCommand _purchaseReportByProviderPrintingCommand;

        /// <summary>
        /// Acts only when three things hold: the grid's current cell is valid, that cell's column
        /// is an image column, and the click started inside a DataGridCell rather than in a header
        /// or on empty grid space.
        /// </summary>
        private void InputStockPriceSupplyList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.xInputStockPriceSupplyList.CurrentCell.IsValid)
            {
                if (this.xInputStockPriceSupplyList.CurrentCell.Column is ExtendedDataGridImageColumn)
                {
                    if (ExtendedVisualTreeHelper.GetParentByType<Microsoft.Windows.Controls.DataGridCell>((DependencyObject)e.OriginalSource) != null)
                    {
                        // The column is matched by its declared name. Only the weighted average
                        // price detail column has an action, and clicks on any other image column
                        // do nothing.
                        switch (((IExtendedDataGridColumn)this.xInputStockPriceSupplyList.CurrentCell.Column).Name)
                        {
                            case "xWeightedAveragePriceDetailColumn":
                                {
                                    ((InputStockPriceSupplyModule)this.DataContext).WAPDetailCommand.Execute(null);

                                    break;
                                }

                        }

                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Turns a displayed stock text into a foreground brush. Null or empty text gives black, text
    /// whose first character is '-' gives red, and any other text gives black. For example, "-12,5"
    /// is shown in red and "3" in black. A value that is not a string makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public class TextStockConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(string.IsNullOrEmpty((string)value))
            {
                return new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else
            {
                if(((string)value)[0].Equals('-'))
                {
                    return new SolidColorBrush(System.Windows.Media.Colors.Red);
                }
                return new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }

        /// <summary>
        /// Always returns null, so the converter supports one-way use only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
