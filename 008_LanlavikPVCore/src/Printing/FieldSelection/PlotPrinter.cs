/*
 * Prints a list of plots from the plot input form. Each request builds document printing
 * parameters from the form's module, maps the chosen printing to a document code and to a printing
 * form, and shows that form modally with the parameters. The interactive overload ignores the
 * dialog result. The task overload swaps in the caller's ids, document code and filter settings,
 * and reports whether the dialog ended with OK. Several printings share one form, so the exact
 * printing reaches the form only through the parameters given to ShowDialog.
 */
using Lanlavik.PV.Common.Lookup;
using System;
using System.Collections.Generic;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Printing.ActiveSubstance;
using Lanlavik.PV.Core.Printing.AverageYield;
using Lanlavik.PV.Core.Printing.EconomicMargin;
using Lanlavik.PV.Core.Printing.EconomicTechnicalItinerary;
using Lanlavik.PV.Core.Printing.FertilizationComparison;
using Lanlavik.PV.Core.Printing.FertilizerDiary;
using Lanlavik.PV.Core.Printing.FertilizerSummary;
using Lanlavik.PV.Core.Printing.FertilizingScheme;
using Lanlavik.PV.Core.Printing.FieldList;
using Lanlavik.PV.Core.Printing.IFT;
using Lanlavik.PV.Core.Printing.PhytoDiary;
using Lanlavik.PV.Core.Printing.TechnicalItinerary;
using Lanlavik.PV.Core.Printing.TotalNBalance;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.Printing.ConsumptionReport;
using Lanlavik.PV.Core.Printing.FieldTraceabilityReport;
using Lanlavik.PV.Core.Printing.SoilAdvances;
using Lanlavik.PV.Core.Printing.BatchHarvestedReport;
using Lanlavik.PV.Core.Printing.HarvestReport;
using Lanlavik.PV.Core.Printing.Harvest;
using Lanlavik.PV.Core.Printing.CanadaGAP;
using Lanlavik.PV.Core.Printing.ComparisonOperations;
using Lanlavik.PV.Core.Printing.ExternalTechnicalItinerary;
using Lanlavik.PV.Core.Printing.OngoingWork;

namespace Lanlavik.PV.Core.Printing.FieldSelection
{
    /// <summary>
    /// Classe qui gère l'impression d'une liste de parcelle.
    /// </summary>
    public class PlotPrinter
    {
        /// <summary>
        /// Source of the module, the plot filter and the format state used for every print.
        /// </summary>
        private readonly InputPlotForm _plotForm;
        /// <summary>
        /// Set only by the task overload of Print; the WaterfrontOfficerController and
        /// HarvestPredictions cases in BuildPrintForm read values from it.
        /// </summary>
        private DocumentParametersBase _documentParameters;

        public InputPlotModule Module
        {
            get { return _plotForm.Module; }
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="PlotPrinter"/>.
        /// </summary>
        public PlotPrinter(InputPlotForm plotForm)
        {
            _plotForm = plotForm;
        }

        /// <summary>
        /// Méthode d'impression.
        /// </summary>
        public void Print(PlotPrintings plotPrinting)
        {
            // Both overloads call SaveExecutedDefault on the plot form before the parameters are
            // built.
            Module.Manager.SaveExecutedDefault(_plotForm);

            var parameters = BuildPrintingParameters(plotPrinting);
            // The form takes its default filter settings from the module's plot filter, and the
            // dialog result is ignored.
            BuildPrintForm(plotPrinting).ShowDialog(parameters);
        }

        public bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            // Kept in the field so BuildPrintForm can read EconomicEndingDate and ActionStatusIds
            // for the cases that need them.
            _documentParameters = taskParameters.DocumentParameters;
            DialogResult dialogResult;
            var format = false;

            Module.Manager.SaveExecutedDefault(_plotForm);

            var parameters = BuildPrintingParameters(taskParameters.PlotPrinting);
            // The caller's ids and document code replace the ones BuildPrintingParameters took
            // from the module and the mapping table; the cast that follows holds because
            // BuildPrintingParameters always creates PlotSelectionPrintingParameters.
            parameters.SelectedIds = selectedIds;
            parameters.DocumentCode = taskParameters.DocumentCode;
            ((parameters.DetailPrintingParameters as PlotSelectionPrintingParameters).ChangeFilterPreviewExecuting) = changeFilterPreviewExecuting;

            // Here the default filter settings come from the task's document parameters instead of
            // the plot filter, and the using block disposes the form once the dialog has closed.
            using (var form = BuildPrintForm(taskParameters.PlotPrinting, taskParameters.DocumentParameters.DefaultFilterSettings))
            {
                dialogResult = form.ShowDialog(parameters);
            }
            // Only OK yields true; Cancel, Retry and every other result yield false.
            switch (dialogResult)
            {
                case DialogResult.OK:
                    format = true;
                    break;
                case DialogResult.Cancel:
                case DialogResult.Retry:
                default:
                    format = false;
                    break;
            }
            return format;
        }

