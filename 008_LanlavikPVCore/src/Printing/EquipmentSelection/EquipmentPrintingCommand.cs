/*
 * Exposes a lazily created shared command that prints from the open farm equipment input form.
 * Execute casts its parameter to EquipmentPrintings and passes it to a new EquipmentPrinter built
 * on the form instance obtained from the proxy. The task overload does the same with task
 * parameters and returns whether the dialog was saved. CanExecute is false for a null parameter,
 * when no form instance exists, or when the form's module has no current items.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using EquipmentForm = Lanlavik.PV.Core.Equipment.InputFarmEquipmentForm;
using EquipmentProxy = Lanlavik.PV.Core.Equipment.InputFarmEquipmentFormProxy;

namespace Lanlavik.PV.Core.Printing.EquipmentSelection
{
    public static class EquipmentPrintingCommand
    {
        private static DelegateCommand _printingCommand;

        public static DelegateCommand PrintingCommand
        {
            get
            {
                // Created on first read and then reused from _printingCommand.
                return _printingCommand ?? (_printingCommand = new DelegateCommand(
                    "PrintingCommand",
                    typeof(EquipmentPrintingCommand),
                    PrintingCommand_Execute,
                    PrintingCommand_CanExecute));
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

        /// <summary>
        /// A new printer is built on every call. The form comes from the proxy without the
        /// HasInstance check that CanPrint performs.
        /// </summary>
        private static EquipmentPrinter Printer()
        {
            return new EquipmentPrinter((EquipmentForm)UIFormProxy<EquipmentProxy>.Instance.GetInstance());
        }

        public static void Print(object parameter)
        {
            // The parameter must be an EquipmentPrintings value, because CanExecute rejects only
            // null.
            Printer().Print((EquipmentPrintings)parameter);
        }

        public static bool Print(PrintingTaskPVParameters taskParameters, List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }

        private static bool CanPrint()
        {
            if (!UIFormProxy<EquipmentProxy>.Instance.HasInstance())
            {
                return false;
            }
            EquipmentForm equipmentForm = (EquipmentForm)UIFormProxy<EquipmentProxy>.Instance.GetInstance();

            // A null CurrentItems collection and an empty one both disable printing.
            if (equipmentForm.Module.CurrentItems != null && equipmentForm.Module.CurrentItems.Count != 0)
            {
                return true;
            }

            return false;
        }
    }
}
