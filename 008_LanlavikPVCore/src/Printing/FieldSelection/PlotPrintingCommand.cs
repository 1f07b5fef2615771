/*
 * Exposes plot printing as a single static command. Each execution creates a new PlotPrinter over
 * the plot input form the proxy currently returns. The command is enabled only when a parameter is
 * given, a plot form exists and it has at least one current item. The public Print overloads let
 * callers print without going through the command.
 */
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Parcels.Plot;
using System;

namespace Lanlavik.PV.Core.Printing.FieldSelection
{
    /// <summary>
    /// Classe gérant la commande d'impression d'une ou des parcelle(s).
    /// </summary>
    public static class PlotPrintingCommand
    {
        /// <summary>
        /// Created on first access to PrintingCommand and reused afterwards.
        /// </summary>
        private static DelegateCommand _printingCommand;

        /// <summary>
        /// Commande d'impression d'une ou des parcelle(s).
        /// </summary>
        public static DelegateCommand PrintingCommand
        {
            get
            {
                return _printingCommand ?? (_printingCommand = new DelegateCommand("PrintingCommand", typeof(PlotPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute));
            }
        }

        private static bool PrintingCommand_CanExecute(object parameter)
        {
            // A null parameter disables the command, since Print needs a printing value to cast.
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

        private static PlotPrinter Printer()
        {
            // Every call builds a new printer, so nothing carries over between prints.
            return new PlotPrinter((InputPlotForm)UIFormProxy<InputPlotFormProxy>.Instance.GetInstance());
        }

        public static void Print(object parameter)
        {
            // The parameter must be a PlotPrintings value; any other type makes the cast throw.
            Printer().Print((PlotPrintings)parameter);
        }

        public static bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }

        /// <summary>
        /// True only when the proxy holds a plot form whose module has a non-null, non-empty
        /// CurrentItems list.
        /// </summary>
        private static bool CanPrint()
        {
            if (!UIFormProxy<InputPlotFormProxy>.Instance.HasInstance())
            {
                return false;
            }

            var form = (InputPlotForm)UIFormProxy<InputPlotFormProxy>.Instance.GetInstance();

            if (form.Module.CurrentItems != null && form.Module.CurrentItems.Count != 0)
            {
                return true;
            }
            return false;
        }
    }
}
