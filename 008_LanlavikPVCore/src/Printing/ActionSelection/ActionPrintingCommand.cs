/*
 * Exposes a lazily built DelegateCommand that prints the current action selection of whichever
 * input form matches ViewMode. Each execution creates a new ActionPrinter over that form and
 * passes the command parameter to it as an ActionPrintings value. The public Print overload does
 * the same for task-driven printing and returns whether the dialog was confirmed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Lanlavik.ComponentModel;
using Lanlavik.Windows.Input;

using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.WorkPlan;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.Tracker;
using Lanlavik.PV.Core.Printing.WorkPlan;
using Lanlavik.PV.Core.Printing.WorkSheet;

using Lanlavik.PV.Engine.Printing;


namespace Lanlavik.PV.Core.Printing.ActionSelection {
	/// <summary>
	/// Provides a command <see cref="PrintingCommand" /> to perform the printing of actions.
	/// </summary>
	public class ActionPrintingCommand {
		#region Fields
		DelegateCommand _printingCommand;
		#endregion

		public ActionViewMode ViewMode {
			get;
			set;
		}

		/// <summary>
		/// Tracker mode resolves the tracker form proxy, and any other mode the plain input form
		/// proxy. The instance is fetched anew on every read.
		/// </summary>
		public InputActionForm Form {
			get {
				if (ViewMode == ActionViewMode.Tracker) {
					return (InputActionForm)InputActionTrackerFormProxy.Instance.GetInstance();
				} else {
					return (InputActionForm)InputActionFormProxy.Instance.GetInstance();
				}
			}
		}

		#region Properties

		public DelegateCommand PrintingCommand {
			get {
				if (_printingCommand == null) {
					// Built on first access and reused afterwards, binding execution and the
					// can-execute check to this object's methods.
					_printingCommand = new DelegateCommand("PrintingCommand", typeof(ActionPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);
				}
				return _printingCommand;
			}
		}
		#endregion

		#region Private Methods
		private bool HasInstance() {
			if (ViewMode == ActionViewMode.Tracker) {
				return InputActionTrackerFormProxy.Instance.HasInstance();
			} else {
				return InputActionFormProxy.Instance.HasInstance();
			}
		}
		#endregion

		/// <summary>
		/// Determines whether the command can run.
		/// </summary>
		/// <param name="parameter">The kind of printing to perform</param>
		/// <returns>True if the command can run else False</returns>
		private bool PrintingCommand_CanExecute(object parameter) {
			// A null parameter disables the command, because execution needs a printing kind.
			if (parameter == null) {
				return false;
			}
			return CanPrint();
		}

		#region Print Command

		private ActionPrinter Printer() {
			// A fresh printer on each call binds to the form that Form resolves at that moment.
			return new ActionPrinter(Form);
		}

		private void PrintingCommand_Execute(object parameter) {
			// The parameter must be an ActionPrintings value. Any other type makes the unboxing
			// cast throw InvalidCastException.
			Printer().Print((ActionPrintings)parameter);
		}

		public bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting) {
			return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
		}

		#endregion

		private bool CanPrint() {
			// This check runs before Form is read, so GetInstance is only reached when the chosen
			// proxy reports an instance.
			if (!HasInstance()) {
				return false;
			}
			// Printing needs at least one current item, whether selected or not.
			if (Form.Module.CurrentItems != null && Form.Module.CurrentItems.Count != 0) {
				return true;
			}
			return false;
		}
	}
}
