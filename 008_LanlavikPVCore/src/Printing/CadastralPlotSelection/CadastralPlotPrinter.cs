/*
 * Opens the cadastral plot printing dialog for an input cadastral plot form, and first saves the
 * module's executed default filter when the module is editing. Both Print overloads build document
 * printing parameters from the module's cadastral plot filter and its printing selection. They
 * then show a CadastralPlotPrintingForm built from the form's format state and a clone of some
 * default filter settings. The second overload replaces the selected ids and the preview flag with
 * the caller's values, and reports whether the dialog ended with Ok.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Printing.CadastralPlotSelection
{
	public class CadastralPlotPrinter
	{
		private readonly InputCadastralPlotForm _cadastralPlotForm;

		public CadastralPlotPrinter(InputCadastralPlotForm form)
		{
			_cadastralPlotForm = form;
		}
		public InputCadastralPlotModule Module => _cadastralPlotForm.Module;

		internal void Print(DocumentCodes codePrintings)
		{
			// The save comes before the dialog is built, so pending edits on the plot form are
			// stored before printing starts.
			if (Module.IsEditing)
				Module.Manager.SaveExecutedDefault(_cadastralPlotForm);

			BuildPrintForm(Module.DefaultFilter).ShowDialog(BuildPrintingParameters(codePrintings));
		}

		internal bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
		{
			var res = false;
			if (Module.IsEditing)
				Module.Manager.SaveExecutedDefault(_cadastralPlotForm);

			// The ids passed in replace the ones BuildPrintingParameters took from the module's
			// printing selection.
			DocumentPrintingParameters printingParameters = BuildPrintingParameters(taskParameters.DocumentCode);
			printingParameters.SelectedIds = selectedIds;
			printingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;

			// Only DialogResult.Ok gives true; Cancel, Next and any other result give false.
			switch (BuildPrintForm(taskParameters.DocumentParameters.DefaultFilterSettings).ShowDialog(printingParameters))
			{
				case Windows.DialogResult.Ok:
					res = true;
					break;
				case Windows.DialogResult.Cancel:
				case Windows.DialogResult.Next:
				default:
					res = false;
					break;
			}

			return res;
		}

		private UIForm BuildPrintForm(DefaultFilterSettings defaultFilterSettings)
		{
			// The printing form gets the result of Clone, not the settings object the caller
			// passed in.
			DefaultFilterSettings newDefaultFilterSettings = defaultFilterSettings.Clone() as DefaultFilterSettings;

			return new CadastralPlot.CadastralPlotPrintingForm(_cadastralPlotForm.FormatStateManager.GetFormatState(), newDefaultFilterSettings);
		}

		/// <summary>
		/// Used by both Print overloads; the detail parameters always start as a new
		/// CadastralPlotSelectionPrintingParameters.
		/// </summary>
		DocumentPrintingParameters BuildPrintingParameters(DocumentCodes codePrintings)
		{
			return new DocumentPrintingParameters
			{
				InputFilter = Module.CadastralPlotFilter as FilterBase,
				SelectedIds = Module.PrintingSelectedIds(false),
				DocumentCode = codePrintings,
				InputKind = InputKinds.CadastralPlot,
				DetailPrintingParameters = new CadastralPlotSelectionPrintingParameters()
			};
		}
	}
}
