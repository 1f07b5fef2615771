/*
 * Turns a print document kind into the reporting request object that builds it, and turns a
 * report-description iteration into the iteration request that feeds it. GetReportingRequest and
 * the six private lookup parts are plain mappings with no shared state, and the private
 * constructor leaves only the static methods usable. GetGroupingConceptIds hands the selected IDs
 * to the selection request class for the selected concept, and SortGroupingConceptIds reorders
 * farm IDs through a database query. GetIterationRequestFromIteration computes a first child name
 * and a parent name once, then tries the six parts in order, each testing its candidates with
 * CheckIterationName, and returns the first request found or null.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.ReportingRequests;
using Lanlavik.PV.Engine.Printing.ReportingRequests.ActionSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.CadastralPlotSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.EquipmentSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmLaborSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FertilizerDeliveryNoteSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestYearSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.SpreadingUnitSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.SupplySelection;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Allows to initialize parameters for initializing document
    /// </summary>
    public class ReportingFactory
    {
        #region private methods

        /// <summary>
        /// private contructor
        /// </summary>
        private ReportingFactory() { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get reporting request depending of document kind
        /// </summary>
        /// <param name="documentKind">printDocumentKind</param>
        /// <returns>Reporting request</returns>
        public static ReportingRequestBase GetReportingRequest(DocumentKinds documentKind)
        {
            // Starts null and is replaced only by a matching case. The switch has no default
            // branch, so any DocumentKinds value not listed below leaves this null and the method
            // returns null instead of throwing. A caller that may pass an unlisted kind has to
            // check the result before using it.
            ReportingRequestBase reportingRequest = null;
            // Each matched case builds a new request with its parameterless constructor, so every
            // call returns its own instance and no state is carried from one document to the next.
            // Where several kinds share one request type, they are stacked as fall-through labels
            // over a single assignment.
            switch (documentKind)
            {
                case DocumentKinds.PlotListPrintDocument:
                    reportingRequest = new PlotListReportingRequest();
                    break;
                // The technical itinerary kind here and the external technical itinerary kind near
                // the end of the switch build two different request types, so a change to one
                // request type does not affect the other document.
                case DocumentKinds.TechnicalItineraryPrintDocument:
                    reportingRequest = new TechnicalItineraryReportingRequest();
                    break;
                case DocumentKinds.FertilizerDiaryPrintDocument:
                    reportingRequest = new FertilizerDiaryReportingRequest();
                    break;
                // The request type for this kind is spelled IFTReportingRequest, with different
                // letter case from the enum member, so a text search from the kind name must
                // ignore case to reach it.
                case DocumentKinds.IftPrintDocument:
                    reportingRequest = new IFTReportingRequest();
                    break;
                case DocumentKinds.PhytoDiaryPrintDocument:
                    reportingRequest = new PhytoDiaryReportingRequest();
                    break;
                // Both task report kinds build the same TaskReportReportingRequest. The factory
                // passes no kind information to the constructor, so the object returned for either
                // kind is built in exactly the same way.
                case DocumentKinds.TaskReportPrintDocument:
                case DocumentKinds.EnrichedTaskReportPrintDocument:
                    reportingRequest = new TaskReportReportingRequest();
                    break;
                case DocumentKinds.WorkSheetPrintDocument:
                    reportingRequest = new WorkSheetReportingRequest();
                    break;
                case DocumentKinds.FertilizingSchemePrintDocument:
                    reportingRequest = new FertilizingSchemeReportingRequest();
                    break;
                case DocumentKinds.AverageLivestockPrintDocument:
                    reportingRequest = new AverageLivestockReportingRequest();
                    break;
                case DocumentKinds.EffluentStockPrintDocument:
                    reportingRequest = new EffluentStockReportingRequest();
                    break;
                case DocumentKinds.EnvironmentalIndicatorsPrintDocument:
                    reportingRequest = new EnvironmentalIndicatorsReportingRequest();
                    break;
                case DocumentKinds.TotalBalancePrintDocument:
                    reportingRequest = new TotalBalanceReportingRequest();
                    break;
                case DocumentKinds.LicenceAndVolumetryPrintDocument:
                    reportingRequest = new LicenceAndVolumetryReportingRequest();
                    break;
                case DocumentKinds.FertilizationComparisonPrintDocument:
                    reportingRequest = new FertilizationComparisonReportingRequest();
                    break;
                case DocumentKinds.FertilizerSummaryPrintDocument:
                    reportingRequest = new FertilizerSummaryReportingRequest();
                    break;
                case DocumentKinds.StockPriceSupplyPrintDocument:
                    reportingRequest = new StockPriceSupplyReportingRequest();
                    break;
                case DocumentKinds.ConsumptionReportPrintDocument:
                    reportingRequest = new ConsumptionReportReportingRequest();
                    break;
                case DocumentKinds.CadastralPlotPrintDocument:
                    reportingRequest = new CadastralPlotReportingRequest();
                    break;
                case DocumentKinds.TitlePagePrintDocument:
                    reportingRequest = new TitlePageReportingRequest();
                    break;
                case DocumentKinds.FarmPrintDocument:
                    reportingRequest = new FarmReportingRequest();
                    break;
                case DocumentKinds.HarvestReportPrintDocument:
                    reportingRequest = new HarvestReportReportingRequest();
                    break;
                // The action report kind builds ActionReportingRequest, while the field work
                // summary kind further down builds ActionsByPlotReportingRequest; these are two
                // separate types.
                case DocumentKinds.ActionReportPrintDocument:
                    reportingRequest = new ActionReportingRequest();
                    break;
                case DocumentKinds.EconomicMarginPrintDocument:
                    reportingRequest = new EconomicMarginReportingRequest();
                    break;
                // The soil advances kind builds SoilAdvancesMarginReportingRequest, whose name
                // does not repeat the kind name, so the type for this document is found from this
                // line and not from the kind name.
                case DocumentKinds.SoilAdvancesReportPrintDocument:
                    reportingRequest = new SoilAdvancesMarginReportingRequest();
                    break;
                case DocumentKinds.ActiveSubstanceDistributionPrintDocument:
                    reportingRequest = new ActiveSubstanceReportingRequest();
                    break;
                case DocumentKinds.PurchaseReportPrintDocument:
                    reportingRequest = new PurchaseReportReportingRequest();
                    break;
                // Five map-related kinds fall through to one MapReportingRequest. The constructor
                // takes no argument, so the object is built identically for all five.
                case DocumentKinds.TreatmentMapPrintDocument:
                case DocumentKinds.ActionMapPrintDocument:
                case DocumentKinds.ParcelListPrintDocument:
                case DocumentKinds.RiskCartographyPrintDocument:
                case DocumentKinds.FarmMapPrintDocument:
                    reportingRequest = new MapReportingRequest();
                    break;
                case DocumentKinds.AverageYieldPrintDocument:
                    reportingRequest = new AverageYieldReportingRequest();
                    break;
                // The PAC diagnosis kind and the PAC declaration kind further down map to separate
                // request types.
                case DocumentKinds.PacDiagnosisPrintDocument:
                    reportingRequest = new PACDiagnosisReportingRequest();
                    break;
                case DocumentKinds.EquipmentReportPrintDocument:
                    reportingRequest = new EquipmentReportReportingRequest();
                    break;
                case DocumentKinds.FarmLaborReportPrintDocument:
                    reportingRequest = new FarmLaborReportReportingRequest();
                    break;
                case DocumentKinds.FodderBalancePrintDocument:
                    reportingRequest = new FodderBalanceReportingRequest();
                    break;
                case DocumentKinds.PlotTraceabilityPrintDocument:
                    reportingRequest = new PlotTraceabilityReportingRequest();
                    break;
                case DocumentKinds.NFluxDeclarationPrintDocument:
                    reportingRequest = new NFluxDeclarationReportingRequest();
                    break;
                case DocumentKinds.FertilizerDeliveryNotePrintDocument:
                    reportingRequest = new FertilizerDeliveryNoteReportingRequest();
                    break;
                case DocumentKinds.FieldWorkSummaryPrintDocument:
                    reportingRequest = new ActionsByPlotReportingRequest();
                    break;
                case DocumentKinds.PERSwissPrintDocument:
                    reportingRequest = new PERSwissReportingRequest();
                    break;
                case DocumentKinds.SpreadingUnitListPrintDocument:
                    reportingRequest = new SpreadingUnitListReportingRequest();
                    break;
                case DocumentKinds.ComparisonOperationsPrintDocument:
                    reportingRequest = new ComparisonOperationsReportingRequest();
                    break;
                case DocumentKinds.SaleReportPrintDocument:
                    reportingRequest = new SaleReportReportingRequest();
                    break;
                case DocumentKinds.WorkPlanPrintDocument:
                    reportingRequest = new WorkPlanReportingRequest();
                    break;
                case DocumentKinds.HighEnvironmentalValuePrintDocument:
                    reportingRequest = new HighEnvironnementalValueReportingRequest();
                    break;
                case DocumentKinds.RiskExposurePrintDocument:
                    reportingRequest = new RiskExposureReportingRequest();
                    break;
                case DocumentKinds.PACDeclarationPrintDocument:
                    reportingRequest = new PACDeclarationReportingRequest();
                    break;
                // Harvest scheduling and harvest stock both build HarvestReportingRequest. This
                // type is distinct from HarvestReportReportingRequest, which the harvest report
                // kind builds above.
                case DocumentKinds.HarvestSchedulingPrintDocument:
                case DocumentKinds.HarvestStockPrintDocument:
                    reportingRequest = new HarvestReportingRequest();
                    break;
                // The maintenance report kind builds EquipmentMaintenanceReportingRequest, another
                // case where the type name does not follow the kind name.
                case DocumentKinds.MaintenanceReportPrintDocument:
                    reportingRequest = new EquipmentMaintenanceReportingRequest();
                    break;
                case DocumentKinds.CanadaGAPReportPrintDocument:
                    reportingRequest = new CanadaGAPReportingRequest();
                    break;
                case DocumentKinds.ExternalTechnicalItineraryDocument:
                    reportingRequest = new ExternalTechnicalItineraryReportingRequest();
                    break;
                // A new document kind needs its own case in this switch. Without one, the kind
                // reaches the return below with the initial null and no error is raised here.
                case DocumentKinds.OngoingWorkDocument:
                    reportingRequest = new OngoingWorkReportingRequest();
                    break;
            }
            // Returns either a fresh request for a listed kind or null for any kind without a
            // case.
            return reportingRequest;
        }

        /// <summary>
        /// Get grouping concept IDs
        /// </summary>
        /// <param name="groupingConcept">Grouping concept ID</param>
        /// <param name="selectedConcept">Selected concept ID</param>
        /// <param name="selectedConceptIds">Selected concept IDs</param>
        /// <param name="documentParameters">Document parameters</param>
        /// <returns>List of IDs</returns>
        public static List<Guid> GetGroupingConceptIds(ReportConceptKinds groupingConcept, ReportConceptKinds selectedConcept, List<Guid> selectedConceptIds, DocumentParametersBase documentParameters)
        {
            // Left unassigned at declaration because every path through the if/else and every
            // switch branch below assigns it exactly once before the return.
            List<Guid> result;
            // When the report groups by the same concept the user selected, the selected IDs
            // already are the grouping IDs and no conversion is needed.
            if (groupingConcept == selectedConcept)
            {
                // Hands back the caller's own list object, not a copy, so later changes made
                // through the result also change selectedConceptIds.
                result = selectedConceptIds;
            }
            else
            {
                // Otherwise the selection request class for the selected concept converts the
                // selected IDs into IDs of the grouping concept. Each class receives both concept
                // kinds and the selected IDs. The argument lists differ between classes, as the
                // cases below show.
                switch (selectedConcept)
                {
                    case ReportConceptKinds.FarmSelection:
                        // Farm, plot, action and harvest year selections take an extra string
                        // argument, passed here as an empty string, followed by the document
                        // parameters.
                        result = FarmSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, "", documentParameters);
                        break;
                    case ReportConceptKinds.PlotSelection:
                        result = PlotSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, "", documentParameters);
                        break;
                    case ReportConceptKinds.ActionSelection:
                        result = ActionSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, "", documentParameters);
                        break;
                    case ReportConceptKinds.HarvestYearSelection:
                        result = HarvestYearSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, "", documentParameters);
                        break;
                    case ReportConceptKinds.EquipmentSelection:
                        // Equipment and farm labor selections use classes with plural names and
                        // take no string argument, only the document parameters after the IDs.
                        result = EquipmentSelectionReportingRequests.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, documentParameters);
                        break;
                    case ReportConceptKinds.FarmLaborSelection:
                        result = FarmLaborSelectionReportingRequests.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, documentParameters);
                        break;
                    case ReportConceptKinds.FertilizerDeliveryNoteSelection:
                        // Fertilizer delivery note and spreading unit selections take the empty
                        // string but no document parameters, so nothing from documentParameters
                        // reaches their conversion.
                        result = FertilizerDeliveryNoteSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, "");
                        break;
                    case ReportConceptKinds.SpreadingUnitSelection:
                        result = SpreadingUnitSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, "");
                        break;
                    case ReportConceptKinds.HarvestSelection:
                        // Harvest selection takes the document parameters and no string argument.
                        result = HarvestSelectionReportingRequest.GetMainConceptIds(groupingConcept, selectedConcept, selectedConceptIds, documentParameters);
                        break;
                    default:
                        // Any other selected concept yields a new empty list rather than null, so
                        // callers can iterate the result without a null check; such a report
                        // simply receives no grouping IDs.
                        result = new List<Guid>();
                        break;
                }
            }
            // At this point result is the caller's list, the list returned by a selection request,
            // or a new empty list.
            return result;
        }

        /// <summary>
        /// Sort grouping concept IDs
        /// </summary>
        /// <param name="groupingConcept">Grouping concept</param>
        /// <param name="groupingConceptIds">Grouping concept ids</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>List of sorted IDs</returns>
        public static List<Guid> SortGroupingConceptIds(ReportConceptKinds groupingConcept, List<Guid> groupingConceptIds, BusinessResult businessResult)
        {
            // Starts as a new empty list. In the farm branch it is filled in query order; in the
            // other branch it is replaced by the input list.
            List<Guid> result = new List<Guid>();

            // Only the farm branch fills these two values; for any other concept no ORDER BY text
            // is ever built.
            List<SortedColumn> sortedColumns = null;
            string orderBy = "";
            // Only farm grouping is reordered through the database. Every other grouping concept
            // keeps the input order.
            if (groupingConcept == ReportConceptKinds.FarmSelection)
            {
                // Takes the sorted columns associated with the farm iteration's input data grid
                // name, so the farm order follows the sorting configured for that grid.
                sortedColumns = ReportingRequestBase.GetSortedColumns(FarmIterationRequest.InputDataGridName);
                // Builds the ORDER BY text from those columns. A fresh FarmIterationRequest
                // supplies the iteration-specific part, and null is passed as the first argument.
                orderBy = IterationRequestBase.GetOrderBy(null, sortedColumns, new FarmIterationRequest());

                // Limits the query to the farms in groupingConceptIds. The rows come back in the
                // order given by orderBy, not in list order.
                DalFilters.FarmPrintingFilter farmFilter = new DalFilters.FarmPrintingFilter() { FarmIds = groupingConceptIds };

                IDataReader dr = null;
                DataAccessDalService dataAccessDalService = new DataAccessDalService();
                // LoadFarm runs the filtered, ordered query, with null as its third argument, and
                // reports problems into businessResult. The reader it returns is read forward once
                // in the loop below.
                dr = dataAccessDalService.LoadFarm(farmFilter, orderBy, null, businessResult);
                // Adds one ID for each row read, so the result has as many entries as the query
                // returns rows, and that count need not equal the count of groupingConceptIds.
                while (dr.Read())
                {
                    // The cast requires LoadFarm to return a SqlDataReader; any other IDataReader
                    // makes it throw InvalidCastException. The farm ID is read from the
                    // EXPLOIT_IDT column of the current row.
                    result.Add(SqlQueryService.GetGuidFromDataReader((SqlDataReader)dr, "EXPLOIT_IDT"));
                }

                // Closes the reader after the last row so that it is not left open once the method
                // returns.
                dr.Close();
            }
            else
            {
                // Non-farm concepts return the caller's list object itself, in its original order,
                // with no database access.
                result = groupingConceptIds;
            }

            // For farm grouping this is a new list built from the query; otherwise it is the same
            // object that was passed in, so modifying it also modifies the caller's input.
            return result;
        }

        /// <summary>
        /// Check iteration name
        /// </summary>
        /// <param name="iterationStaticName">Iteration static name</param>
        /// <param name="iterationName">Iteration name</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Result</returns>
        private static bool CheckIterationName(string iterationStaticName, string iterationName, string child, string parent, string iterationNameLevel)
        {
            // True when the iteration itself carries the static name, or when its first child
            // carries it and the parent name differs from iterationNameLevel. The == operator on
            // strings is an ordinal, case-sensitive value comparison. Example: static name "A",
            // iteration "B", child "A", parent "L", level "L" gives false; the same values with
            // parent "P" give true. A null parent against a non-null level counts as different, so
            // a root iteration can still match through its child.
            return (iterationName == iterationStaticName) || (child == iterationStaticName && parent != iterationNameLevel);
        }

        /// <summary>
        /// Get iteration request from iteration (first part)
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Iteration request</returns>
        private static IterationRequestBase GetIterationRequestFromIterationFirstPart(Iteration iteration, string child, string parent, string iterationNameLevel)
        {
            // Candidates are tested from top to bottom, and the first check that passes returns a
            // new request. Order decides the outcome only when two candidates would both pass, one
            // through the iteration's own name and another through the child rule. In that case
            // the one written first wins, even if the other is an exact match on the iteration's
            // name.
            if (CheckIterationName(SupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SupplyIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportSupplyIterationRequest();
            }
            // Example, assuming the two static names differ: an iteration named with
            // PlotActionSupportHarvestIterationRequest's static name, whose first child carries
            // this candidate's static name and whose parent differs from the level, passes here
            // before reaching the harvest checks and yields the supply calculated properties
            // request.
            if (CheckIterationName(PlotActionSupportSupplyCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportSupplyCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportHarvestCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportHarvestCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportHarvestIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportHarvestIterationRequest();
            }
            if (CheckIterationName(FertiPlotActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FertiPlotActionIterationRequest();
            }
            // PlotCalculatedPropertiesIterationRequest is tested well before PlotIterationRequest.
            // A plot iteration whose first child carries the calculated properties name, and whose
            // parent is not the level, therefore resolves to the calculated properties request and
            // not to the plain plot request.
            if (CheckIterationName(PlotCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(FertiPlotCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FertiPlotCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(ExternalThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ExternalThirdIterationRequest();
            }
            if (CheckIterationName(PlotActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionIterationRequest();
            }
            if (CheckIterationName(PlotActionCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionCalculatedPropertiesIterationRequest();
            }
            // The previous plot and undersown plot candidates are also tested ahead of
            // PlotIterationRequest, so the same child-rule precedence over the plain plot request
            // applies to them.
            if (CheckIterationName(PreviousPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PreviousPlotIterationRequest();
            }
            if (CheckIterationName(PreviousUndersownPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PreviousUndersownPlotIterationRequest();
            }
            if (CheckIterationName(NextUndersownPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new NextUndersownPlotIterationRequest();
            }
            if (CheckIterationName(PlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotIterationRequest();
            }
            if (CheckIterationName(CadastralPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CadastralPlotIterationRequest();
            }
            if (CheckIterationName(CadastralPlotPlotsIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CadastralPlotPlotsIterationRequest();
            }
            if (CheckIterationName(FertiPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FertiPlotIterationRequest();
            }
            if (CheckIterationName(ActionPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionPlotIterationRequest();
            }
            if (CheckIterationName(ActionSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionSupplyIterationRequest();
            }
            // Here the calculated properties candidate comes before its base candidate, while for
            // supply above the base candidate comes first. When both could pass, this order
            // decides which request is returned.
            if (CheckIterationName(ActionTotalHarvestCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionTotalHarvestCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(ActionTotalHarvestIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionTotalHarvestIterationRequest();
            }
            if (CheckIterationName(ActionTotalSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionTotalSupplyIterationRequest();
            }
            if (CheckIterationName(ActionTotalThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionTotalThirdIterationRequest();
            }
            if (CheckIterationName(ActionTotalEquipmentIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionTotalEquipmentIterationRequest();
            }
            // Returning null is not a failure here: GetIterationRequestFromIteration treats it as
            // the signal to try the second part with the same arguments.
            return null;
        }

        /// <summary>
        /// Get iteration request from iteration (second part)
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Iteration request</returns>
        private static IterationRequestBase GetIterationRequestFromIterationSecondPart(Iteration iteration, string child, string parent, string iterationNameLevel)
        {
            // Reached only after the first part found no candidate, with the same iteration,
            // child, parent and level. The same first-match rule applies to the candidates below.
            if (CheckIterationName(ActionCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportHarvestMovementIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportHarvestMovementIterationRequest();
            }
            if (CheckIterationName(ActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionIterationRequest();
            }
            if (CheckIterationName(EnvironmentalIndicatorsIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EnvironmentalIndicatorsIterationRequest();
            }
            // Tested before FarmIterationRequest. A farm iteration whose first child carries the
            // calculated properties name, under a parent other than the level, therefore yields
            // the calculated properties request.
            if (CheckIterationName(FarmCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmCalculatedPropertiesIterationRequest();
            }
            // This is the same request type whose input data grid name and fresh instance
            // SortGroupingConceptIds uses to build the ORDER BY for farm IDs.
            if (CheckIterationName(FarmIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmIterationRequest();
            }
            if (CheckIterationName(TaskPVBusinessLogIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new TaskPVBusinessLogIterationRequest();
            }
            if (CheckIterationName(ExternalThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ExternalThirdIterationRequest();
            }
            // For effluent stock the base candidate is tested before its calculated properties
            // variant, which is the reverse of the farm pair just above.
            if (CheckIterationName(EffluentStockIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EffluentStockIterationRequest();
            }
            if (CheckIterationName(EffluentStockCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EffluentStockCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(AverageLivestockIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new AverageLivestockIterationRequest();
            }
            if (CheckIterationName(FodderIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FodderIterationRequest();
            }
            if (CheckIterationName(NormCropIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new NormCropIterationRequest();
            }
            if (CheckIterationName(NormCropCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new NormCropCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(AverageLivestockFornightIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new AverageLivestockFornightIterationRequest();
            }
            if (CheckIterationName(AverageLivestockEffluentIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new AverageLivestockEffluentIterationRequest();
            }
            if (CheckIterationName(HarvestYearIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestYearIterationRequest();
            }
            if (CheckIterationName(DomainCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new DomainCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(SupplyFertiPlotActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SupplyFertiPlotActionIterationRequest();
            }
            if (CheckIterationName(SupplyPlotActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SupplyPlotActionIterationRequest();
            }
            if (CheckIterationName(StockPriceSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new StockPriceSupplyIterationRequest();
            }
            if (CheckIterationName(ItemStockPriceSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ItemStockPriceSupplyIterationRequest();
            }
            if (CheckIterationName(FarmFarmerIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmFarmerIterationRequest();
            }
            if (CheckIterationName(FarmGroupFarmLaborIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmGroupFarmLaborIterationRequest();
            }
            if (CheckIterationName(FarmGroupEquipmentIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmGroupEquipmentIterationRequest();
            }
            // Null hands control to the third part.
            return null;
        }

        /// <summary>
        /// Get iteration request from iteration (third part)
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Iteration request</returns>
        private static IterationRequestBase GetIterationRequestFromIterationThirdPart(Iteration iteration, string child, string parent, string iterationNameLevel)
        {
            // Third part, tried only when the first two parts returned null.
            // FarmGroupThirdIterationRequest comes before FarmGroupIterationRequest further down.
            // A farm group iteration whose first child carries the third name, under a parent
            // other than the level, therefore yields the third request.
            if (CheckIterationName(FarmGroupThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmGroupThirdIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportEquipmentIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportEquipmentIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportThirdIterationRequest();
            }
            if (CheckIterationName(FarmGroupIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmGroupIterationRequest();
            }
            if (CheckIterationName(PlotCadastralPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotCadastralPlotIterationRequest();
            }
            if (CheckIterationName(SupportEconomicDataIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SupportEconomicDataIterationRequest();
            }
            // CropIterationRequest is tested long before CropCalculatedPropertiesIterationRequest.
            // An iteration named with the crop static name is returned as CropIterationRequest
            // even when its first child carries the calculated properties name.
            if (CheckIterationName(CropIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropIterationRequest();
            }
            if (CheckIterationName(OperationKindIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new OperationKindIterationRequest();
            }
            if (CheckIterationName(OperationDetailIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new OperationDetailIterationRequest();
            }
            if (CheckIterationName(PlotOperationKindCostIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotOperationKindCostIterationRequest();
            }
            if (CheckIterationName(CropOperationKindCostIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropOperationKindCostIterationRequest();
            }
            if (CheckIterationName(VarietyOperationKindCostIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new VarietyOperationKindCostIterationRequest();
            }
            if (CheckIterationName(CropCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(PlotActiveSubstancesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActiveSubstancesIterationRequest();
            }
            if (CheckIterationName(PlotActiveSubstancesCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActiveSubstancesCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(PlotHistoryIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotHistoryIterationRequest();
            }
            if (CheckIterationName(SupplyEntriesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SupplyEntriesIterationRequest();
            }
            if (CheckIterationName(ItemSupplyEntriesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ItemSupplyEntriesIterationRequest();
            }
            if (CheckIterationName(ItemSupplyEntriesCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ItemSupplyEntriesCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(PACCropIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PACCropIterationRequest();
            }
            if (CheckIterationName(PACCropCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PACCropCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(EquipmentReportCropIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentReportCropIterationRequest();
            }
            if (CheckIterationName(EquipmentReportPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentReportPlotIterationRequest();
            }
            if (CheckIterationName(EquipmentReportOperationIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentReportOperationIterationRequest();
            }
            if (CheckIterationName(EquipmentReportSyntheticIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentReportSyntheticIterationRequest();
            }
            // Null hands control to the fourth part.
            return null;
        }

        /// <summary>
        /// Get iteration request from iteration (fourth part)
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Iteration request</returns>
        private static IterationRequestBase GetIterationRequestFromIterationFourthPart(Iteration iteration, string child, string parent, string iterationNameLevel)
        {
            // Fourth part. The farm labor report candidates here are tested only after the first
            // three parts fail, and further FarmLaborReport candidates sit in the fifth and sixth
            // parts. A match in an earlier part always takes precedence over a later one.
            if (CheckIterationName(FarmLaborReportCropIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportCropIterationRequest();
            }
            if (CheckIterationName(FarmLaborReportPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportPlotIterationRequest();
            }
            if (CheckIterationName(FarmLaborReportOperationIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportOperationIterationRequest();
            }
            if (CheckIterationName(FarmLaborReportSyntheticIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportSyntheticIterationRequest();
            }
            if (CheckIterationName(PlotActionSupportSupplyActiveSubstancesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionSupportSupplyActiveSubstancesIterationRequest();
            }
            if (CheckIterationName(CompanyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CompanyIterationRequest();
            }
            if (CheckIterationName(GrasslandIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new GrasslandIterationRequest();
            }
            // For harvest the base candidate comes before its calculated properties variant, so an
            // iteration named with the harvest static name always yields HarvestIterationRequest.
            if (CheckIterationName(HarvestIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestIterationRequest();
            }
            if (CheckIterationName(HarvestCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestCalculatedPropertiesIterationRequest();
            }
            // Matching uses exact name equality, not prefixes. An iteration named with
            // HarvestIterationRequest's static name therefore never matches these longer-named
            // harvest candidates through its own name.
            if (CheckIterationName(HarvestWithoutDeliveryThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestWithoutDeliveryThirdIterationRequest();
            }
            if (CheckIterationName(HarvestWithoutDeliveryThirdCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestWithoutDeliveryThirdCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(HarvestPlotsIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestPlotsIterationRequest();
            }
            if (CheckIterationName(HarvestPlotsWithoutDeliveryThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestPlotsWithoutDeliveryThirdIterationRequest();
            }
            if (CheckIterationName(DeliveryThirdIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new DeliveryThirdIterationRequest();
            }
            if (CheckIterationName(DeliveryThirdCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new DeliveryThirdCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(FertilizerDeliveryNoteIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FertilizerDeliveryNoteIterationRequest();
            }
            if (CheckIterationName(FertilizerDeliveryNoteManuringIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FertilizerDeliveryNoteManuringIterationRequest();
            }
            if (CheckIterationName(PlantedGrapeIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlantedGrapeIterationRequest();
            }
            if (CheckIterationName(BlockNumberActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new BlockNumberActionIterationRequest();
            }
            if (CheckIterationName(SpecificationIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SpecificationIterationRequest();
            }
            if (CheckIterationName(OFAGCropIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new OFAGCropIterationRequest();
            }
            // The spreading unit base candidate is tested before its calculated properties
            // variant, following the same base-first order as harvest above.
            if (CheckIterationName(SpreadingUnitIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SpreadingUnitIterationRequest();
            }
            if (CheckIterationName(SpreadingUnitCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SpreadingUnitCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(VarietyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new VarietyIterationRequest();
            }
            if (CheckIterationName(VarietyCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new VarietyCalculatedPropertiesIterationRequest();
            }
            // Null hands control to the fifth part.
            return null;
        }

        /// <summary>
        /// Get iteration request from iteration (fifth part)
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Iteration request</returns>
        private static IterationRequestBase GetIterationRequestFromIterationFifthPart(Iteration iteration, string child, string parent, string iterationNameLevel)
        {
            // Fifth part, reached only when all four earlier parts returned null, with the same
            // arguments throughout.
            if (CheckIterationName(HarvestInvoiceIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestInvoiceIterationRequest();
            }
            if (CheckIterationName(HarvestInvoiceLineIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestInvoiceLineIterationRequest();
            }
            if (CheckIterationName(CropPlotsMainSecondaryIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropPlotsMainSecondaryIterationRequest();
            }
            if (CheckIterationName(CropFertiPlotsMainSecondaryIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropFertiPlotsMainSecondaryIterationRequest();
            }
            if (CheckIterationName(SupplyPlotActionFarmIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SupplyPlotActionFarmIterationRequest();
            }
            if (CheckIterationName(ActionEquipmentIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionEquipmentIterationRequest();
            }
            if (CheckIterationName(FarmLaborReportMonthIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportMonthIterationRequest();
            }
            if (CheckIterationName(FarmLaborReportChronoIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportChronoIterationRequest();
            }
            if (CheckIterationName(PlotPACIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotPACIterationRequest();
            }
            // The calculated variant of action total supply sits in this fifth part, while its
            // base candidate is in the first part. An iteration that the first part already
            // matched as ActionTotalSupplyIterationRequest never reaches this check.
            if (CheckIterationName(ActionTotalSupplyCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionTotalSupplyCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(ActionCropTotalSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionCropTotalSupplyIterationRequest();
            }
            if (CheckIterationName(ActionCropTotalSupplyCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionCropTotalSupplyCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(HarvestMovementsIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new HarvestMovementsIterationRequest();
            }
            if (CheckIterationName(PlotOperationCostIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotOperationCostIterationRequest();
            }
            if (CheckIterationName(FarmEquipmentKindIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmEquipmentKindIterationRequest();
            }
            if (CheckIterationName(FarmEquipmentIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmEquipmentIterationRequest();
            }
            if (CheckIterationName(EquipmentMaintenanceIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentMaintenanceIterationRequest();
            }
            if (CheckIterationName(EquipmentMaintenanceSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentMaintenanceSupplyIterationRequest();
            }
            if (CheckIterationName(EquipmentMaintenanceFarmLaborIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new EquipmentMaintenanceFarmLaborIterationRequest();
            }
            // For crop action the calculated properties candidate precedes its base candidate.
            // When both could pass through the name and child rules, the calculated request is
            // returned.
            if (CheckIterationName(CropActionCalculatedPropertiesIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropActionCalculatedPropertiesIterationRequest();
            }
            if (CheckIterationName(CropActionIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropActionIterationRequest();
            }
            if (CheckIterationName(CropActionSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new CropActionSupplyIterationRequest();
            }
            if (CheckIterationName(PACAnnualAndPluriannualCriteriaIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PACAnnualAndPluriannualCriteriaIterationRequest();
            }
            if (CheckIterationName(PACAnnualCriteriaMonocultureIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PACAnnualCriteriaMonocultureIterationRequest();
            }
            if (CheckIterationName(FarmPreventiveMeasureIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmPreventiveMeasureIterationRequest();
            }
            // Null hands control to the sixth and last part.
            return null;
        }

        /// <summary>
        /// Get iteration request from iteration (sixth part)
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="child">Child</param>
        /// <param name="parent">Parent</param>
        /// <param name="iterationNameLevel">Iteration name level</param>
        /// <returns>Iteration request</returns>
        private static IterationRequestBase GetIterationRequestFromIterationSixthPart(Iteration iteration, string child, string parent, string iterationNameLevel)
        {
            // Last part, reached only when all five earlier parts returned null. Its candidates
            // follow the same first-match rule.
            if (CheckIterationName(ActionGoodPracticeIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new ActionGoodPracticeIterationRequest();
            }
            if (CheckIterationName(PurposeHarvestProductIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PurposeHarvestProductIterationRequest();
            }
            if (CheckIterationName(SoilAnalysisIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new SoilAnalysisIterationRequest();
            }
            if (CheckIterationName(InOutMovementsSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new InOutMovementsSupplyIterationRequest();
            }
            if (CheckIterationName(PlotActionMainSecondaryUndersownIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotActionMainSecondaryUndersownIterationRequest();
            }
            if (CheckIterationName(LeafAnalysisIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new LeafAnalysisIterationRequest();
            }
            if (CheckIterationName(IrrigationWaterAnalysisIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new IrrigationWaterAnalysisIterationRequest();
            }
            if (CheckIterationName(FarmLaborReportActionPlotIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new FarmLaborReportActionPlotIterationRequest();
            }
            if (CheckIterationName(PlotSeedTreatmentsSupplyIterationRequest.StaticName, iteration.Name, child, parent, iterationNameLevel))
            {
                return new PlotSeedTreatmentsSupplyIterationRequest();
            }
            // Null here means none of the six parts recognised the iteration, and
            // GetIterationRequestFromIteration passes that null on to its caller.
            return null;
        }

        /// <summary>
        /// Return IterationRequest depending of iteration
        /// </summary>
        /// <param name="iterationNameLevel">iterationNameLevel</param>
        /// <param name="iteration">iteration</param>
        /// <returns>IterationRequestBase</returns>
        public static IterationRequestBase GetIterationRequestFromIteration(string iterationNameLevel, Iteration iteration)
        {
            // The first child name is computed once, from the level and the iteration, and shared
            // by every check in all six parts, so every candidate is judged against the same
            // child.
            string child = IterationRequestBase.GetFirstChildName(iterationNameLevel, iteration);
            // Stays null for a root iteration. CheckIterationName then treats the parent as
            // different from any non-null level, so the child rule can still match at the root.
            string parent = null;
            if (iteration.ParentIteration != null)
            {
                parent = iteration.ParentIteration.Name;
            }

            // The parts are tried in a fixed order, and each later part runs only while result is
            // still null. A candidate in an earlier part therefore wins over one in a later part
            // whenever both would pass.
            IterationRequestBase result = GetIterationRequestFromIterationFirstPart(iteration, child, parent, iterationNameLevel);
            if (result == null)
            {
                result = GetIterationRequestFromIterationSecondPart(iteration, child, parent, iterationNameLevel);
            }
            if (result == null)
            {
                result = GetIterationRequestFromIterationThirdPart(iteration, child, parent, iterationNameLevel);
            }
            if (result == null)
            {
                result = GetIterationRequestFromIterationFourthPart(iteration, child, parent, iterationNameLevel);
            }
            if (result == null)
            {
                result = GetIterationRequestFromIterationFifthPart(iteration, child, parent, iterationNameLevel);
            }
            if (result == null)
            {
                result = GetIterationRequestFromIterationSixthPart(iteration, child, parent, iterationNameLevel);
            }

            // Null when none of the six parts matched. Otherwise it is a new request instance
            // created for this call alone.
            return result;
        }

        #endregion
    }
}
