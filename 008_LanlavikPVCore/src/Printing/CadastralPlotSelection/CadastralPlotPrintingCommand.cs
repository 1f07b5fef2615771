/*
 * Exposes one lazily created command that prints from the open input cadastral plot form. The
 * command can run only when it gets a parameter and the form proxy has an instance with at least
 * one current item. Running it casts the parameter to DocumentCodes and passes it to a new
 * CadastralPlotPrinter over that form. The static Print overload passes through the same way and
 * returns the dialog's Ok result.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Printing.CadastralPlotSelection
{
	public static class CadastralPlotPrintingCommand
	{
		private static DelegateCommand _printingCommand;

		public static DelegateCommand PrintingCommand
		{
			get
			{
				// The command is built on first access and reused after that.
				if (_printingCommand == null)
					_printingCommand = new DelegateCommand("PrintingCommand", typeof(CadastralPlotPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);

				return _printingCommand;
			}
		}

		private static bool PrintingCommand_CanExecute(object parameter)
		{
			if (parameter == null)
				return false;

			return CanPrint();
		}

		private static void PrintingCommand_Execute(object parameter)
		{
			Printer().Print((DocumentCodes)parameter);
		}

		public static bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
		{
			return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
		}

		private static CadastralPlotPrinter Printer()
		{
			// Each call wraps the proxy's current instance in a new printer; the cast expects that
			// instance to be an InputCadastralPlotForm.
			return new CadastralPlotPrinter(((InputCadastralPlotForm)UIFormProxy<InputCadastralPlotFormProxy>.Instance.GetInstance()));
		}

		private static bool CanPrint()
		{
			// HasInstance is checked before GetInstance, so there is no instance to cast when no
			// form is open.
			if (!UIFormProxy<InputCadastralPlotFormProxy>.Instance.HasInstance())
				return false;

			InputCadastralPlotForm cplotForm = (InputCadastralPlotForm)UIFormProxy<InputCadastralPlotFormProxy>.Instance.GetInstance();
			// A null or empty CurrentItems list disables printing.
			if ((cplotForm.Module.CurrentItems != null) && (cplotForm.Module.CurrentItems.Count != 0))
				return true;

			return false;
		}
	}
}
