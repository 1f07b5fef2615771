/*
 * Exposes the supply printing command and a static entry point that prints through the stock price
 * supply input form currently held by its form proxy.
 */
namespace Lanlavik.PV.Core.Printing.SupplySelection
{
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Printing;
    using Progiciel.Windows;
    using Windows.Input;
    using PVPrintingTaskPVParameters = Engine.Printing.PrintingTaskPVParameters;
    using Lanlavik.PV.Core.Economic.Supply;

    public static class SupplyPrintingCommand
    {
        static DelegateCommand _printingCommand;
        /// <summary>
        /// The command is created on first read and reused afterwards.
        /// </summary>
        public static DelegateCommand PrintingCommand
        {
            get
            {
                if (_printingCommand == null)
                {
                    _printingCommand = new DelegateCommand("PrintingCommand", typeof(SupplyPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);
                }
                return _printingCommand;
            }
        }

        /// <summary>
        /// A null parameter disables the command. Otherwise the command is enabled only when the
        /// proxy holds a form whose module has at least one current item, so a null or empty
        /// CurrentItems also disables it.
        /// </summary>
        static bool PrintingCommand_CanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }
            return CanPrint();
        }

        static void PrintingCommand_Execute(object parameter)
        {
            //Unused
        }

        static SupplyPrinter Printer()
        {
            // Each call wraps the form instance returned by the proxy in a new printer, so nothing
            // is kept between prints.
            return new SupplyPrinter((InputStockPriceSupplyForm)Windows.UIFormProxy<InputStockPriceSupplyFormProxy>.Instance.GetInstance());
        }

        public static bool Print(PVPrintingTaskPVParameters taskParameters, List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            // Returns true only when the print dialog closes with OK.
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }

        static bool CanPrint()
        {
            if (!Windows.UIFormProxy<InputStockPriceSupplyFormProxy>.Instance.HasInstance())
                return false;
            InputStockPriceSupplyForm inputStockPriceSupplyForm = (InputStockPriceSupplyForm)Windows.UIFormProxy<InputStockPriceSupplyFormProxy>.Instance.GetInstance();
            if (inputStockPriceSupplyForm.Module.CurrentItems != null && inputStockPriceSupplyForm.Module.CurrentItems.Count > 0)
                return true;
            return false;
        }
    }
}
