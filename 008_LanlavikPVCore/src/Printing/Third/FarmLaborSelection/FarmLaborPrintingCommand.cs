/*
 * Static print command for farm labor, built on the open InputFarmLaborForm. The command is
 * created lazily once. It can run only with a non-null parameter and an open form that has at
 * least one current item. Each print builds a new FarmLaborPrinter around that form.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.Third.FarmLaborSelection
{
    public static class FarmLaborPrintingCommand 
    {

        #region PrintingCommand

        private static DelegateCommand _printingCommand;
        public static DelegateCommand PrintingCommand
        {
            get
            {
                // Created on first access and reused for every later access.
                if (_printingCommand == null)
                {
                    _printingCommand = new DelegateCommand("PrintingCommand", typeof(FarmLaborPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);
                }
                return _printingCommand;
            }
        }

        private static bool PrintingCommand_CanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }
            return CanPrint();
        }

        private static void PrintingCommand_Execute(object parameter)
        {
            Print(parameter);
        }

        #endregion


        #region Printer

        static FarmLaborPrinter Printer()
        {
            // Assumes the proxy holds an instance, which CanPrint checks before a print can run.
            return new FarmLaborPrinter((InputFarmLaborForm)UIFormProxy<InputFarmLaborFormProxy>.Instance.GetInstance());
        }

        public static void Print(object parameter)
        {
            // The parameter must be a FarmLaborPrintings value, otherwise the cast throws.
            Printer().Print((FarmLaborPrintings)parameter);
        }

        public static bool Print(Engine.Printing.PrintingTaskPVParameters taskParameters, List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }

        #endregion

        #region CanExecute

        private static bool CanPrint()
        {
            // HasInstance is checked first so GetInstance is only called when a form is open.
            if (!UIFormProxy<InputFarmLaborFormProxy>.Instance.HasInstance())
            {
                return false;
            }

            var form = (InputFarmLaborForm)UIFormProxy<InputFarmLaborFormProxy>.Instance.GetInstance();

            // A null or empty CurrentItems list disables printing.
            if (form.Module.CurrentItems != null && form.Module.CurrentItems.Count > 0)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