        private DocumentPrintingParameters BuildPrintingParameters(PlotPrintings printing)
        {
            // The selection is read from the plot module at the moment of printing.
            var selectedIds = Module.PrintingSelectedIds(false);

            // The input filter is the module's plot filter, and the detail parameters carry the
            // chosen printing so a shared form can tell the printings apart.
            var parameters = new DocumentPrintingParameters
            {
                InputFilter = Module.PlotFilter,
                SelectedIds = selectedIds,
                InputKind = InputKinds.InputPlot,
                DocumentCode = DocumentCode(printing),
                DetailPrintingParameters = new PlotSelectionPrintingParameters { PlotPrinting = printing }
            };
            return parameters;
        }

        /// <summary>
        /// Builds a new table on each call. Printings with no entry, such as FieldList or
        /// PhytoDiary, have no specific document code.
        /// </summary>
        private static Dictionary<PlotPrintings, DocumentCodes> GetDicAssociation()
        {
            return new Dictionary<PlotPrintings, DocumentCodes>
                       {
                           { PlotPrintings.InstructionCounterfoil, DocumentCodes.InstructionCounterfoil },
                           { PlotPrintings.TechnicalItinerary, DocumentCodes.FTP },
                           { PlotPrintings.EconomicTechnicalItinerary, DocumentCodes.PTFO },
                           { PlotPrintings.IFTYear, DocumentCodes.DPI },
                           { PlotPrintings.IFT, DocumentCodes.IFT },
                           { PlotPrintings.IFTHSD, DocumentCodes.IFTHSD },
                           { PlotPrintings.FertilizationComparison, DocumentCodes.FertiC },
                           { PlotPrintings.QuantityAdvice, DocumentCodes.QuantityAdvice },
                           { PlotPrintings.FertilizationBalance, DocumentCodes.FertilizationBalance },
                           { PlotPrintings.FertilizationAdvice, DocumentCodes.FertilizationAdvice },
                           { PlotPrintings.EconomicMargin, DocumentCodes.MargeE },
                           { PlotPrintings.EconomicBalanceGroupedByStock, DocumentCodes.EconomicBalanceGroupedByStock },
                           { PlotPrintings.EconomicMarginMainStream, DocumentCodes.EconomicMarginMainStream },
                           { PlotPrintings.EconomicMarginMonocrop, DocumentCodes.EconomicMarginMonocrop },
                           { PlotPrintings.EconomicBalanceGroupedByStockForTotal, DocumentCodes.EconomicBalanceGroupedByStockForTotal },
                           { PlotPrintings.EconomicBalance, DocumentCodes.EconomicBalance },
                           { PlotPrintings.ActiveSubstance, DocumentCodes.SA },
                           { PlotPrintings.BasicReport, DocumentCodes.BasicReport },
                           { PlotPrintings.ContainerSummary, DocumentCodes.SummaryProducts },
                           { PlotPrintings.TotalNBalance, DocumentCodes.BiladeN },
                           { PlotPrintings.HarvestByFarm, DocumentCodes.HarvestByFarm },
                           { PlotPrintings.HarvestSummary, DocumentCodes.HarvestSummary },
                           { PlotPrintings.HarvestReport, DocumentCodes.HarvestReport },
                           { PlotPrintings.FieldMovements, DocumentCodes.FieldTraceabilityPlot },
                           { PlotPrintings.FieldMovementsSummary, DocumentCodes.FieldTraceabilityPlotSummary },
                           { PlotPrintings.FertilizerSummary, DocumentCodes.FertiPlotFertilizerSummary },
                           { PlotPrintings.ComparisonOperation, DocumentCodes.ComparisonOperation },
                           { PlotPrintings.ComparisonOperationPlanned, DocumentCodes.ComparisonOperationPlanned },
                           { PlotPrintings.ComparisonOperationStatement, DocumentCodes.ComparisonOperationStatement },
                           { PlotPrintings.ComparisonOperationMonocrop, DocumentCodes.ComparisonOperationMonocrop },
                           { PlotPrintings.ComparisonOperationPlannedStatement, DocumentCodes.ComparisonOperationPlannedStatement },
                           { PlotPrintings.StockyardsCoverage, DocumentCodes.ProductConsumption },
                       };
        }

        /// <summary>
        /// Example: EconomicMargin gives MargeE, and IFTYear gives DPI; FieldList has no entry, so
        /// the result is default(DocumentCodes).
        /// </summary>
        private static DocumentCodes DocumentCode(PlotPrintings printing)
        {
            var res = default(DocumentCodes);
            var dicAssocation = GetDicAssociation();
            if (dicAssocation.ContainsKey(printing))
            {
                res = dicAssocation[printing];
            }
            return res;
        }

        private UIForm BuildPrintForm(PlotPrintings plotPrinting)
        {
            // The interactive path takes the default filter settings from the module's plot
            // filter.
            return this.BuildPrintForm(plotPrinting, this.Module.PlotFilter.DefaultFilterSettings);
        }

