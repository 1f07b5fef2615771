/*
 * Opens the print dialog for the farm labor screen, either from the screen itself or from a
 * printing task. Both Print overloads save the screen's executed defaults while it is editing,
 * build parameters and a print form from the printing kind, and show the form modally. The screen
 * overload refuses five kinds when the work spans several farm groups. The task overload skips
 * that check and reports whether the dialog ended with OK.
 */
using System;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Printing.Third.FarmLaborReport;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Printing.Third;
using System.Collections.Generic;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Core.Printing.Third.RiskExposure;
namespace Lanlavik.PV.Core.Printing.Third.FarmLaborSelection
{
	
	internal class FarmLaborPrinter
	{
		
		private InputFarmLaborForm _farmLaborForm;
		
		public InputFarmLaborModule Module
		{
			get
			{
				return this._farmLaborForm.Module;
			}
		}
		
		
		public FarmLaborPrinter(InputFarmLaborForm form)
		{
			this._farmLaborForm = form;
		}
		
		internal void Print(FarmLaborPrintings farmLaborPrintings)
		{
			// Stores the screen's state before the print form is built from the module's filter.
			if (this.Module.IsEditing)
			{
				this.Module.Manager.SaveExecutedDefault(this._farmLaborForm);
			}
			// Several farm groups means two or more groups in the default filter, or selected rows
			// that belong to different groups.
			if (this.Module.DefaultFilter.FarmGroupIds.Count > 1 || this.IsSeveralFarmGroup())
			{
				// Only these five kinds are blocked; FarmLabor and DailyWorkPlaning still print.
				if (farmLaborPrintings == FarmLaborPrintings.GeneralFarmPlan || farmLaborPrintings == FarmLaborPrintings.ExportToDataterminal
                    || farmLaborPrintings == FarmLaborPrintings.ExportSaveToSearchDirectory || farmLaborPrintings == FarmLaborPrintings.ExportInventoryToDataterminal || farmLaborPrintings == FarmLaborPrintings.GlobalProduct)
				{
					// The farm group warning needs functions "19" and "127" to be both present and
					// read-only; any other case gets the farm warning. Nothing prints either way.
					if (FunctionManager.Instance.GetFunction("19") != null && FunctionManager.Instance.GetFunction("19").RightType == Lanlavik.Rights.RightType.ReadOnly
						&& FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType == Lanlavik.Rights.RightType.ReadOnly)
					{
						DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborReportFarmGroupWarning"));
						return;
					}
					DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborReportFarmWarning"));
					return;
				}
			}
			var printForm = this.BuildPrintForm(this.Module.DefaultFilter, farmLaborPrintings);
			var parameters = this.BuildPrintingParameters(farmLaborPrintings);
			printForm.ShowDialog(parameters);
		}
		
		/// <summary>
		/// Keeps the first row's farm group and stops at the first row whose group differs, so
		/// groups A, A, B give true on the third row. No selection gives false.
		/// </summary>
		private bool IsSeveralFarmGroup()
		{
			if (this.Module.CurrentItems != null && this.Module.CurrentItems.SelectedItems != null && this.Module.CurrentItems.SelectedItems.Count > 0)
			{
				var farmGroupId = Guid.Empty;
				foreach (var item in this.Module.CurrentItems.SelectedItems)
				{
					if (farmGroupId == Guid.Empty)
					{
						farmGroupId = item.Description.FarmGroupId;
					}
					if (item.Description.FarmGroupId != farmGroupId)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Prints for a printing task, using the task's filter settings and making no farm group
		/// check; returns true only when the dialog closes with OK.
		/// </summary>
		internal bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
		{
			var printingExecuted = false;
			if (this.Module.IsEditing)
			{
				this.Module.Manager.SaveExecutedDefault(this._farmLaborForm);
			}
			var parameters = this.BuildPrintingParameters(taskParameters.FarmLaborPrinting);
			// The caller's ids and the task's document code replace the ones
			// BuildPrintingParameters derived from the module and the kind.
			parameters.SelectedIds = selectedIds;
			parameters.DetailPrintingParameters.ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;
			parameters.DocumentCode = taskParameters.DocumentCode;

			// Disposes the print form once the dialog returns.
			using (var printForm = this.BuildPrintForm(taskParameters.DocumentParameters.DefaultFilterSettings, taskParameters.FarmLaborPrinting))
			{
				switch (printForm.ShowDialog(parameters))
				{
					case DialogResult.OK:
						printingExecuted = true;
						break;
					case DialogResult.Cancel:
					case DialogResult.Abort:
					default:
						printingExecuted = false;
						break;
				}
			}
			return printingExecuted;
		}
		
		/// <summary>
		/// Gives the form a clone of the filter settings plus the screen's current format state.
		/// FarmLabor opens the risk exposure report form; every other kind opens the farm labor
		/// report form.
		/// </summary>
		private UIForm BuildPrintForm(DefaultFilterSettings defaultFilterSettings, FarmLaborPrintings farmLaborPrintings)
		{
			var defaultFilter = defaultFilterSettings.Clone();
			var mainFormatState = this._farmLaborForm.FormatStateManager.GetFormatState();
			UIForm printForm;
			if (farmLaborPrintings == FarmLaborPrintings.FarmLabor)
			{
				printForm = new RiskExposureReportPrintingForm(mainFormatState, defaultFilter);
			}
			else
			{
				printForm = new FarmLaborReportPrintingForm(mainFormatState, defaultFilter);
			}
			
			return printForm;
		}
		
		private static DocumentCodes DocumentCode(FarmLaborPrintings printing)
		{
			switch (printing)
			{
				case FarmLaborPrintings.GeneralFarmPlan:
					return DocumentCodes.FarmLaborReport;
				case FarmLaborPrintings.ExportToDataterminal:
					return DocumentCodes.FarmLaborExportTradeDataTerminal;
                case FarmLaborPrintings.ExportSaveToSearchDirectory:
                    return DocumentCodes.FarmLaborExportSaveToSearchDirectory;
                case FarmLaborPrintings.ExportInventoryToDataterminal:
					return DocumentCodes.FarmLaborExportInventoryDataTerminal;
				case FarmLaborPrintings.GlobalProduct:
					return DocumentCodes.FarmLaborResources;
                case FarmLaborPrintings.FarmLabor:
                    return DocumentCodes.RiskExposureReport;
                case FarmLaborPrintings.DailyWorkPlaning:
                    return DocumentCodes.DailyWorkPlaning;
            }
			// Any kind not listed above gives None.
			return DocumentCodes.None;
		}
		
		private DocumentPrintingParameters BuildPrintingParameters(FarmLaborPrintings printing)
		{
			var parameters = new DocumentPrintingParameters
			{
				SelectedIds = this.Module.PrintingSelectedIds(),
				DocumentCode = DocumentCode(printing),
				InputKind = Lanlavik.PV.Common.Lookup.InputKinds.Multi,
				DetailPrintingParameters = new FarmLaborSelectionPrintingParameters
				{
					FarmLaborPrinting = printing
				}
			};
			return parameters;
		}
	}
}
