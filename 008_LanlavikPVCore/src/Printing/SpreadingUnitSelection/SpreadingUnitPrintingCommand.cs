/*
 * Exposes one shared print command for spreading units. CanExecute is false for a null parameter,
 * or when an input spreading unit form exists with no current items. Otherwise it is true,
 * including when no form exists. Execute casts the parameter to a printing kind and hands it to a
 * new printer bound to the current form. The public Print for the scheduled task goes through the
 * same printer factory.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.SpreadingUnitSelection
{
    /// <summary>
    /// Commande d'impression d'unités d'épandage
    /// </summary>
    public static class SpreadingUnitPrintingCommand
    {
        private static DelegateCommand _printingCommand;
        /// <summary>
        /// Commande d'impression
        /// </summary>
        public static DelegateCommand PrintingCommand
        {
            get
            {
                // Created on first read and reused by every later read.
                if (_printingCommand == null)
                {
                    _printingCommand = new DelegateCommand("PrintingCommand", typeof(SpreadingUnitPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);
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

            // With no form instance the item check is skipped and the command stays enabled.
            if (Windows.UIFormProxy<InputSpreadingUnitFormProxy>.Instance.HasInstance())
            {
                InputSpreadingUnitForm form = (InputSpreadingUnitForm)Windows.UIFormProxy<InputSpreadingUnitFormProxy>.Instance.GetInstance();
                if (form.Module.CurrentItems.Count == 0) return false;
            }

            return true;
        }

        private static void PrintingCommand_Execute(object parameter)
        {
            Print(parameter);
        }

        private static void Print(object parameter)
        {
            // The parameter must be a SpreadingUnitPrintings value for this cast.
            Printer().Print((SpreadingUnitPrintings)parameter);
        }

        private static SpreadingUnitPrinter Printer()
        {
            // A new printer is built on every call, bound to whatever form instance the proxy
            // returns at that moment.
            InputSpreadingUnitForm form = (InputSpreadingUnitForm)Windows.UIFormProxy<InputSpreadingUnitFormProxy>.Instance.GetInstance();
            return new SpreadingUnitPrinter(form);
        }

        /// <summary>
        /// Méthode publique pour la tâche planifiée GéoPrésat
        /// </summary>
        /// <param name="taskParameters"></param>
        /// <param name="selectedIds"></param>
        /// <param name="changeFilterPreviewExecuting"></param>
        /// <returns></returns>
        public static bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }
    }
}
