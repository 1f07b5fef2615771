/*
 * Exposes equipment price printing as a shared DelegateCommand and as static Print entry points.
 * The command is enabled only when its parameter is non-null, the equipment price entry form
 * exists and that form's module has current items. Executing it casts the parameter to
 * EquipmentPrintings and passes it to a new EquipmentPricePrinter bound to the form obtained from
 * InputEquipmentPriceFormProxy. The task overload forwards its arguments the same way and returns
 * whether the print dialog was confirmed.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Economic.Equipment.Printing
{
    #region EquipmentPricePrintingCommand

    public static class EquipmentPricePrintingCommand
    {
        #region Commande

        /// <summary>
        /// Created on the first read of PrintingCommand and reused afterwards, so every binding
        /// shares one command instance.
        /// </summary>
        private static DelegateCommand _printingCommand = null;

        public static DelegateCommand PrintingCommand
        {
            get
            {
                if (_printingCommand == null)
                {
                    _printingCommand = new DelegateCommand(
                        nameof(PrintingCommand), // La commande
                        typeof(EquipmentPricePrintingCommand),
                        PrintingCommand_Execute,
                        PrintingCommand_CanExecute);
                }
                return _printingCommand;
            }
        }

        #endregion Commande

        #region f° Commande

        private static bool PrintingCommand_CanExecute(object parameter)
        {
            if (parameter == null)
            {
                // A null parameter disables the command, since Execute must cast the parameter to
                // a printing kind.
                return false;
            }
            else
            {
                return CanPrint();
            }
        }

        private static void PrintingCommand_Execute(object parameter)
        {
            Print(parameter);
        }

        #endregion f° Commande

        #region f°

        private static EquipmentPricePrinter Printer()
        {
            // A new printer is built on each call and the proxy's instance is cast to
            // InputEquipmentPriceForm. Only the command path checks HasInstance beforehand,
            // through CanPrint.
            return new EquipmentPricePrinter((InputEquipmentPriceForm)(InputEquipmentPriceFormProxy.Instance.GetInstance()));
        }

        public static void Print(object parameter)
        {
            // The parameter must be a boxed EquipmentPrintings value; any other type makes the
            // unboxing cast throw.
            Printer().Print((EquipmentPrintings)(parameter));
        }

        /// <summary>
        /// Action de l'impression depuis le binder
        /// </summary>
        /// <param name="taskParameters">Les parametres de la tache</param>
        /// <param name="selectedIds">Les guids selectionnés</param>
        /// <param name="changeFilterPreviewExecuting">True pour utiliser le filtre actuel</param>
        /// <returns>Réussite</returns>
        public static bool Print(PrintingTaskPVParameters taskParameters, List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }

        private static bool CanPrint()
        {


            // Il faut que le formulaire de saisie soit affiché
            if (!InputEquipmentPriceFormProxy.Instance.HasInstance())
            {
                return false;
            }

            // Il faut qu'un item au moins soit sélectionné dans la liste
            InputEquipmentPriceForm inputEquipmentPriceForm = (InputEquipmentPriceForm)(InputEquipmentPriceFormProxy.Instance.GetInstance());
            // The test is on CurrentItems.Count, so any item in the list enables the command;
            // SelectedItems is not examined here.
            if (inputEquipmentPriceForm.Module.CurrentItems != null && inputEquipmentPriceForm.Module.CurrentItems.Count != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion f°
    }

    #endregion EquipmentPricePrintingCommand
}
