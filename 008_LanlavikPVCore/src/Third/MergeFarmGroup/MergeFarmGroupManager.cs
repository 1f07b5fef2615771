/*
 * Merges one or more source farm groups into a destination farm group, one business concept at a
 * time. For each concept it loads the source entities, points each one at the destination, and
 * hands the list to a merger service. Merge is the only public entry point. It fills the static
 * state that the per-concept methods read and extend: _defaultFilterSettings,
 * _unMergeableFarmGroupIds, _entitiesRefIds and _waitService. Those methods therefore only work
 * after Merge has set that state up. Every concept except None and Plot runs in enum order. The
 * farm and plot merge then runs last, leaving out source groups that failed somewhere. Outcomes
 * collect in one BusinessResult and in a treatment report that is saved at the end, while a
 * progress dialog stays open for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Treatment;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Spotifarm;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.Leaf;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Spotifarm;
using Lanlavik.PV.Core.Parcels.Plot;
namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    using Action = Lanlavik.PV.Common.Action.Action;
    using Equipment = Lanlavik.PV.Common.Equipment.Equipment;
    using ExternalThird = Lanlavik.PV.Common.Third.ExternalThird.ExternalThird;
    using Farm = Lanlavik.PV.Common.Third.Farm.Farm;
    using FarmLabor = Lanlavik.PV.Common.Third.FarmLabor.FarmLabor;
    using FarmLaborTeam = Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam;

    /// <summary>
    /// Class managing merging farm groups
    /// </summary>
    public static class MergeFarmGroupManager
    {
        /// <summary>
        /// DefaultFilterSettings
        /// </summary>
        private static DefaultFilterSettings _defaultFilterSettings;
        /// <summary>
        /// WaitService
        /// </summary>
        private static IWaitService _waitService;
        /// <summary>
        /// Farm group ids source which can't be merged because linked farms
        /// can't be merged
        /// </summary>
        private static HashSet<Guid> _unMergeableFarmGroupIds;
        /// <summary>
        /// Ids of the entities referenced by the last failed merge
        /// </summary>
        private static HashSet<Guid> _entitiesRefIds;
        /// <summary>
        /// Merge farm group source to destination
        /// </summary>
        /// <param name="farmGroupIdsSource">Source ids</param>
        /// <param name="farmGroupIdDest">Destination id</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult Merge(HashSet<Guid> farmGroupIdsSource, Guid farmGroupIdDest)
        {
            // These argument checks run outside the try block, so the finally that closes the
            // progress dialog does not cover them.
            ParameterHelper.CheckNullParameter(farmGroupIdsSource, "farmGroupIdsSource");
            ParameterHelper.CheckNullParameter(farmGroupIdDest, "farmGroupIdDest");

            BusinessResult result = new BusinessResult();
            try
            {
                // The progress maximum is the number of enum values minus one. The loop below
                // advances it once for each concept it merges, which is every value except None
                // and Plot, and the later Plot merge does not advance it. Example: with N enum
                // values the loop makes N − 2 steps toward a maximum of N − 1.
                StartJauge(Enum.GetValues(typeof(MergeFarmGroupConcept)).Length - 1);

                // The report is tied to the authenticated user's domain and stamped with the local
                // start time. Comments are added to it throughout the run, and it is saved only
                // near the end, on both the success and the failure path.
                TreatmentReport report = TreatmentReportHelper.Create(PVContextManager.AuthenticatedUser.Domain.Id, "Fusion de groupes d'exploitations", EnumTreatmentType.FarmGroupMerge, DateTime.Now);
                // Writes the destination and source names into the report before any data changes,
                // so the report records the groups as they were selected.
                AddFarmGroupInReportComment(farmGroupIdsSource, farmGroupIdDest, report);

                BusinessResult settingsResult;
                // The settings built for the source groups become the shared filter that the
                // concept loaders read through the static field. The service receives a new list
                // copied from the set, and its own outcome comes back through settingsResult.
                _defaultFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.OverrideFarmGroupsDefaultFilterSettings(new List<Guid>(farmGroupIdsSource), null, out settingsResult);
                // Both adjustments are made on the shared object before any loader runs, so every
                // concept that uses _defaultFilterSettings sees them, and so does the copy made
                // for the farm merge. The delivery note, batch number and labor team loads build
                // their own filters from the farm group ids only and do not carry these values.
                _defaultFilterSettings.HarvestYearId = Guid.Empty;
                _defaultFilterSettings.DisplayOnlyVisibleInList = false;
                result.Merge(settingsResult);
                // Nothing has been changed at this point. The method returns without saving the
                // report created above, and the finally block still closes the progress dialog.
                if (!result.IsSuccess)
                {
                    return result;
                }
                //SpotiFarm Input supply to ''deleted'' nonetheless it will stay in database
                
                ServiceProviderHelper<IInputSpotifarmService>.Instance.Delete(farmGroupIdsSource.ToList());
                // Reset for each merge. The concept methods add the original farm group of every
                // entity their merger reported, and both the farm merge and the history step leave
                // these groups out.
                _unMergeableFarmGroupIds = new HashSet<Guid>();
                // Enum.GetValues yields the values sorted by their underlying numbers, so concepts
                // merge in that order. Each concept runs whatever happened to the earlier ones,
                // and every outcome is merged into result.
                foreach (MergeFarmGroupConcept mergeFarmGroupConcept in Enum.GetValues(typeof(MergeFarmGroupConcept)))
                {
                    switch (mergeFarmGroupConcept)
                    {
                        // None has no merge handler, and Plot is held back to run after this loop,
                        // once every concept that can refer to plots has been merged.
                        case MergeFarmGroupConcept.None:
                        case MergeFarmGroupConcept.Plot:
                            break;

                        default:
                            // Each call loads the source entities of one concept, moves them to
                            // the destination, and may add groups to _unMergeableFarmGroupIds and
                            // replace _entitiesRefIds.
                            BusinessResult mergeConceptResult = MergeConcept(mergeFarmGroupConcept, farmGroupIdDest);
                            result.Merge(mergeConceptResult);
                            // One OK or KO line per concept gives the report a per-concept
                            // outcome, even when the overall result fails.
                            string resultMergeConcept = mergeConceptResult.IsSuccess ? "OK" : "KO";
                            TreatmentReportHelper.AddComment(report, $"{mergeFarmGroupConcept.ToString()} merge result : {resultMergeConcept}");
                            // A concept method sets _entitiesRefIds only when its merger fails,
                            // holding the entity ids that merger reported. Each id is written to
                            // the report next to the concept name.
                            if (mergeConceptResult.HasViolations() && !_entitiesRefIds.IsNullOrEmpty())
                            {
                                foreach (Guid guid in _entitiesRefIds)
                                {
                                    TreatmentReportHelper.AddComment(report, $"Merge error on concept {mergeFarmGroupConcept.ToString()} - Id : {guid.ToString()}");
                                }
                            }
                            // Advances the dialog once per merged concept, whether that concept
                            // succeeded or not.
                            ProgressJauge();
                            break;
                    }
                }

                //Manage LandSpecification Consent On Merging
                ServiceProviderHelper<IInputSpecificationService>.Instance.ManageConsentOnMerging(farmGroupIdsSource, farmGroupIdDest);

                // Called for the source groups after all other concepts and consent handling, and
                // immediately before the farm and plot merge.
                ServiceProviderHelper<IInputPlotService>.Instance.LockPlotRecordWithSyncContext(farmGroupIdsSource);

                // Plot must be merged after other concepts which reference plot
                // because plot merge delete not merged no farm linked plots and other
                // merging can reference these plot
                BusinessResult resultPlot = MergeConcept(MergeFarmGroupConcept.Plot, farmGroupIdDest);

                // The farm merge outcome joins the same result, so a failing plot merge makes the
                // whole run fail and blocks the history rows.
                result.Merge(resultPlot);
                // History rows are written only when every concept, including the farm merge, has
                // succeeded so far.
                if (result.IsSuccess)
                {
                    // Sources listed in _unMergeableFarmGroupIds get no history row. The report id
                    // links each row to this run's treatment report.
                    IEnumerable<MergeFarmGroupHistory> mergeFarmGroupHistories = CreateMergeFarmGroupHistories(farmGroupIdsSource.Except(_unMergeableFarmGroupIds), farmGroupIdDest, report.Id);
                    result.Merge(ServiceProviderHelper<IMergeFarmGroupService>.Instance.AddMergeFarmGroupHistories(mergeFarmGroupHistories));
                }
                // Checked again because saving the history can itself fail after every concept
                // succeeded.
                if (result.IsSuccess)
                {
                    TreatmentReportHelper.AddComment(report, "FarmGroup merge succes !");
                    TreatmentReportHelper.EndReport(report, TreatmentState.Success, DateTime.Now);
                }
                else
                {
                    TreatmentReportHelper.AddComment(report, "FarmGroup merge fail !");
                    // Besides the fail line, the errors held in result are copied into the report
                    // before it is closed in the error state.
                    TreatmentReportHelper.AddErrorInComment(report, result);
                    TreatmentReportHelper.EndReport(report, TreatmentState.Error, DateTime.Now);
                    // The added error carries a count: the number of sources, minus the number of
                    // unmergeable groups, plus one. Example: 5 sources with 2 unmergeable groups
                    // give 5 − 2 + 1 = 4.
                    result.AddError(BusinessErrorKindsPV.Merge.NumberMerged, "{0}", farmGroupIdsSource.Count - _unMergeableFarmGroupIds.Count + 1);

                }

                // The report is wrapped in a parameters object for the save call. The list is
                // created here when the new object does not already provide one.
                TreatmentReportParameters parameters = new TreatmentReportParameters();
                if (parameters.TreatmentReports == null)
                {
                    parameters.TreatmentReports = new List<TreatmentReport>();
                }
                parameters.TreatmentReports.Add(report);
                // The report is saved on both the success and the failure path. The response is
                // disposed once its business result has been merged, so a save error also appears
                // in the returned result.
                using (StreamResponse response = ServiceProviderHelper<ITreatmentReportService>.Instance.Save(parameters))
                {
                    result.Merge(response.Br);
                }

                return result;
            }
            finally
            {
                // Runs on normal return, on the early return and on exceptions, so the dialog
                // opened by StartJauge is stopped if still active and the wait status is disabled.
                StopJauge();
            }
        }

        /// <summary>
        /// Merge un concept d'exploitation vers l'exploitation spécifiée
        /// </summary>
        /// <param name="concept">Concept à fusioner</param>
        /// <param name="farmGroupIdDest">Id de l'exploitation destinataire</param>
        /// <returns>Résultat métier</returns>
        private static BusinessResult MergeConcept(MergeFarmGroupConcept concept, Guid farmGroupIdDest)
        {
            ParameterHelper.CheckNullParameter(concept, "concept");
            ParameterHelper.CheckNullParameter(farmGroupIdDest, "farmGroupIdDest");

            BusinessResult result = new BusinessResult();
            // Each case forwards to one concept method, and Plot is routed to MergeFarmConcept. A
            // value with no case, such as None, returns the new result with nothing merged into
            // it.
            switch (concept)
            {
                case MergeFarmGroupConcept.Action:
                    result.Merge(MergeActionConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.Equipment:
                    result.Merge(MergeEquipmentConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.ExclusionCause:
                    result.Merge(MergeExclusionCauseConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.ExternalThird:
                    result.Merge(MergeExternalThirdConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.FarmLabor:
                    result.Merge(MergeFarmLaborConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.Fertilizer:
                    result.Merge(MergeFertilizerConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.Seed:
                    result.Merge(MergeSeedConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.OtherSupply:
                    result.Merge(MergeOtherSupplyConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.ReferencePoint:
                    result.Merge(MergeReferencePointConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.SecondaryObject:
                    result.Merge(MergeSecondaryObjectConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.SoilAnalysis:
                    result.Merge(MergeSoilAnalysisConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.LeafAnalysis:
                    result.Merge(MergeLeafAnalysisConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.IrrigationWaterAnalysis:
                    result.Merge(MergeIrrigationWaterAnalysisConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.Plot:
                    result.Merge(MergeFarmConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.FertilizerDeliveryNote:
                    result.Merge(MergeFertilizerDeliveryNoteConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.SupplyBatchNumber:
                    result.Merge(MergeSupplyBatchNumberConcept(farmGroupIdDest));
                    break;
                case MergeFarmGroupConcept.FarmLaborTeam:
                    result.Merge(MergeFarmLaborTeamConcept(farmGroupIdDest));
                    break;
            }
            return result;
        }

        /// <summary>
        /// Merge action linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeActionConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Loads the header level of the source groups' actions, including actions that are not
            // visible, at merge-source and source loading level. The load goes through the generic
            // loader on its synchronous path, under the action threshold.
            BusinessResult<List<Action>> sourceActionsResult = LoaderManager.Load<Action, ActionFilter>(LoadingType.Synchronous, ThresholdConcept.Action, new ActionFilter { ActionInfoLevel = ActionInfoLevels.Header, LoadOnlyVisibleActions = false, ActionFilterSettings = new ActionFilterSettings(), DefaultFilterSettings = _defaultFilterSettings, MergeLevel = MergeLevel.MergeSource, LoadingLevel = LoadingLevel.Source }, ServiceProviderHelper<IInputActionService>.Instance);
            result.Merge(sourceActionsResult);

            // Nothing is merged when the load failed or returned no action. In that case the
            // method leaves both static sets unchanged.
            if (result.IsSuccess && !sourceActionsResult.Value.IsNullOrEmpty())
            {
                // The deep copy keeps each action's original farm group, which the loop below
                // overwrites on the loaded list. The copy is read only if the merge fails, to map
                // failing actions back to their source group.
                List<Action> sourceActions = sourceActionsResult.Value.DeepCopy();

                foreach (Action action in sourceActionsResult.Value)
                {
                    //Set farm group on source actions
                    action.ActionDescription.FarmGroupId = farmGroupIdDest;
                }

                // The merger receives the reassigned actions with a filter that names only the
                // merge level and info level. The source filter settings are not passed again.
                BusinessResult mergeResult = MergerManager.Merge<Action, ActionFilter>(sourceActionsResult.Value, new ActionFilter
                {
                    MergeLevel = MergeLevel.MergeSource,
                    ActionInfoLevel = ActionInfoLevels.Header,
                }, ServiceProviderHelper<IInputActionService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    // Each entity reported by the merger exposes its key under "Id". These keys
                    // are cast to Guid and replace any set left by an earlier concept.
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Looks up each reported id in the copy taken before reassignment and takes
                    // that action's original farm group. Example: if the merger reports action X,
                    // whose copy shows group G2, then G2 joins the unmergeable set and is later
                    // left out of the farm merge and the history.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceActions.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.ActionDescription.FarmGroupId));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge equipment linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeEquipmentConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The same header info level is used for both the load and the merge filter.
            EquipmentInfoLevels infoLevels = EquipmentInfoLevels.Header;

            // Merge farmgroup repartitions
            var farmGroupIds = new HashSet<Guid>(_defaultFilterSettings.FarmGroupIds);
            // The repartition merge receives the source groups plus the destination. The set keeps
            // the destination only once if it is also a source.
            farmGroupIds.Add(farmGroupIdDest);
            // Repartitions are merged before any equipment is loaded, and the load below then
            // searches by farm group repartitions. A failure here returns before any equipment is
            // loaded or changed.
            BusinessResult equipmentRepartitionResult = ServiceProviderHelper<IEquipmentRepartitionService>.Instance.MergeFarmgroupRepartitions(farmGroupIds);
            result.Merge(equipmentRepartitionResult);
            if (!result.IsSuccess)
            {
                return result;
            }

            BusinessResult<List<Equipment>> sourceEquipmentsResult = LoaderManager.Load<Equipment, EquipmentFilter>(LoadingType.Synchronous, ThresholdConcept.Equipment, new EquipmentFilter
            {
                EquipmentMode = EquipmentMode.SearchByFarmGroupIdsRepartitions,
                DefaultFilterSettings = _defaultFilterSettings,
                EquipmentInfoLevels = infoLevels,
                RespectThreshold = true,
                MergeLevel = MergeLevel.MergeSource,
            }, ServiceProviderHelper<IInputEquipmentService>.Instance);
            result.Merge(sourceEquipmentsResult);
            if (result.IsSuccess && !sourceEquipmentsResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each equipment's original nullable farm group for the failure
                // mapping below.
                List<Equipment> sourceEquipments = sourceEquipmentsResult.Value.DeepCopy();

                foreach (Equipment equipment in sourceEquipmentsResult.Value)
                {
                    //Set farm group on source equipments
                    equipment.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<Equipment, EquipmentFilter>(sourceEquipmentsResult.Value, new EquipmentFilter
                {
                    MergeLevel = MergeLevel.MergeSource,
                    EquipmentInfoLevels = infoLevels,
                }, ServiceProviderHelper<IInputEquipmentService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Reported equipment whose original farm group is null is skipped, so only
                    // actual group ids reach the unmergeable set.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceEquipments.Where(copy => _entitiesRefIds.Contains(copy.Id) && copy.FarmGroupId.HasValue).Select(fg => fg.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge exclusion cause linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeExclusionCauseConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Loads the source exclusion causes through the shared settings at source loading
            // level, under the exclusion cause threshold.
            BusinessResult<List<ExclusionCause>> sourceExclusionCausesResult = LoaderManager.Load<ExclusionCause, ExclusionCauseFilter>(LoadingType.Synchronous, ThresholdConcept.ExclusionCause, new ExclusionCauseFilter { DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true, MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputExclusionCauseService>.Instance);
            result.Merge(sourceExclusionCausesResult);

            if (result.IsSuccess && !sourceExclusionCausesResult.Value.IsNullOrEmpty())
            {
                // Copy-then-reassign works as in MergeActionConcept: the copy holds each cause's
                // original farm group for the failure mapping.
                List<ExclusionCause> sourceExclusionCauses = sourceExclusionCausesResult.Value.DeepCopy();

                foreach (ExclusionCause exclusionCause in sourceExclusionCausesResult.Value)
                {
                    //Set farm group on source exclusion causes
                    exclusionCause.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<ExclusionCause, ExclusionCauseFilter>(sourceExclusionCausesResult.Value, new ExclusionCauseFilter { MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputExclusionCauseService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // FarmGroupId is non-nullable here, so the original group is taken straight
                    // from the matching copy.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceExclusionCauses.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.FarmGroupId));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge external third linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeExternalThirdConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The Jacket level and the default-filter-settings search mode are used for both the
            // load and the merge filter.
            ExternalThirdInfoLevels infoLevels = ExternalThirdInfoLevels.Jacket;
            BusinessResult<List<ExternalThird>> sourceExternalThirdsResult = LoaderManager.Load<ExternalThird, ExternalThirdFilter>(LoadingType.Synchronous, ThresholdConcept.ExternalThird, new ExternalThirdFilter
            {
                ExternalThirdInfoLevel = infoLevels,
                Mode = ExternalThirdMode.SearchByDefaultFilterSettings,
                MergeLevel = MergeLevel.MergeSource,
                DefaultFilterSettings = _defaultFilterSettings,
                LoadingLevel = LoadingLevel.Source,
                RespectThreshold = true
            }, ServiceProviderHelper<IInputExternalThirdService>.Instance);
            result.Merge(sourceExternalThirdsResult);

            if (result.IsSuccess && !sourceExternalThirdsResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each description's original farm group, which can be null for
                // external thirds.
                List<ExternalThird> sourceExternalThirds = sourceExternalThirdsResult.Value.DeepCopy();

                foreach (ExternalThird externalThird in sourceExternalThirdsResult.Value)
                {
                    //Set farm group on source external thirds
                    externalThird.Description.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<ExternalThird, ExternalThirdFilter>(sourceExternalThirdsResult.Value, new ExternalThirdFilter { MergeLevel = MergeLevel.MergeSource, ExternalThirdInfoLevel = infoLevels, Mode = ExternalThirdMode.SearchByDefaultFilterSettings }, ServiceProviderHelper<IInputExternalThirdService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Only copies whose description has a farm group add to the set. A reported
                    // external third with no group is listed in _entitiesRefIds but adds no group.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceExternalThirds.Where(copy => _entitiesRefIds.Contains(copy.Id) && copy.Description.FarmGroupId.HasValue).Select(fg => fg.Description.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge farm labor linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeFarmLaborConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The Supplier info level is used for both the load and the merge filter.
            FarmLaborInfoLevels infoLevels = FarmLaborInfoLevels.Supplier;
            BusinessResult<List<FarmLabor>> sourceFarmLaborsResult = LoaderManager.Load<FarmLabor, FarmLaborFilter>(LoadingType.Synchronous, ThresholdConcept.FarmLabor, new FarmLaborFilter { MergeLevel = MergeLevel.MergeSource, FarmLaborInfoLevels = infoLevels, DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputFarmLaborService>.Instance);
            result.Merge(sourceFarmLaborsResult);

            if (result.IsSuccess && !sourceFarmLaborsResult.Value.IsNullOrEmpty())
            {
                // The copy keeps the original description farm group that the loop below
                // overwrites.
                List<FarmLabor> sourceFarmLabors = sourceFarmLaborsResult.Value.DeepCopy();

                foreach (FarmLabor farmLabor in sourceFarmLaborsResult.Value)
                {
                    //Set farm group on source farm labors
                    farmLabor.Description.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<FarmLabor, FarmLaborFilter>(sourceFarmLaborsResult.Value, new FarmLaborFilter { MergeLevel = MergeLevel.MergeSource, FarmLaborInfoLevels = infoLevels }, ServiceProviderHelper<IInputFarmLaborService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // The original group comes from each copy's description and needs no null
                    // check.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceFarmLabors.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.Description.FarmGroupId));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge fertilizer linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeFertilizerConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            FertilizerInfoLevels infoLevels = FertilizerInfoLevels.Description_Supplier;
            // Only fertilizers of the MergeAllow data kinds are loaded, with an empty fertilizer
            // filter settings object next to the shared default settings.
            BusinessResult<List<Fertilizer>> sourceFertilizersResult = LoaderManager.Load<Fertilizer, FertilizerFilter>(LoadingType.Synchronous, ThresholdConcept.Fertilizer, new FertilizerFilter { MergeLevel = MergeLevel.MergeSource, FertilizerInfoLevels = infoLevels, FilterInfoLevels = FilterInfoLevels.Fertilizer, FertilizerDataKinds = SupplyDataKinds.MergeAllow, FertilizerFilterSettings = new FertilizerFilterSettings(), DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputFertilizerService>.Instance);
            result.Merge(sourceFertilizersResult);

            if (result.IsSuccess && !sourceFertilizersResult.Value.IsNullOrEmpty())
            {
                // The copy keeps the original nullable description farm group for the failure
                // mapping.
                List<Fertilizer> sourceFertilizers = sourceFertilizersResult.Value.DeepCopy();

                foreach (Fertilizer fertilizer in sourceFertilizersResult.Value)
                {
                    //Set farm group on source fertilizers
                    fertilizer.Description.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<Fertilizer, FertilizerFilter>(sourceFertilizersResult.Value, new FertilizerFilter { MergeLevel = MergeLevel.MergeSource, FertilizerInfoLevels = infoLevels }, ServiceProviderHelper<IInputFertilizerService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Reads Value on each matched copy's nullable farm group. A reported
                    // fertilizer with no farm group would throw InvalidOperationException here.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceFertilizers.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.Description.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge seed linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeSeedConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Seeds are loaded with an empty seed filter settings object and the shared default
            // settings.
            BusinessResult<List<Seed>> sourceSeedsResult = LoaderManager.Load<Seed, SeedFilter>(LoadingType.Synchronous, ThresholdConcept.Seed, new SeedFilter { SeedFilterSettings = new SeedFilterSettings(), DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true, MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputSeedService>.Instance);
            result.Merge(sourceSeedsResult);

            if (result.IsSuccess && !sourceSeedsResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each seed's original farm group for the failure mapping.
                List<Seed> sourceSeeds = sourceSeedsResult.Value.DeepCopy();

                foreach (Seed seed in sourceSeedsResult.Value)
                {
                    //Set farm group on source seeds
                    seed.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<Seed, SeedFilter>(sourceSeedsResult.Value, new SeedFilter { MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputSeedService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // As with fertilizers, Value is read on the nullable farm group of each
                    // matched copy.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceSeeds.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge other supply linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeOtherSupplyConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            OtherSupplyInfoLevels infoLevels = OtherSupplyInfoLevels.Description_Supplier;
            // The load asks for the warning test and uses the DontSearchOnSourceDataAndComments
            // data kind with an empty filter settings object. The merge filter reuses only the
            // info level.
            BusinessResult<List<OtherSupply>> sourceOtherSuppliesResult = LoaderManager.Load<OtherSupply, OtherSupplyFilter>(LoadingType.Synchronous, ThresholdConcept.OtherSupply, new OtherSupplyFilter { MergeLevel = MergeLevel.MergeSource, InfoLevels = infoLevels, FilterInfoLevels = FilterInfoLevels.OtherSupply, DataKinds = DataKinds.DontSearchOnSourceDataAndComments, OtherFilterSettings = new OtherSupplyFilterSettings(), IsWarningTestNeeded = true, DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputOtherSupplyService>.Instance);
            result.Merge(sourceOtherSuppliesResult);

            if (result.IsSuccess && !sourceOtherSuppliesResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each description's original farm group for the failure mapping.
                List<OtherSupply> sourceOtherSupplies = sourceOtherSuppliesResult.Value.DeepCopy();

                foreach (OtherSupply otherSupply in sourceOtherSuppliesResult.Value)
                {
                    //Set farm group on source other supplies
                    otherSupply.OtherSupplyDescription.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<OtherSupply, OtherSupplyFilter>(sourceOtherSuppliesResult.Value, new OtherSupplyFilter { MergeLevel = MergeLevel.MergeSource, InfoLevels = infoLevels }, ServiceProviderHelper<IInputOtherSupplyService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Value is read on the nullable farm group of each matched copy.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceOtherSupplies.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.OtherSupplyDescription.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge reference point linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeReferencePointConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Reference points are loaded at source loading level with the shared settings, under
            // their own threshold.
            BusinessResult<List<ReferencePoint>> sourceReferencePointsResult = LoaderManager.Load<ReferencePoint, ReferencePointFilter>(LoadingType.Synchronous, ThresholdConcept.ReferencePoint, new ReferencePointFilter { MergeLevel = MergeLevel.MergeSource, DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputReferencePointService>.Instance);
            result.Merge(sourceReferencePointsResult);

            if (result.IsSuccess && !sourceReferencePointsResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each point's original farm group.
                List<ReferencePoint> sourceReferencePoints = sourceReferencePointsResult.Value.DeepCopy();

                foreach (ReferencePoint referencePoint in sourceReferencePointsResult.Value)
                {
                    //Set farm group on source reference points
                    referencePoint.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<ReferencePoint, ReferencePointFilter>(sourceReferencePointsResult.Value, new ReferencePointFilter { MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputReferencePointService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // The original farm group is non-nullable and is taken straight from the copy.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceReferencePoints.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.FarmGroupId));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge secondary object linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeSecondaryObjectConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The load sets the right link level to Plot. The merge filter carries only the merge
            // level.
            BusinessResult<List<SecondaryObject>> sourceSecondaryObjectsResult = LoaderManager.Load<SecondaryObject, SecondaryObjectFilter>(LoadingType.Synchronous, ThresholdConcept.SecondaryObject, new SecondaryObjectFilter { MergeLevel = MergeLevel.MergeSource, SheetRightLinkLevel = RightLinkLevel.Plot, DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputSecondaryObjectService>.Instance);
            result.Merge(sourceSecondaryObjectsResult);

            if (result.IsSuccess && !sourceSecondaryObjectsResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each object's original nullable farm group.
                List<SecondaryObject> sourceSecondaryObjects = sourceSecondaryObjectsResult.Value.DeepCopy();

                foreach (SecondaryObject secondaryObject in sourceSecondaryObjectsResult.Value)
                {
                    //Set farm group on source secondary objects
                    secondaryObject.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<SecondaryObject, SecondaryObjectFilter>(sourceSecondaryObjectsResult.Value, new SecondaryObjectFilter { MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputSecondaryObjectService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Value is read on the nullable farm group of each matched copy.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceSecondaryObjects.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge irrigation water analysis linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeIrrigationWaterAnalysisConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The load filter holds only the shared settings, with no merge level, loading level
            // or threshold flag, unlike most other concepts.
            BusinessResult<List<IrrigationWaterAnalysis>> sourceIrrigationWaterAnalysesResult = LoaderManager.Load<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter>(LoadingType.Synchronous, ThresholdConcept.IrrigationWaterAnalysis, new IrrigationWaterAnalysisFilter { DefaultFilterSettings = _defaultFilterSettings }, ServiceProviderHelper<IInputIrrigationWaterAnalysisService>.Instance);
            result.Merge(sourceIrrigationWaterAnalysesResult);

            if (result.IsSuccess && !sourceIrrigationWaterAnalysesResult.Value.IsNullOrEmpty())
            {
                // Instead of a deep copy, a map from analysis id to original farm group is built
                // before reassignment. Add throws ArgumentException if the load returned the same
                // id twice.
                Dictionary<Guid, Guid> farmGroupByIds = new Dictionary<Guid, Guid>();
                foreach (IrrigationWaterAnalysis irrigationWaterAnalysis in sourceIrrigationWaterAnalysesResult.Value)
                {
                    farmGroupByIds.Add(irrigationWaterAnalysis.Id, irrigationWaterAnalysis.Description.FarmGroupId);
                }
                foreach (IrrigationWaterAnalysis irrigationWaterAnalysis in sourceIrrigationWaterAnalysesResult.Value)
                {
                    //Set farm group on source irrigation water analyses
                    irrigationWaterAnalysis.Description.FarmGroupId = farmGroupIdDest;
                }

                // The merger receives a default filter with no properties set.
                BusinessResult mergeResult = MergerManager.Merge<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter>(sourceIrrigationWaterAnalysesResult.Value, new IrrigationWaterAnalysisFilter(), ServiceProviderHelper<IInputIrrigationWaterAnalysisService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());

                    // Each reported id is looked up in the map, so an id the load did not return
                    // would throw KeyNotFoundException. Distinct then UnionWith adds each original
                    // group once. Example: analyses A1 and A2 of group G1, both reported, add G1 a
                    // single time.
                    _unMergeableFarmGroupIds.UnionWith(_entitiesRefIds.Select(analysisId => farmGroupByIds[analysisId]).Distinct());
                }
            }
            return result;
        }

        /// <summary>
        /// Merge leaf analysis linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeLeafAnalysisConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Like irrigation water analyses, leaf analyses are loaded with only the shared
            // settings in the filter.
            BusinessResult<List<LeafAnalysis>> sourceLeafAnalysisResult = LoaderManager.Load<LeafAnalysis, LeafAnalysisFilter>(LoadingType.Synchronous, ThresholdConcept.LeafAnalysis, new LeafAnalysisFilter { DefaultFilterSettings = _defaultFilterSettings }, ServiceProviderHelper<IInputLeafAnalysisService>.Instance);
            result.Merge(sourceLeafAnalysisResult);

            if (result.IsSuccess && !sourceLeafAnalysisResult.Value.IsNullOrEmpty())
            {
                // The id-to-original-group map replaces the deep copy. Duplicate ids from the load
                // would make Add throw.
                Dictionary<Guid, Guid> farmGroupByIds = new Dictionary<Guid, Guid>();
                foreach (LeafAnalysis leafAnalysis in sourceLeafAnalysisResult.Value)
                {
                    farmGroupByIds.Add(leafAnalysis.Id, leafAnalysis.Description.FarmGroupId);
                }
                foreach (LeafAnalysis leafAnalysis in sourceLeafAnalysisResult.Value)
                {
                    //Set farm group on source leaf analyses
                    leafAnalysis.Description.FarmGroupId = farmGroupIdDest;
                }

                // The merger receives a default leaf analysis filter.
                BusinessResult mergeResult = MergerManager.Merge<LeafAnalysis, LeafAnalysisFilter>(sourceLeafAnalysisResult.Value, new LeafAnalysisFilter(), ServiceProviderHelper<IInputLeafAnalysisService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());

                    // Reported ids must all be keys of the map. Each original group is added once.
                    _unMergeableFarmGroupIds.UnionWith(_entitiesRefIds.Select(guid => farmGroupByIds[guid]).Distinct());
                }
            }
            return result;
        }

        /// <summary>
        /// Merge soil analysis linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeSoilAnalysisConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The SoilAnalysis info level applies to the load only. The merge filter carries just
            // the merge level.
            SoilAnalysisInfoLevels soilAnalysisInfoLevels = SoilAnalysisInfoLevels.SoilAnalysis;
            BusinessResult<List<SoilAnalysis>> sourceSoilAnalysesResult = LoaderManager.Load<SoilAnalysis, SoilAnalysisFilter>(LoadingType.Synchronous, ThresholdConcept.SoilAnalysis, new SoilAnalysisFilter { MergeLevel = MergeLevel.MergeSource, SoilAnalysisInfoLevels = soilAnalysisInfoLevels, DefaultFilterSettings = _defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputSoilAnalysisService>.Instance);
            result.Merge(sourceSoilAnalysesResult);

            if (result.IsSuccess && !sourceSoilAnalysesResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each description's original farm group for the failure mapping.
                List<SoilAnalysis> sourceSoilAnalyses = sourceSoilAnalysesResult.Value.DeepCopy();

                foreach (SoilAnalysis soilAnalysis in sourceSoilAnalysesResult.Value)
                {
                    //Set farm group on source soil analyses
                    soilAnalysis.Description.FarmGroupId = farmGroupIdDest;
                }

                BusinessResult mergeResult = MergerManager.Merge<SoilAnalysis, SoilAnalysisFilter>(sourceSoilAnalysesResult.Value, new SoilAnalysisFilter { MergeLevel = MergeLevel.MergeSource }, ServiceProviderHelper<IInputSoilAnalysisService>.Instance);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // The original group is non-nullable and is read from each matched copy's
                    // description.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceSoilAnalyses.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.Description.FarmGroupId));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge farm linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeFarmConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();            

            // Works on a copy of the shared settings, so removing groups here does not change
            // _defaultFilterSettings.
            DefaultFilterSettings defaultFilterSettings = _defaultFilterSettings.DeepCopy();
            // Groups that failed in any earlier concept are dropped from the farm load. Example:
            // sources G1, G2 and G3 with G2 unmergeable load only the farms of G1 and G3, so G2's
            // farms are neither loaded nor merged.
            defaultFilterSettings.FarmGroupIds = _defaultFilterSettings.FarmGroupIds.Except(_unMergeableFarmGroupIds).ToList();

            // Farms are loaded at plot info level, so the merge below handles their plots as well.
            BusinessResult<List<Farm>> sourceFarmsResult = LoaderManager.Load<Farm, FarmFilter>(LoadingType.Synchronous, ThresholdConcept.Farm, new FarmFilter { FarmInfoLevels = FarmInfoLevels.Plot, MergeLevel = MergeLevel.MergeSource, DefaultFilterSettings = defaultFilterSettings, LoadingLevel = LoadingLevel.Source, RespectThreshold = true }, ServiceProviderHelper<IInputFarmService>.Instance);
            result.Merge(sourceFarmsResult);

            if (result.IsSuccess && !sourceFarmsResult.Value.IsNullOrEmpty())
            {
                // Farms are not reassigned in memory. The destination group travels in the merge
                // filter's FarmGroupId instead.
                BusinessResult mergeResult = MergerManager.Merge<Farm, FarmFilter>(sourceFarmsResult.Value, new FarmFilter { MergeLevel = MergeLevel.MergeSource, FarmInfoLevels = FarmInfoLevels.Plot, FarmGroupId = farmGroupIdDest }, ServiceProviderHelper<IInputFarmService>.Instance);
                result.Merge(mergeResult);

                if (!result.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    _unMergeableFarmGroupIds.UnionWith(_entitiesRefIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge fertilizer delivery note linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeFertilizerDeliveryNoteConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Loaded straight through the service rather than the generic loader. The new settings
            // set only the source farm group ids, and its other properties keep the new object's
            // defaults instead of the shared object's values.
            BusinessResult<FertilizerDeliveryNoteCollection> sourceFertilizerDeliveryNotesResult = ServiceProviderHelper<IInputFertilizerDeliveryNoteService>.Instance.LoadFertilizerDeliveryNotes(new FertilizerDeliveryNoteFilter
            {
                DefaultFilterSettings = new DefaultFilterSettings
                {
                    FarmGroupIds = _defaultFilterSettings.FarmGroupIds
                },
                FertilizerDeliveryNoteInfoLevels = FertilizerDeliveryNoteInfoLevels.Label_User_Supplier_Diffusion
            });
            result.Merge(sourceFertilizerDeliveryNotesResult);

            if (result.IsSuccess && !sourceFertilizerDeliveryNotesResult.Value.IsNullOrEmpty())
            {
                // The copy keeps each note's original nullable farm group.
                FertilizerDeliveryNoteCollection sourceFertilizerDeliveryNotes = sourceFertilizerDeliveryNotesResult.Value.DeepCopy();

                foreach (FertilizerDeliveryNote fertilizerDeliveryNote in sourceFertilizerDeliveryNotesResult.Value)
                {
                    //Set farm group on source fertilizer delivery notes
                    fertilizerDeliveryNote.FarmGroupId = farmGroupIdDest;
                }

                // The merge goes through the service's MergeData, with only the merge level in the
                // filter.
                BusinessResult mergeResult = ServiceProviderHelper<IInputFertilizerDeliveryNoteService>.Instance.MergeData(sourceFertilizerDeliveryNotesResult.Value, new FertilizerDeliveryNoteFilter { MergeLevel = MergeLevel.MergeSource });
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // Only matched copies that have a farm group add to the set.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceFertilizerDeliveryNotes.Where(copy => _entitiesRefIds.Contains(copy.Id) && copy.FarmGroupId.HasValue).Select(fg => fg.FarmGroupId.Value));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge supply batch number linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeSupplyBatchNumberConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // Loaded through the service with new settings that set only the source farm group
            // ids.
            BusinessResult<List<SupplyBatchNumber>> sourceSupplyBatchNumberResult = ServiceProviderHelper<IInputSupplyBatchNumberService>.Instance.Load(new SupplyBatchNumberFilter
            {
                DefaultFilterSettings = new DefaultFilterSettings
                {
                    FarmGroupIds = _defaultFilterSettings.FarmGroupIds
                }
            });
            result.Merge(sourceSupplyBatchNumberResult);

            if (result.IsSuccess && !sourceSupplyBatchNumberResult.Value.IsNullOrEmpty())
            {
                // Cloned through SupplyBatchNumberHelper rather than DeepCopy, keeping the
                // original farm groups for the failure mapping.
                List<SupplyBatchNumber> sourceSupplyBatchNumbers = SupplyBatchNumberHelper.Clone(sourceSupplyBatchNumberResult.Value);

                foreach (SupplyBatchNumber supplyBatchNumber in sourceSupplyBatchNumberResult.Value)
                {
                    //Set farm group on source supply batch number
                    supplyBatchNumber.FarmGroupId = farmGroupIdDest;
                }

                // The service merges the reassigned list without any filter.
                BusinessResult mergeResult = ServiceProviderHelper<IInputSupplyBatchNumberService>.Instance.Merge(sourceSupplyBatchNumberResult.Value);
                result.Merge(mergeResult);

                if (!mergeResult.IsSuccess)
                {
                    _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
                    // The original group is non-nullable and is taken from each matched clone.
                    HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceSupplyBatchNumbers.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.FarmGroupId));
                    _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Merge farm labor team linked to farm group to the specified farm group
        /// </summary>
        /// <param name="farmGroupIdDest">Destination group id</param>
        /// <returns>Result</returns>
        private static BusinessResult MergeFarmLaborTeamConcept(Guid farmGroupIdDest)
        {
            BusinessResult result = new BusinessResult();

            // The service loads teams for a set built from the source farm group ids alone.
            BusinessResult<FarmLaborTeamCollection> sourceFarmLaborTeamResult = ServiceProviderHelper<IFarmLaborTeamService>.Instance.Load(new HashSet<Guid>(_defaultFilterSettings.FarmGroupIds));
            result.Merge(sourceFarmLaborTeamResult);

            // A failed or empty load returns before any change and leaves both static sets
            // unchanged.
            if (!result.IsSuccess || sourceFarmLaborTeamResult.Value.IsNullOrEmpty())
            {
                return result;
            }

            // The clone keeps each team's original farm group for the failure mapping.
            FarmLaborTeamCollection sourceFarmLaborTeams = sourceFarmLaborTeamResult.Value.Clone();

            foreach (FarmLaborTeam farmLaborTeam in sourceFarmLaborTeamResult.Value)
            {
                //Set farm group on source farm labor team
                farmLaborTeam.FarmGroupId = farmGroupIdDest;
            }

            // The service merges the reassigned teams without any filter.
            BusinessResult mergeResult = ServiceProviderHelper<IFarmLaborTeamService>.Instance.Merge(sourceFarmLaborTeamResult.Value);
            result.Merge(mergeResult);

            // On success the method returns without touching the static sets.
            if (mergeResult.IsSuccess)
            {
                return result;
            }
            _entitiesRefIds = new HashSet<Guid>(mergeResult.EntitiesRef.Select(item => item.IdEntity["Id"]).Cast<Guid>());
            // Reported team ids are matched against the clone to collect their original groups.
            HashSet<Guid> unMergeableFarmGroupIds = new HashSet<Guid>(sourceFarmLaborTeams.Where(copy => _entitiesRefIds.Contains(copy.Id)).Select(fg => fg.FarmGroupId));
            _unMergeableFarmGroupIds.UnionWith(unMergeableFarmGroupIds);

            return result;
        }

        /// <summary>
        /// Start jauge
        /// </summary>
        /// <param name="maxStep">MaxStep of the jauge</param>
        private static void StartJauge(int maxStep)
        {
            // A new WaitService is created on each call and stored in the field, so ProgressJauge
            // and StopJauge reach the same instance.
            _waitService = new WaitService();

            // Wait status is enabled before the dialog starts. StopJauge disables it again.
            Wait.EnableWaitStatus();
            string label = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.MergeLabel");
            // Starts the dialog in progress mode with maxStep steps. The same resource text is
            // passed for both text arguments.
            _waitService.Start(WaitDialogMode.Progress, WaitOptions.None, maxStep, label, label);
        }

        /// <summary>
        /// Stops Jauge
        /// </summary>
        private static void StopJauge()
        {
            // Stops the dialog only if it is still active, but always disables the wait status,
            // pairing the enable in StartJauge.
            if (_waitService.Active)
            {
                _waitService.Stop();
            }
            Wait.DisableWaitStatus();
        }

        /// <summary>
        /// Progress jauge
        /// </summary>
        private static void ProgressJauge()
        {
            // One step per call. Merge calls it once for each concept in its loop.
            _waitService.ProgressOne();
        }

        /// <summary>
        /// Add farm group label in report comment
        /// </summary>
        /// <param name="selectedFarmGroupIds">HashSet array of the farm group ids which are selected </param>
        /// <param name="destinationFarmGroupId">Id of the destination farm group</param>
        /// <param name="report">Report where we write</param>
        private static void AddFarmGroupInReportComment(HashSet<Guid> selectedFarmGroupIds, Guid destinationFarmGroupId, TreatmentReport report)
        {
            BusinessResult result;

            string destinationFarmLabel = String.Empty;
            int auxiliaryIndex = 0;
            string auxiliaryFarmLabel = String.Empty;

            // Loads every farm group at source loading level as a lookup list. If the load fails
            // the method adds nothing, and the failure is not passed to the caller.
            LookupFarmGroupCollection farmGroupLooklist = ServiceProviderHelper<ILoadThirdService>.Instance.LoadFarmGroups(new LookupFarmGroupFilter() { LoadingLevel = LoadingLevel.Source }, out result);
            if (result.IsSuccess)
            {
                // When the destination is set, its name must appear in the lookup list: First
                // throws InvalidOperationException otherwise.
                if (!GuidHelper.IsNullOrEmpty(destinationFarmGroupId))
                {
                    destinationFarmLabel = farmGroupLooklist.First(item => item.Id == destinationFarmGroupId).Name;

                    TreatmentReportHelper.AddComment(report, $"Destination Farm Group : {destinationFarmLabel} - {destinationFarmGroupId}");

                    // Removing the destination from the local list keeps it out of the selected
                    // listing if the source set also contains it.
                    farmGroupLooklist.Remove(farmGroupLooklist.First(item => item.Id == destinationFarmGroupId));
                }

                if (selectedFarmGroupIds != null)
                {
                    foreach (Guid farmGroupId in selectedFarmGroupIds)
                    {
                        // Source ids missing from the lookup list are skipped silently and do not
                        // use up a number.
                        if (farmGroupLooklist.Any(item => item.Id == farmGroupId))
                        {
                            auxiliaryFarmLabel = farmGroupLooklist.First(item => item.Id == farmGroupId).Name;
                            auxiliaryIndex++;

                            // Invariant culture keeps the number formatting independent of the
                            // user's culture settings.
                            TreatmentReportHelper.AddComment(report, string.Format(CultureInfo.InvariantCulture, "Selected Farm Group {0} : {1} - {2}", auxiliaryIndex, auxiliaryFarmLabel, farmGroupId.ToString()));
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Create a collection of farm group merging histories
        /// </summary>
        /// <param name="sourceFarmGroupIds">Collection of farm group id to merge</param>
        /// <param name="destinationFarmGroupId">Farm group id where merge</param>
        /// <param name="treatmentReportId">Id of the treatment report of the merge</param>
        /// <returns>Collection of <see cref="MergeFarmGroupHistory"/></returns>
        private static List<MergeFarmGroupHistory> CreateMergeFarmGroupHistories(IEnumerable<Guid> sourceFarmGroupIds, Guid destinationFarmGroupId, Guid? treatmentReportId)
        {
            var mergeFarmGroupHistories = new List<MergeFarmGroupHistory>();
            // One merge id is shared by every row of this call, tying the rows to a single merge,
            // while each row still gets its own id.
            var mergeId = Guid.NewGuid();
            // The sequence passed by Merge is evaluated here, once. No sources give an empty list.
            // Example: three sources yield three rows with the same MergeId, destination and
            // report id.
            foreach (Guid sourceFarmGroupId in sourceFarmGroupIds)
            {
                mergeFarmGroupHistories.Add(new MergeFarmGroupHistory()
                {
                    Id = Guid.NewGuid(),
                    MergeId = mergeId,
                    SourceFarmGroupId = sourceFarmGroupId,
                    DestinationFarmGroupId = destinationFarmGroupId,
                    TreatmentReportId = treatmentReportId
                }
                );
            }
            return mergeFarmGroupHistories;
        }
    }
}