        private UIForm BuildPrintForm(PlotPrintings plotPrinting, DefaultFilterSettings defaultFilterSettings)
        {
            // The settings must not be null because Clone is called on them; each form receives
            // the clone, not the caller's instance.
            var defaultFilterSettingsClone = defaultFilterSettings.Clone();
            var mainFormatState = _plotForm.FormatStateManager.GetFormatState();

            // Several printings open the same form, for example IFTYear, IFT and IFTHSD all open
            // IFTPrintingForm.
            switch (plotPrinting)
            {
                case PlotPrintings.InstructionCounterfoil:
                case PlotPrintings.TechnicalItinerary:
                    return new TechnicalItineraryPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.EconomicTechnicalItinerary:
                    return new EconomicTechnicalItineraryPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.FieldList:
                    return new PlotListPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.PhytoDiary:
                    return new PhytoDiaryPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.FertilizerDiary:
                    return new FertilizerDiaryPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.IFTYear:
                case PlotPrintings.IFT:
                case PlotPrintings.IFTHSD:
                    return new IFTPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.FertilizationComparison:
                case PlotPrintings.FertilizationBalance:
                case PlotPrintings.FertilizationAdvice:
                case PlotPrintings.QuantityAdvice:
                    return new FertilizationComparisonPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.EconomicMargin:
                case PlotPrintings.EconomicMarginMainStream:
                case PlotPrintings.EconomicMarginMonocrop:
                case PlotPrintings.EconomicBalance:
                case PlotPrintings.EconomicBalanceGroupedByStock:
                case PlotPrintings.EconomicBalanceGroupedByStockForTotal:
                    return new EconomicMarginPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.ActiveSubstance:
                    return new ActiveSubstancePrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.FertilizingScheme:
                    return new FertilizingSchemePrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.PlotStatement:
                    // PlotStatement and YieldStatement both open AverageYieldPrintingForm, and
                    // receive no format state.
                    return new AverageYieldPrintingForm(null, defaultFilterSettingsClone);
                case PlotPrintings.BasicReport:
                case PlotPrintings.ContainerSummary:
                case PlotPrintings.SyntheticLists:
                case PlotPrintings.BulkFertilizerReport:
                case PlotPrintings.StockyardsCoverage:
                    // These five printings share the consumption report form, which also receives
                    // no format state.
                    return new ConsumptionReportPrintingForm(null, defaultFilterSettingsClone);
                case PlotPrintings.TotalNBalance:
                    return new TotalNBalancePrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.FertilizationHistory:
                case PlotPrintings.FertilizerSummary:
                case PlotPrintings.FertilizationSummary:
                case PlotPrintings.YieldSummary:
                    return new FertiPlotFertilizerSummaryPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.YieldStatement:
                    return new AverageYieldPrintingForm(null, defaultFilterSettingsClone);
                case PlotPrintings.HarvestReport:
                case PlotPrintings.HarvestSummary:
                case PlotPrintings.HarvestByFarm:

                    return new HarvestReportPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.BatchHarvestedReport:
                    return new BatchHarvestedReportPrintingForm(mainFormatState, defaultFilterSettingsClone);

                case PlotPrintings.FieldMovements:
                case PlotPrintings.FieldMovementsSummary:
                    return new PlotTraceabilityReportPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.ComparisonOperationStatement:
                case PlotPrintings.ComparisonOperationMonocrop:
                case PlotPrintings.ComparisonOperation:
                case PlotPrintings.ComparisonOperationPlanned:
                case PlotPrintings.ComparisonOperationPlannedStatement:
                    return new ComparisonOperationsPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.WaterfrontOfficerController:
                    // Reads the economic ending date from the task's document parameters, which
                    // only the task overload of Print stores.
                    return new SoilAdvancesPrintingForm(mainFormatState, defaultFilterSettingsClone, _documentParameters.EconomicEndingDate);
                case PlotPrintings.HarvestPredictions:
                    // The action status ids from the task's document parameters are cast to
                    // IEnumerable<int> for this form.
                    return new HarvestPrintingForm(mainFormatState, defaultFilterSettingsClone, (IEnumerable<int>)_documentParameters.ActionStatusIds);
                case PlotPrintings.CanadaGAP:                
                case PlotPrintings.CanadaGAPReport:
                case PlotPrintings.CanadaGAPWasher:
                    return new CanadaGAPPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.ExternalTechnicalItinerary:
                    return new ExternalTechnicalItineraryPrintingForm(mainFormatState, defaultFilterSettingsClone);
                case PlotPrintings.OngoingWorkList:
                    return new OngoingWorkPrintingForm(mainFormatState, defaultFilterSettingsClone);
                default:
                    // Any printing not listed above, including values added to PlotPrintings
                    // later, throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(plotPrinting));
            }
        }
    }
}
