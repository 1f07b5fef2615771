/*
 * Opens the print-setup dialogs of the fertilizer input screen. Built around an InputFertiForm, it
 * reads that form's module for the selected ids and plot filter settings. Print first saves any
 * pending edit, then dispatches on FertiPrintings to one of four routines. Each routine fills a
 * DocumentPrintingParameters with selected ids, the crop input kind, a plot filter and a detail
 * plot-printing kind, then shows its own printing form modally with those parameters.
 */
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Fertilizing.Printing
{
	/// <summary>
	/// Classe de gestion de l'impression de la saisie des apports.
	/// </summary>
	public class FertiPrinter
	{
		/// <summary>
		/// Le formulaire d'impression.
		/// </summary>
		readonly InputFertiForm _fertiForm;

		/// <summary>
		/// Constructeur de la classe FertiPrinter.
		/// </summary>
		/// <param name="form">Formulaire.</param>
		public FertiPrinter(InputFertiForm form)
		{
			// The form is kept for the printer's lifetime. Its Module and FormatStateManager are
			// read again on each print.
			_fertiForm = form;
		}

		/// <summary>
		/// Module.
		/// </summary>
		public InputFertiModule Module
		{
			get
			{
				// Read through the form on every access rather than stored, so it follows whatever
				// module the form holds at print time.
				return _fertiForm.Module;
			}
		}

		internal void Print(FertiPrintings fertiPrintings,
							DocumentCodes documentCodes)
		{
			// An edit in progress is saved through the module's manager before any printing
			// parameters are built.
			if (Module.IsEditing)
			{
				Module.Manager.SaveExecutedDefault(_fertiForm);
			}

			// A FertiPrintings value with no case here does nothing.
			switch (fertiPrintings)
			{
				case FertiPrintings.FertilizingScheme:
					FertilizingSchemePrinting(documentCodes);
					break;
				case FertiPrintings.TotalNBalancePlanned:
					TotalNBalancePlannedPrinting();
					break;
				case FertiPrintings.FertiPlotFertilizerSummary:
					FertiPlotFertilizerSummaryPrinting();
					break;
				case FertiPrintings.AverageObjectifYieldByCrop:
					AverageObjectifYieldByCropPrinting();
					break;
			}
		}
		private void FertilizingSchemePrinting(DocumentCodes documentCodes)
		{
			// The filter settings are copied into a new object for the dialog, while InputFilter
			// below refers to the module's own settings object.
			var selectedIds = Module.PrintingSelectedIds();
			var defaultFilterSettings = new Common.Settings.DefaultFilterSettings();
			defaultFilterSettings.Copy(Module.FertiPlotFilter.DefaultFilterSettings);

			var printingParameters = new DocumentPrintingParameters();
			printingParameters.SelectedIds = selectedIds;
			// With None, DocumentCode keeps the default of a new DocumentPrintingParameters; any
			// other code from the caller is used as is.
			if (documentCodes != DocumentCodes.None)
			{
				printingParameters.DocumentCode = documentCodes;
			}
			printingParameters.InputKind = InputKinds.Crop;
			printingParameters.InputFilter = new PlotFilter { DefaultFilterSettings = Module.FertiPlotFilter.DefaultFilterSettings };
			printingParameters.DetailPrintingParameters = new PlotSelectionPrintingParameters
			{

				PlotPrinting = PlotPrintings.FertilizingScheme
			};

			// The dialog receives the form's current format state and the copied filter settings.
			FertilizingSchemePrintingForm(_fertiForm.FormatStateManager.GetFormatState(), defaultFilterSettings).ShowDialog(printingParameters);
		}

		private static PV.Core.Printing.FertilizingScheme.FertilizingSchemePrintingForm FertilizingSchemePrintingForm(Data.FormatState.MainFormatState mainFormatState,
																											   Common.Settings.DefaultFilterSettings filter)
		{
			return new PV.Core.Printing.FertilizingScheme.FertilizingSchemePrintingForm(mainFormatState, filter);
		}

		private void TotalNBalancePlannedPrinting()
		{
			var selectedIds = Module.PrintingSelectedIds();
			var printingParameters = new DocumentPrintingParameters();
			// Here a clone of the settings is used, and the same clone is given to both the input
			// filter and the dialog.
			var selectedFilter = Module.FertiPlotFilter.DefaultFilterSettings.Clone();
			var filter = new PlotFilter { DefaultFilterSettings = selectedFilter };
			printingParameters.SelectedIds = selectedIds;
			// This print always uses the FertilizingByPlot document code.
			printingParameters.DocumentCode = DocumentCodes.FertilizingByPlot;
			printingParameters.InputFilter = filter;
			printingParameters.InputKind = InputKinds.Crop;
			printingParameters.DetailPrintingParameters = new PlotSelectionPrintingParameters
			{
				PlotPrinting = PlotPrintings.TotalNBalancePlanned
			};
			new PV.Core.Printing.TotalNBalance.TotalNBalancePrintingForm(_fertiForm.FormatStateManager.GetFormatState(), selectedFilter).ShowDialog(printingParameters);
		}
		private void FertiPlotFertilizerSummaryPrinting()
		{
			var selectedIds = Module.PrintingSelectedIds();
			var defaultFilterSettings = new Common.Settings.DefaultFilterSettings();
			defaultFilterSettings.Copy(Module.FertiPlotFilter.DefaultFilterSettings);

			var printingParameters = new DocumentPrintingParameters();
			printingParameters.SelectedIds = selectedIds;
			printingParameters.InputKind = InputKinds.Crop;
			printingParameters.InputFilter = new PlotFilter { DefaultFilterSettings = Module.FertiPlotFilter.DefaultFilterSettings };
			printingParameters.DetailPrintingParameters = new PlotSelectionPrintingParameters
			{

				PlotPrinting = PlotPrintings.FertiPlotFertilizerSummary
			};

            // The summary form gets the copied settings. The document code FertilizingSum is set
            // afterwards, before the dialog opens.
            var printingForm = new PV.Core.Printing.FertilizerSummary.FertiPlotFertilizerSummaryPrintingForm(_fertiForm.FormatStateManager.GetFormatState(), defaultFilterSettings);
            printingParameters.DocumentCode = DocumentCodes.FertilizingSum;
            printingForm.ShowDialog(printingParameters);
		}

		private void AverageObjectifYieldByCropPrinting()
		{
			var selectedIds = Module.PrintingSelectedIds();
			var defaultFilterSettings = new Common.Settings.DefaultFilterSettings();
			defaultFilterSettings.Copy(Module.FertiPlotFilter.DefaultFilterSettings);

			var printingParameters = new DocumentPrintingParameters();
			printingParameters.SelectedIds = selectedIds;
			printingParameters.InputKind = InputKinds.Crop;
			printingParameters.InputFilter = new PlotFilter { DefaultFilterSettings = Module.FertiPlotFilter.DefaultFilterSettings };
			printingParameters.DetailPrintingParameters = new PlotSelectionPrintingParameters
			{

				PlotPrinting = PlotPrintings.AverageObjectifYieldByCrop
			};

			// Unlike the other routines, this form receives null instead of the form's format
			// state, and no document code is set.
			new PV.Core.Printing.AverageYield.AverageYieldPrintingForm(null, defaultFilterSettings).ShowDialog(printingParameters);
		}
	}
}
