/*
 * Runs fertilizing diagnoses on a set of actions or plots and merges their messages into a
 * BusinessResult. ActionDiagnosis loads supply rows for the actions and keeps those matching the
 * action/plot pairs that CheckFertiDiagPossible returns. For each action status it then runs the
 * ceiling and advised-dose checks, and hands the remaining kinds to
 * ActionDiagnosisStoredProcedures. PlotDiagnosis and FertiPlotsDiagnosis run the same kind of
 * checks per plot, plus delegated ones. They collect a PlotInfoLevels value per plot in a
 * dictionary, which is consolidated into the result at the end. Each check runs only when its flag
 * is set in the DiagnosisKind argument, and writes messages only when its load succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    /// <summary>
    /// Holds no fields, so no state is shared between calls; each method either fills the
    /// BusinessResult it is given or returns a new one for the caller to merge.
    /// </summary>
    public static class FertiDiagnosisManagerService
    {
        #region ActionDiagnosis

        /// <summary>
        /// actionIds and businessResult must not be null. The method returns without diagnosing
        /// when loading fails or finds no supply rows; in that case the stored-procedure diagnoses
        /// are skipped too.
        /// </summary>
        public static void ActionDiagnosis(DiagnosisKind diagnoses, List<Guid> actionIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(actionIds, "actionIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // Duplicates are removed so each action is loaded once, and the same deduplicated list
            // is passed on to the stored-procedure step.
            actionIds = actionIds.Distinct().ToList();
            var fertiActionSupportSuppliesResult = FertiDiagnosisDalService.LoadFertiActionSupportSupplies(
                null, actionIds, null);

            businessResult.Merge(fertiActionSupportSuppliesResult);

            // IsSuccess covers the whole merged result, so a failure already present in
            // businessResult before this call also stops the diagnosis here.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // Each status is kept once, so the loop below runs once per distinct status found
            // among the loaded rows.
            var actionStatuses = fertiActionSupportSuppliesResult.Value.Select(item => item.ActionStatus).Distinct().ToList();
            if (!actionStatuses.Any())
            {
                return;
            }

            // Returns (action id, plot id) pairs through Item1 and Item2; merging the result
            // passes its messages on to the caller.
            var checkFertiDiagPossibleResult = FertiDiagnosisDalService.CheckFertiDiagPossible(actionIds, null);

            businessResult.Merge(checkFertiDiagPossibleResult);

            var allFertiActionSupportSupplies = new FertiActionSupportSupplyCollection();

            // Keeps only the rows whose action and plot match a returned pair; e.g. rows (A,P1)
            // and (A,P2) with the single pair (A,P1) leave only the (A,P1) row.
            foreach (var idPair in checkFertiDiagPossibleResult.Value)
            {
                var fertiActionSupportSupplies = fertiActionSupportSuppliesResult.Value
                    .Where(item => Equals(item.ActionId, idPair.Item1) && Equals(item.PlotId, idPair.Item2)).ToList();

                if (fertiActionSupportSupplies.IsNullOrEmpty())
                {
                    continue;
                }

                foreach (var fertiActionSupportSupply in fertiActionSupportSupplies)
                {
                    allFertiActionSupportSupplies.Add(fertiActionSupportSupply);
                }
            }

            foreach (var actionStatus in actionStatuses)
            {
                FertiActionSupportSupplyCollection concernedFertiActionSupportSupplies;
                // When no pair matched any row, the check falls back to every loaded row of this
                // status, so an empty match diagnoses all rows rather than none.
                if (allFertiActionSupportSupplies.Any())
                {
                    concernedFertiActionSupportSupplies =
                        new FertiActionSupportSupplyCollection(allFertiActionSupportSupplies.Where(item =>
                                item.ActionStatus == actionStatus));
                }
                else
                {
                    concernedFertiActionSupportSupplies =
                        new FertiActionSupportSupplyCollection(fertiActionSupportSuppliesResult.Value.Where(item =>
                            item.ActionStatus == actionStatus));
                }

                // Empty when none of the selected rows carries this status, in which case the
                // status is skipped.
                var plotIds = concernedFertiActionSupportSupplies.Select(item => item.PlotId).Distinct().ToList();

                if (plotIds.IsNullOrEmpty())
                {
                    continue;
                }

                // A copy is widened so the loop variable still selects the rows; for ACT_STOCK the
                // checks get ACT_STOCK | ACT_JOB, while the rows passed stay the STOCK ones.
                var plotActionStatutes = actionStatus;
                // Lorsqu'on provisionne une action sur une culture entrée en STOCK
                // On contrôle le plafond avec les SL validées
                if (plotActionStatutes == ActionStatuses.ACT_STOCK)
                {
                    plotActionStatutes |= ActionStatuses.ACT_JOB;
                }

                // Contrôle des plafonds
                if (diagnoses.HasFlag(DiagnosisKind.FertiCeiling))
                {
                    // CheckFertiCeiling builds a fresh result, so its decision to write messages
                    // does not depend on earlier errors in businessResult, and the dose check
                    // below still runs.
                    businessResult.Merge(CheckFertiCeiling(plotIds, plotActionStatutes,
                        concernedFertiActionSupportSupplies));
                }

                // Contrôle difference dose conseillée - dose saisie
                if (diagnoses.HasFlag(DiagnosisKind.IntakeDose))
                {
                    businessResult.Merge(CheckFertilizingAdviceDose(plotIds, plotActionStatutes,
                        concernedFertiActionSupportSupplies));
                }
            }

            // Les appels aux procédures de diagnostic sont implicitement relatifs aux apports
            ActionDiagnosisStoredProcedures(diagnoses, actionIds, actionStatuses, businessResult);
        }

        /// <summary>
        /// Loads the intake-dose comparisons for the plots and status. If that load succeeds, the
        /// generator writes dose messages for the given supply rows into the returned result.
        /// </summary>
        internal static BusinessResult CheckFertilizingAdviceDose(List<Guid> plotIds,
            ActionStatuses actionStatus, FertiActionSupportSupplyCollection fertiActionSupportSupplies)
        {
            var result = new BusinessResult();

            var intakeDoseComparisonsResult = FertiAccessService.LoadIntakeDoseComparisons(plotIds, actionStatus);

            result.Merge(intakeDoseComparisonsResult);

            if (result.IsSuccess)
            {
                FertiDiagnosisBusinessResultGenerator.CreateIntakeDoseActionBusinessResult(
                    fertiActionSupportSupplies, intakeDoseComparisonsResult.Value, result);
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as the dose check but loads ceiling summaries; the HashSet
        /// drops duplicate plot ids before the load.
        /// </summary>
        internal static BusinessResult CheckFertiCeiling(List<Guid> plotIds, ActionStatuses actionStatus,
            FertiActionSupportSupplyCollection fertiActionSupportSupplies)
        {
            var result = new BusinessResult();

            var fertiCeilingParameters = new FertiCeilingParameters
            {
                ActionStatus = actionStatus,
                PlotIds = new HashSet<Guid>(plotIds)
            };

            var fertiCeilingSummariesResult = FertiAccessService.LoadFertiCeilingSummaries(fertiCeilingParameters);

            result.Merge(fertiCeilingSummariesResult);

            if (result.IsSuccess)
            {
                FertiDiagnosisBusinessResultGenerator.CreateFertiCeilingActionBusinessResult(fertiActionSupportSupplies,
                    fertiCeilingSummariesResult.Value, result);
            }

            return result;
        }

        /// <summary>
        /// Does nothing unless at least one of the four stored-procedure kinds is flagged. One
        /// filter is built and shared by every delegated call, and each flagged kind gets its own
        /// service instance and merged result.
        /// </summary>
        public static void ActionDiagnosisStoredProcedures(DiagnosisKind diagnoses, List<Guid> actionIds,
            List<ActionStatuses> actionStatuses, BusinessResult businessResult)
        {
            if (diagnoses.HasFlag(DiagnosisKind.SupplyValidation) || diagnoses.HasFlag(DiagnosisKind.FertilizingAdviceMissing) || diagnoses.HasFlag(DiagnosisKind.FertiPlotOutputQuantity) || diagnoses.HasFlag(DiagnosisKind.PlantProductionOutputQuantity))
            {
                var diagnosisFilter = new DiagnosisFilter { ActionIds = actionIds, ActionStatusIds = new List<int>() };
                foreach (var actionStatus in actionStatuses)
                {
                    // Each status is turned into its numeric id by parsing its data value with the
                    // invariant culture, so the thread culture cannot change the result; a
                    // non-numeric data value would make int.Parse throw a FormatException.
                    diagnosisFilter.ActionStatusIds.Add(int.Parse(
                        EnumHelper.GetDataValue(actionStatus),
                        System.Globalization.CultureInfo.InvariantCulture));
                }

                if (diagnoses.HasFlag(DiagnosisKind.SupplyValidation))
                {
                    businessResult.Merge(new FertiActionDiagnosisManagerService()
                                              .ActionDiagnosis(DiagnosisKind.SupplyValidation, diagnosisFilter));
                }

                if (diagnoses.HasFlag(DiagnosisKind.FertilizingAdviceMissing))
                {
                    businessResult.Merge(new FertiActionDiagnosisManagerService().ActionDiagnosis(
                                              DiagnosisKind.FertilizingAdviceMissing, diagnosisFilter));
                }

                if (diagnoses.HasFlag(DiagnosisKind.FertiPlotOutputQuantity))
                {
                    businessResult.Merge(new FertiActionDiagnosisManagerService().ActionDiagnosis(
                                              DiagnosisKind.FertiPlotOutputQuantity, diagnosisFilter));
                }
                if (diagnoses.HasFlag(DiagnosisKind.PlantProductionOutputQuantity))
                {
                    businessResult.Merge(new FertiActionDiagnosisManagerService().ActionDiagnosis(
                                              DiagnosisKind.PlantProductionOutputQuantity, diagnosisFilter));
                }
            }
        }

        #endregion

        #region PlotDiagnosis

        /// <summary>
        /// Returns without diagnosing when the filter is null or has no plot ids. The filter must
        /// be a FertiDiagnosisFilter, because the status assignment goes through an as cast. The
        /// caller's filter object is left with ActionStatus set to ACT_JOB | ACT_STOCK.
        /// </summary>
        public static void PlotDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter,
            BusinessResult businessResult)
        {
            var globalContainsEntity = true;
            // Accumulates one level per plot across every check below; it is turned into plot
            // violations only at the end.
            var warningPlotInfoLevels = new Dictionary<Guid, PlotInfoLevels>();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (diagnosisFilter == null || diagnosisFilter.PlotIds.IsNullOrEmpty())
            {
                return;
            }

            (diagnosisFilter as FertiDiagnosisFilter).ActionStatus = ActionStatuses.ACT_JOB | ActionStatuses.ACT_STOCK;
            var fertiDiagnosisFilter = diagnosisFilter as FertiDiagnosisFilter;
            var actionStatuses = new List<ActionStatuses>();
            // ACT_STOCK expands into ACT_JOB followed by ACT_STOCK. Each status is kept once, so
            // the JOB checks run once even when ACT_JOB is also selected on its own. Later
            // statuses add to the same warning dictionary.
            foreach (var actionStatus in EnumHelperPV.GetAllSelectedItems(fertiDiagnosisFilter.ActionStatus, false))
            {
                // Whatever order GetAllSelectedItems yields, the list ends up JOB then STOCK. If
                // STOCK comes first, JOB is inserted before it; if JOB comes first, the JOB check
                // here finds it present and STOCK is appended after it.
                if (actionStatus == ActionStatuses.ACT_STOCK && !actionStatuses.Contains(ActionStatuses.ACT_JOB))
                {
                    actionStatuses.Add(ActionStatuses.ACT_JOB);
                }

                if (!actionStatuses.Contains(actionStatus))
                {
                    actionStatuses.Add(actionStatus);
                }
            }

            // Each status issues its own ceiling and dose loads, so the fixed JOB and STOCK pair
            // costs two loads per flagged check.
            foreach (var actionStatus in actionStatuses)
            {
                if (diagnoses.HasFlag(DiagnosisKind.FertiCeiling))
                {
                    var fertiCeilingParameters = new FertiCeilingParameters
                    {
                        ActionStatus = actionStatus,
                        PlotIds = new HashSet<Guid>(diagnosisFilter.PlotIds)
                    };

                    var fertiCeilingSummariesResult =
                        FertiAccessService.LoadFertiCeilingSummaries(fertiCeilingParameters);

                    businessResult.Merge(fertiCeilingSummariesResult);

                    // The check uses the merged businessResult, so once any load has failed, later
                    // generator calls here are skipped while later loads still run and merge.
                    if (businessResult.IsSuccess)
                    {
                        FertiDiagnosisBusinessResultGenerator.CreateFertiCeilingPlotBusinessResult(
                            fertiCeilingSummariesResult.Value, actionStatus, businessResult, globalContainsEntity,
                            warningPlotInfoLevels);
                    }
                }

                if (diagnoses.HasFlag(DiagnosisKind.IntakeDose))
                {
                    var intakeDoseComparisonsResult = FertiAccessService.LoadIntakeDoseComparisons(
                        diagnosisFilter.PlotIds, actionStatus);

                    businessResult.Merge(intakeDoseComparisonsResult);

                    if (businessResult.IsSuccess)
                    {
                        FertiDiagnosisBusinessResultGenerator.CreateIntakeDosePlotBusinessResult(
                            intakeDoseComparisonsResult.Value, businessResult, globalContainsEntity,
                            warningPlotInfoLevels);
                    }
                }
            }

            // Runs once for all plots, independent of the status loop.
            if (diagnoses.HasFlag(DiagnosisKind.DifferentSpecies))
            {
                var cropComparisonsResult = FertiAccessService.LoadCropComparaisons(
                    diagnosisFilter.PlotIds, true);

                businessResult.Merge(cropComparisonsResult);

                if (businessResult.IsSuccess)
                {
                    FertiDiagnosisBusinessResultGenerator.CreateCropComparisonPlotBusinessResult(
                        cropComparisonsResult.Value, businessResult, warningPlotInfoLevels);
                }
            }

            // Each entity referenced by the delegated result marks its plot as Warning; the cast
            // expects a boxed Guid under the key Id.
            if (diagnoses.HasFlag(DiagnosisKind.LandUseObservation))
            {
                var fertiPlotDiagnosisManagerService = new FertiPlotDiagnosisManagerService();
                var fertiDiagnosisBusinessResult = fertiPlotDiagnosisManagerService.PlotDiagnosis(
                    DiagnosisKind.LandUseObservation, diagnosisFilter);

                businessResult.Merge(fertiDiagnosisBusinessResult);

                foreach (var br in fertiDiagnosisBusinessResult.EntitiesRef)
                {
                    FertiDiagnosisBusinessResultGenerator.AddWarningPlotInfoLevel(
                        (Guid)br.IdEntity["Id"], PlotInfoLevels.Warning, warningPlotInfoLevels);
                }
            }

            // Follows the same pattern as the land-use check: the delegated results are merged and
            // their referenced plots are marked as Warning.
            if (diagnoses.HasFlag(DiagnosisKind.BalanceSheetsNonCompliance))
            {
                var fertiPlotDiagnosisManagerService = new FertiPlotDiagnosisManagerService();
                var fertiDiagnosisBusinessResult = fertiPlotDiagnosisManagerService.PlotDiagnosis(
                    DiagnosisKind.BalanceSheetsNonCompliance, diagnosisFilter);

                businessResult.Merge(fertiDiagnosisBusinessResult);

                foreach (var br in fertiDiagnosisBusinessResult.EntitiesRef)
                {
                    FertiDiagnosisBusinessResultGenerator.AddWarningPlotInfoLevel(
                        (Guid)br.IdEntity["Id"], PlotInfoLevels.Warning, warningPlotInfoLevels);
                }
            }
            if (diagnoses.HasFlag(DiagnosisKind.FarmersResidueOrigin))
            {
                // Plots found by this check are recorded at Info level rather than Warning.
                businessResult.Merge(CheckHarvestingDateFromHarvestYear(diagnosisFilter , warningPlotInfoLevels));
            }
            // globalContainsEntity is set to true and is only passed by value, so consolidation
            // runs on every call that gets past the empty-filter return.
            if (globalContainsEntity)
            {
                FertiDiagnosisBusinessResultGenerator.ConsolidatePlotBusinessViolation(warningPlotInfoLevels,
                    businessResult);
            }
        }

        /// <summary>
        /// Applies the plot checks to ACT_PROGRAM alone, with no status loop, and stores levels in
        /// its own dictionary for ConsolidateFertiPlotBusinessViolation.
        /// </summary>
        public static void FertiPlotsDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter,
            BusinessResult businessResult)
        {
            var globalContainsEntity = true;
            var plotInfoLevels = new Dictionary<Guid, PlotInfoLevels>();
            var concernedActionStatus = ActionStatuses.ACT_PROGRAM;

            // Returns without diagnosing when there is no filter or no plot id.
            if (diagnosisFilter == null || diagnosisFilter.PlotIds == null || !diagnosisFilter.PlotIds.Any())
            {
                return;
            }

            if (diagnoses.HasFlag(DiagnosisKind.FertiCeiling))
            {
                var fertiCeilingParameters = new FertiCeilingParameters
                {
                    ActionStatus = concernedActionStatus,
                    PlotIds = new HashSet<Guid>(diagnosisFilter.PlotIds)
                };

                var fertiCeilingAdviceSummariesResult =
                    FertiAccessService.LoadFertiCeilingSummaries(fertiCeilingParameters);

                businessResult.Merge(fertiCeilingAdviceSummariesResult);

                // This check reads the merged businessResult, so a failure passed in by the caller
                // also suppresses these messages.
                if (businessResult.IsSuccess)
                {
                    FertiDiagnosisBusinessResultGenerator.CreateFertiCeilingFertiPlotBusinessResult(
                        fertiCeilingAdviceSummariesResult.Value, concernedActionStatus, businessResult,
                        globalContainsEntity, plotInfoLevels);
                }
            }

            if (diagnoses.HasFlag(DiagnosisKind.IntakeDose))
            {
                var intakeDoseComparisonsResult = FertiAccessService.LoadIntakeDoseComparisons(
                    diagnosisFilter.PlotIds, concernedActionStatus);

                businessResult.Merge(intakeDoseComparisonsResult);

                if (businessResult.IsSuccess)
                {
                    FertiDiagnosisBusinessResultGenerator.CreateIntakeDoseFertiPlotBusinessResult(
                        intakeDoseComparisonsResult.Value, businessResult, globalContainsEntity, plotInfoLevels);
                }
            }

            if (diagnoses.HasFlag(DiagnosisKind.DifferentSpecies))
            {
                var cropComparisonsResult = FertiAccessService.LoadCropComparaisons(diagnosisFilter.PlotIds, true);
                businessResult.Merge(cropComparisonsResult);

                if (businessResult.IsSuccess)
                {
                    FertiDiagnosisBusinessResultGenerator.CreateCropComparisonFertiPlotBusinessResult(
                        cropComparisonsResult.Value, businessResult, plotInfoLevels);
                }
            }

            // The delegated service receives the full diagnoses flags; its results are merged but
            // add no entries to plotInfoLevels.
            if (diagnoses.HasFlag(DiagnosisKind.FertiPlotSupplyValidation) ||
                diagnoses.HasFlag(DiagnosisKind.FertiPlotPlantProductionOutputQuantity))
            {
                var fertiFertiPlotDiagnosisManagerService = new FertiFertiPlotDiagnosisManagerService();

                var fertiDiagnosisBusinessResult = fertiFertiPlotDiagnosisManagerService.FertiPlotsDiagnosis(diagnoses,
                    diagnosisFilter);

                businessResult.Merge(fertiDiagnosisBusinessResult);
            }

            if (globalContainsEntity)
            {
                FertiDiagnosisBusinessResultGenerator.ConsolidateFertiPlotBusinessViolation(plotInfoLevels,
                    businessResult);
            }
        }
        #endregion PlotDiagnosis
        /// <summary>
        /// Runs the delegated FarmersResidueOrigin diagnosis and records each referenced plot at
        /// Info level in the caller's dictionary, which is modified in place. The delegated result
        /// is returned unmerged so that the caller can merge it.
        /// </summary>
        internal static BusinessResult CheckHarvestingDateFromHarvestYear(DiagnosisFilter diagnosisFilter,
            Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            var fertiPlotDiagnosisManagerService = new FertiPlotDiagnosisManagerService();
            var fertiDiagnosisBusinessResult = fertiPlotDiagnosisManagerService.PlotDiagnosis(
                DiagnosisKind.FarmersResidueOrigin, diagnosisFilter);
            foreach (var br in fertiDiagnosisBusinessResult.EntitiesRef)
            {
                FertiDiagnosisBusinessResultGenerator.AddWarningPlotInfoLevel(
                    (Guid)br.IdEntity["Id"], PlotInfoLevels.Info, warningPlotInfoLevels);
            }
            return fertiDiagnosisBusinessResult;
        }
    }
}
