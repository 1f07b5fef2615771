/*
 * Moves action entities between the web store and mobile devices in both directions. LoadData
 * reads actions for the web-to-pocket direction. It marks them as coming from the phone and fills
 * in default weather data. It then applies merges that depend on the device kind, and flags the
 * actions that need a fertilizer calculation. UpdateData takes changes uploaded by a device and
 * removes any that are conflicted, or records them when conflicts are replayed. It drops actions
 * whose harvests do not match their plots' species, then writes the rest either as PC-format rows
 * or as compressed serialized packages. Both entry points first set the static
 * SyncSqlQueryService.CurrentSyncContext, which MergeSiexInfos later reads and briefly changes.
 */
using System.IO;
using System.Collections;
using Lanlavik.Data;
using static Lanlavik.Progiciel.Data.Connect;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Sync PC format service for general actions.
    /// </summary>
    public class SyncPCFormatActionService : SyncServiceBase, ISyncPCFormatActionService
    {
        #region Methods

        /// <summary>
        /// Loads the Pocket and Web data.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// The sync context.
        /// </returns>
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Rejects a null context before the cast below reads its Parameters.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // This is a direct cast, so any Parameters value that is not a DeviceSyncFilter throws
            // here. Its DeviceSyncKind decides every device-specific branch further down.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

            SyncPCFormatService service = new SyncPCFormatService();

            // The out values start as null collections and a new result, so they are assigned on
            // every path; the load call below overwrites the three collections.
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            // Set before any loading so the query layer, and MergeSiexInfos later on, work against
            // this sync's context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Reads the actions keyed by Id for the web-to-pocket direction and splits them into
            // added, updated and deleted sets; the discarded out value is not used.
            businessResult.Merge(service.GetEntitiesFromPCFormat<Common.Action.Action, Guid>(
                EntityKind.ActionAgro,
                deviceSyncFilter,
                PCFormatNode.FarmXMLExecuteSavedLastYearCaseN42,
                ThresholdConcept.Action,
                action => action.Id,
                SyncMobilityDirection.WebToPocket,
                PCFormatActionProperty.None,
                out _,
                out addedEntities,
                out updatedEntities,
                out deletedEntityIds));

            // Add Isiwin siex infos
            if (addedEntities != null)
            {
                // Every added action gets Phone as its last modification origin, which reads
                // ActionDescription on each item.
                SetLastUserModificationOrigin(addedEntities.Cast<Common.Action.Action>(), ActionOrigins.Phone);
                foreach (Common.Action.Action addedAction in addedEntities)
                {
                    // A missing weather block, or one whose id is empty, is replaced with the
                    // rule's defaults so every added action carries an ActionWeather.
                    if (addedAction.ActionWeather is null || GuidHelper.IsNullOrEmpty(addedAction.ActionWeather.Id))
                    {
                        addedAction.ActionWeather = ActionRule.InitializeActionWeatherDefaultValues();
                    }
                }

                if (deviceSyncFilter.DeviceSyncKind == DeviceSyncKind.Siex)
                {
                    // Copies cuaderno, efficiency, supply and harvest details from each added
                    // action's origin action; the 'as' cast passes null when the sequence is not a
                    // List.
                    businessResult.Merge(MergeSiexInfos(addedEntities as List<Common.Action.Action>));
                }

                if (deviceSyncFilter.DeviceSyncKind == DeviceSyncKind.Siex)
                {
                    // Zeroes piece-work quantities on added actions whose operation does not have
                    // piece-work payment enabled.
                    businessResult.Merge(ResetPieceWorkQuantities(addedEntities as List<Common.Action.Action>));
                }
            }

            if (updatedEntities != null)
            {
                // Updated actions get the same Phone origin stamp as added ones.
                SetLastUserModificationOrigin(updatedEntities.Cast<Common.Action.Action>(), ActionOrigins.Phone);
                if (deviceSyncFilter.DeviceSyncKind == DeviceSyncKind.Siex)
                {
                    // For Siex devices two merges run in this order over the same list, and both
                    // results are added to businessResult.
                    businessResult.Merge(SyncSmartPhoneMergeService.MergeActionSpainOrSiex(updatedEntities as List<Common.Action.Action>));
                    businessResult.Merge(SyncSmartPhoneMergeService.MergeAction(updatedEntities as List<Common.Action.Action>));
                }
                else if (deviceSyncFilter.DeviceSyncKind == DeviceSyncKind.Bellatro360) // Link with BELLATRO360
                {
                    // The Bellatro360 merge returns a list of actions that replaces
                    // updatedEntities only while the overall result is still successful.
                    BusinessResult<List<Common.Action.Action>> brMergeAction = SyncBellatro360MergeService.MergeAction(updatedEntities as List<Common.Action.Action>);
                    businessResult.Merge(brMergeAction);

                    if (businessResult.IsSuccess)
                    {
                        updatedEntities = brMergeAction.Value;
                    }
                }

                if (deviceSyncFilter.DeviceSyncKind == DeviceSyncKind.Siex)
                {
                    // The piece-work reset runs after the merges, so it works on the merged
                    // updated actions.
                    businessResult.Merge(ResetPieceWorkQuantities(updatedEntities as List<Common.Action.Action>));
                }
            }

            // After any error the method returns null instead of the context, while the out
            // collections keep whatever was loaded.
            if (!businessResult.IsSuccess)
            {
                return null;
            }

            // Union joins the added and updated actions, removing duplicates by the Action type's
            // equality. The rule then returns the actions that need a fertilizer calculation.
            BusinessResult<ActionCollection> brFertiCalcAction = ActionRule.CheckFertiCalcNeed(new ActionCollection(addedEntities.Cast<Common.Action.Action>().Union(updatedEntities.Cast<Common.Action.Action>())));
            businessResult.Merge(brFertiCalcAction);

            if (!businessResult.IsSuccess)
            {
                return null;
            }

            // Each flagged action adds a warning rather than an error, so the sync still succeeds
            // and returns the context.
            foreach (Common.Action.Action? fcaction in brFertiCalcAction.Value)
            {
                businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForAction, "Core.Action.Message.FertiCalcNeededWarning", fcaction.Id);
            }

            return syncContext;
        }

        /// <summary>
        /// Sets the last user modification origin.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="value">The value.</param>
        private static void SetLastUserModificationOrigin(IEnumerable<Common.Action.Action> items, ActionOrigins value)
        {
            // Changes the items in place. Cast on reference types yields the same instances, so
            // the caller's collection sees the new origin.
            foreach (Common.Action.Action item in items)
            {
                item.ActionDescription.LastUserModificationOrigin = value;
            }
        }

        /// <summary>
        /// Updates the data.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="switchedEntityIds">The switched entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// The update data result.
        /// </returns>
        /// <exception cref="InvalidOperationException">Thrown in case of technical error.</exception>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All four inputs must be non-null; empty collections are accepted and simply give
            // zero counts.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new();

            // The inputs are copied into lists so that conflicted or rejected entries can be
            // removed without touching the caller's collections.
            List<Common.Action.Action> addedActions = new(addedEntities.Cast<Common.Action.Action>());
            List<Common.Action.Action> updatedActions = new(updatedEntities.Cast<Common.Action.Action>());
            // Stays empty except on the Bellatro360 path, which fills it with stubs that carry
            // only an id.
            List<Common.Action.Action> deletedActions = new();
            List<Guid> deletedActionIds = new(deletedEntityIds.Cast<Guid>());
            PCFormatFromEntityParameters pcFormatFromEntityParameters = new();
            SyncPCFormatService syncPCFormatService = new();
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            businessResult = new BusinessResult();

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Marks the service context as called by a device; it is set back to Unspecified just
            // before the final return.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Device;

            // When conflicted data is replayed, every incoming id is recorded as conflicted for
            // this device history and nothing is filtered. Otherwise, ids recorded earlier are
            // removed from all three sets.
            if (syncContext.IsUpdatingConflictedData)
            {
                // The collection expression passes the added, updated and deleted id sequences
                // together so that they form one list.
                List<Guid> allEntityIds = SyncPCFormatRule.GetEntityIds(
                [
                    addedActions.Select(x => x.Id),
                    updatedActions.Select(x => x.Id),
                    deletedActionIds,
                ]);

                businessResult.Merge(syncPCFormatService.AddConflictedEntityIds(deviceSyncFilter.SyncDeviceHistoryId, SyncConcept.Action, allEntityIds));
            }
            else
            {
                BusinessResult<List<Guid>> conflictedEntityidsBR = syncPCFormatService.GetConflictedEntityIds(deviceSyncFilter.SyncDeviceHistoryId, SyncConcept.Action);
                // Ids are removed only when the lookup succeeds and returns at least one id. For
                // example, if action A is updated and listed as conflicted, it is removed and does
                // not count in UpdatedEntitiesCount.
                if (conflictedEntityidsBR.IsSuccess && conflictedEntityidsBR.Value is not null && conflictedEntityidsBR.Value.Any())
                {
                    addedActions.RemoveAll(x => conflictedEntityidsBR.Value.Contains(x.Id));
                    updatedActions.RemoveAll(x => conflictedEntityidsBR.Value.Contains(x.Id));
                    deletedActionIds.RemoveAll(x => conflictedEntityidsBR.Value.Contains(x));
                }

                // A failed lookup is still merged, and the check below then stops the upload.
                businessResult.Merge(conflictedEntityidsBR);
            }

            // On error the returned result has no counts and no ids to delete.
            if (!businessResult.IsSuccess)
            {
                return updateDataResult;
            }

            // Checks that the harvests match the species of the action plots.
            if (!syncContext.IsUpdatingConflictedData)
            {
                // Conflict replays skip this check. Added and updated actions are checked together
                // in one pass.
                BusinessResult<HashSet<Guid>> brRemoveActionIds = CheckActions(addedActions.Concat(updatedActions));
                businessResult.Merge(brRemoveActionIds);
                if (!businessResult.IsSuccess)
                {
                    return updateDataResult;
                }

                // Rejected actions leave both upload lists and go back to the caller as
                // EntityIdsToDelete, which is set only when there is at least one.
                if (brRemoveActionIds.Value.Any())
                {
                    addedActions.RemoveAll(item => brRemoveActionIds.Value.Contains(item.Id));
                    updatedActions.RemoveAll(item => brRemoveActionIds.Value.Contains(item.Id));
                    updateDataResult.EntityIdsToDelete = brRemoveActionIds.Value;
                }
            }

            // This parameter object is shared by the Bellatro360 path, which changes only
            // SyncStatus between its writes; the Siex path does not use it.
            pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatFromEntityParameters.EntityKind = EntityKind.ActionAgro;
            pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FarmXMLExecuteSavedLastYearCaseN42;
            pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.PocketToWeb;
            pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

            // Only the Bellatro360 and Siex device kinds reach a writer.
            switch (deviceSyncFilter.DeviceSyncKind)
            {
                case DeviceSyncKind.Bellatro360:
                    UpdateDataForBellatro360(businessResult, addedActions, updatedActions, deletedActions, deletedActionIds, pcFormatFromEntityParameters, syncPCFormatService);
                    break;
                case DeviceSyncKind.Siex:
                    UpdateDataForSmart(businessResult, addedActions, updatedActions, deletedActionIds, deviceSyncFilter);
                    break;
                default:
                    // Only BELLATRO360 and SIEX devices are supported for upload, and any other kind
                    // throws.
                    throw new InvalidOperationException();
            }

            // The counts come from the lists after conflict and species filtering. For example, 5
            // added actions with one conflicted and one rejected give AddedEntitiesCount 3.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedActions.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedActionIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedActions.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unspecified;

            return updateDataResult;
        }

        /// <summary>
        /// Checks the actions.
        /// CropIndicator sync script need FLNODFH_FAR_ACTCUL_REC, FLNODFV_FAR_ACTCUL_REC elements to be substituted.
        /// FullHarvest owner shoud be done in analysis page (but hdens et mate need to be 0 and farmer force to false).
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <returns>The action to remove and the possibly corrected actions.</returns>
        private static BusinessResult<HashSet<Guid>> CheckActions(IEnumerable<Common.Action.Action> actions)
        {
            // The result's Value stays unset until both lookups succeed, so an early return
            // carries only the errors.
            BusinessResult<HashSet<Guid>> br = new();

            //// Load plots
            LoadParcelsService loadParcelsService = new();
            // Loads every plot referenced by any action at general level with RespectThreshold
            // off; the HashSet removes repeated plot ids.
            LookupPlotFilter plotFilter = new();
            plotFilter.LoadingLevel = LoadingLevel.General;
            plotFilter.IdsToLoad = new HashSet<Guid>(actions.SelectMany(action => action.ActionPlots).Select(plot => plot.PlotId));
            plotFilter.RespectThreshold = false;
            LookupPlotCollection lookupPlots = loadParcelsService.LoadPlots(plotFilter, out BusinessResult businessResultLookupPlots);
            br.Merge(businessResultLookupPlots);

            if (!br.IsSuccess)
            {
                return br;
            }

            // Harvest ids are the ProdFactId of each ActionHarvest. The query is deferred and only
            // runs when the HashSet below is built.
            IEnumerable<Guid> lookupHarvestIds = actions.SelectMany(item => item.ActionHarvests).Select(item => item.ProdFactId);

            //// Load harvests
            LoadHarvestService loadHarvestService = new();
            LookupHarvestFilter lookupHarvestFilter = new();
            lookupHarvestFilter.LoadingLevel = LoadingLevel.General;
            lookupHarvestFilter.IdsToLoad = new HashSet<Guid>(lookupHarvestIds);

            BusinessResult<List<LookupHarvest>> brHarvests = loadHarvestService.LoadHarvests(lookupHarvestFilter);
            br.Merge(brHarvests);

            if (!br.IsSuccess)
            {
                return br;
            }

            // Starts with an empty set, so a successful check with no mismatches returns no ids to
            // remove.
            br.Value = new HashSet<Guid>();

            foreach (Common.Action.Action action in actions)
            {
                foreach (ActionHarvest harvest in action.ActionHarvests)
                {
                    LookupHarvest? lh = brHarvests.Value.FirstOrDefault(x => x.Id == harvest.ProdFactId);
                    // An action is rejected when a harvest is found in the lookup but none of that
                    // action's loaded plots has the harvest's botanical species. For example, a
                    // harvest of species S1 on plots of species S2 and S3 rejects the action. A
                    // harvest missing from the lookup is ignored, and the set keeps the id once
                    // even if several harvests fail.
                    if (lh is not null && lookupPlots.FirstOrDefault(x => action.ActionPlots.Select(item => item.PlotId).Contains(x.PlotId) && x.BotanicalSpeciesId == lh.BotanicalSpeciesId) is null)
                    {
                        // Harvest species is not the same as the plot species => remove the action.
                        br.Value.Add(action.Id);
                    }
                }
            }

            // Each rejected action gets a sync message attached through the shared result. The
            // loop stops at the first failure, and the ids are returned whether or not they got a
            // message.
            foreach (Guid actionId in br.Value)
            {
                // First always finds a match, because every id in the set came from an action in
                // the same sequence.
                new SyncActionRuleService().AddBusinessSyncMessage(
                                                actions.First(x => x.Id == actionId),
                                                new SyncActionMessageParameters
                                                {
                                                    MessageId = "Core.Action.Message.GenericActionSyncMessage",
                                                    IsOperationShowing = true,
                                                    ErrorKind = BusinessErrorKindsPV.Sync.ActionRef.HarvestAndPlotsInconsistency,
                                                    ActionParts = ActionParts.None,
                                                },
                                                businessResult: br);

                if (!br.IsSuccess)
                {
                    break;
                }
            }

            return br;
        }

        /// <summary>
        /// Updates the data when device is BELLATRO360.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        /// <param name="addedActions">The added actions.</param>
        /// <param name="updatedActions">The updated actions.</param>
        /// <param name="deletedActions">The deleted actions.</param>
        /// <param name="deletedActionIds">The deleted action IDs.</param>
        /// <param name="pcFormatFromEntityParameters">The PC format from entity parameters.</param>
        /// <param name="syncPCFormatService">The synchronize PC format service.</param>
        private static void UpdateDataForBellatro360(
            BusinessResult businessResult,
            List<Common.Action.Action> addedActions,
            List<Common.Action.Action> updatedActions,
            List<Common.Action.Action> deletedActions,
            List<Guid> deletedActionIds,
            PCFormatFromEntityParameters pcFormatFromEntityParameters,
            SyncPCFormatService syncPCFormatService)
        {
            // Deletions are written as Action stubs that carry only the id, with the Deleted
            // status.
            if (deletedActionIds.Any())
            {
                foreach (Guid id in deletedActionIds)
                {
                    deletedActions.Add(new Common.Action.Action() { Id = id });
                }

                // Writes run as deleted, then added, then updated. SyncStatus on the shared
                // parameters must be set just before each call. Errors pile up in businessResult
                // without stopping the later writes.
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedActions));
            }

            if (addedActions.Any())
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedActions));
            }

            if (updatedActions.Any())
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, updatedActions));
            }
        }

        /// <summary>
        /// Updates the data for smart phone.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        /// <param name="addedActions">The added actions.</param>
        /// <param name="updatedActions">The updated actions.</param>
        /// <param name="deletedActionIds">The deleted action IDs.</param>
        /// <param name="deviceSyncFilter">The device synchronize filter.</param>
        private static void UpdateDataForSmart(
            BusinessResult businessResult,
            List<Common.Action.Action> addedActions,
            List<Common.Action.Action> updatedActions,
            List<Guid> deletedActionIds,
            DeviceSyncFilter deviceSyncFilter)
        {
            // The converter takes all three sets and, after Convert, exposes one JSON collection
            // per intervention concept.
            SyncActionConverter syncActionConverter = new();
            syncActionConverter.AddedActions.AddRange(addedActions);
            syncActionConverter.UpdatedActions.AddRange(updatedActions);
            syncActionConverter.DeletedActionIds.AddRange(deletedActionIds);

            syncActionConverter.Convert();

            // The serializer is chosen from the device kind.
            ISyncSerializer deviceSerializer = new SyncDeviceSerializerSelector { DeviceSyncKind = deviceSyncFilter.DeviceSyncKind }.Select();

            // Each of the twelve concepts is serialized, compressed and stored as its own package
            // under the device history id. A failure is merged but does not stop the later
            // concepts.
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventions, SmartphoneConcepts.Interventions, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionPlots, SmartphoneConcepts.InterventionPlots, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionEquipments, SmartphoneConcepts.InterventionEquipments, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionPlotEquipments, SmartphoneConcepts.InterventionPlotEquipments, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionLabours, SmartphoneConcepts.InterventionLabours, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionPlotLabours, SmartphoneConcepts.InterventionPlotLabours, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionSupplies, SmartphoneConcepts.InterventionSupplies, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionPlotSupplies, SmartphoneConcepts.InterventionPlotSupplies, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionHarvests, SmartphoneConcepts.InterventionHarvests, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionPlotHarvests, SmartphoneConcepts.InterventionPlotHarvests, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionPlotHarvestMovements, SmartphoneConcepts.InterventionPlotHarvestMovements, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
            SerializeAndAddJsonOut(syncActionConverter.JsonInterventionDocuments, SmartphoneConcepts.InterventionDocuments, deviceSerializer, deviceSyncFilter.SyncDeviceHistoryId, businessResult);
        }

        /// <summary>
        /// Serialize data and add json.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="concept">The concept.</param>
        /// <param name="serializer">The serializer.</param>
        /// <param name="syncDeviceHistoryId">The synchronize device history ID.</param>
        /// <param name="br">The business result.</param>
        private static void SerializeAndAddJsonOut(object data, string concept, ISyncSerializer serializer, Guid syncDeviceHistoryId, BusinessResult br)
        {
            using MemoryStream ms = new MemoryStream();
            // The stream position is reset to 0 after serializing, so compression reads the bytes
            // from the start.
            serializer.Serialize(data, ms);
            ms.Position = 0;

            using MemoryStream mz = new(GZipHelper.Compress(ms));
            using StreamResponse sr = SyncDeviceHistoryStreamingService.AddJsonOutWithPackageNumberAutoIncrement(syncDeviceHistoryId, concept, mz);
            // The streaming call's result, including any error, is added to the caller's result;
            // the using declarations dispose the response and both streams when the method
            // returns.
            br.Merge(sr.Br);
        }

        /// <summary>
        /// Resets the piece work Quantities, if needed.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <returns>business result.</returns>
        public static BusinessResult ResetPieceWorkQuantities(List<Common.Action.Action> actions)
        {
            // A null or empty list returns a new result and changes nothing.
            BusinessResult br = new();

            if (actions != null && actions.Any())
            {
                // Only actions with at least one third are considered.
                IEnumerable<Common.Action.Action> actionsWithThird = actions.Where(item => item.ActionThirds != null && item.ActionThirds.Any());
                if (actionsWithThird != null && actionsWithThird.Any())
                {
                    foreach (Common.Action.Action? item in actionsWithThird)
                    {
                        // Checks whether piece-work payment is enabled for the action's farm
                        // group, harvest year and operation; errors from the check go into br.
                        // When it is not enabled, every support quantity under every third is set
                        // to zero, so 12.5 becomes 0.
                        if (!OperationPriceDalService.HasPieceWorkPaymentEnable(item.ActionDescription.FarmGroupId, item.ActionDescription.HarvestYearId, item.ActionDescription.OperationId, null, br))
                        {
                            foreach (ActionThird? item2 in item.ActionThirds)
                            {
                                foreach (ActionSupportThird? item3 in item2.ActionSupportProdFacts)
                                {
                                    item3.PieceWorkQuantity = 0m;
                                }
                            }
                        }
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Merges the SIEX infos.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <returns>business result.</returns>
        private static BusinessResult MergeSiexInfos(List<Common.Action.Action> actions)
        {
            BusinessResult br = new();

            // A null or empty list returns a successful result and changes nothing.
            if (EnumerableHelper.IsNullOrEmpty(actions))
            {
                return br;
            }

            // Maps each action id to its OriginId; ToDictionary throws ArgumentException if two
            // actions share an id.
            Dictionary<Guid, Guid> actionDic = actions.ToDictionary(item => item.Id, item => item.ActionDescription.OriginId);

            // LoadingMode is switched to Local only for this load and restored right after, so the
            // sync's later queries use the original mode.
            LoadingMode loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Local;
            // Loads the origin actions, named by the dictionary values, with description, cuaderno
            // and supply information at detailed level; errors go into br.
            ActionCollection actionsWithDependencies = new ActionDalService().LoadActionsWithDependencies(
                actionDic.Values.ToList(),
                LoadingLevel.Detailed,
                ActionInfoLevels.None | ActionInfoLevels.Description | ActionInfoLevels.Cuaderno | ActionInfoLevels.Supplies,
                new ActionFilter { FilterInfoLevels = FilterInfoLevels.None, UnitConversionMode = UnitConversionMode.Standard },
                null,
                br);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;

            if (!br.IsSuccess)
            {
                return br;
            }

            foreach (Guid actionId in actionDic.Keys)
            {
                // Finds the origin action for this action; an action whose origin was not loaded
                // is left unchanged.
                Common.Action.Action? referenceAction = actionsWithDependencies.FirstOrDefault(i => Equals(actionDic[actionId], i.Id));

                if (referenceAction is not null)
                {
                    Common.Action.Action currentAction = actions.First(i => Equals(actionId, i.Id));

                    // A clone of the origin's CuadernoAction replaces the incoming one, and the
                    // efficiency id is copied over.
                    currentAction.CuadernoAction = referenceAction.CuadernoAction.Clone();
                    currentAction.ActionDescription.EfficiencyId = referenceAction.ActionDescription.EfficiencyId;

                    foreach (ActionSupply actionSupply in currentAction.ActionSupplies)
                    {
                        // Supplies are matched by ProdFactId, and the first matching origin supply
                        // provides the fertilizer, waste, sludge, producer and treatment fields.
                        // Supplies with no match keep their own values.
                        ActionSupply? actionOrigin = referenceAction.ActionSupplies.FirstOrDefault(item => item.ProdFactId.Equals(actionSupply.ProdFactId));
                        if (actionOrigin is not null)
                        {
                            actionSupply.FertilizerApplicationMethodId = actionOrigin.FertilizerApplicationMethodId;
                            actionSupply.R10Waste = actionOrigin.R10Waste;
                            actionSupply.SludgeApplication = actionOrigin.SludgeApplication;
                            actionSupply.ProducerId = actionOrigin.ProducerId;
                            actionSupply.TreatmentOriginId = actionOrigin.TreatmentOriginId;
                            actionSupply.TreatmentDate = actionOrigin.TreatmentDate;
                            actionSupply.EffluentTreatmentId = actionOrigin.EffluentTreatmentId;
                        }
                    }

                    // Harvest information is merged after the supplies, using the same origin
                    // action.
                    SyncSmartPhoneMergeService.MergeHarvestSiexInfo(currentAction, referenceAction);
                }
            }

            return br;
        }
        #endregion
    }
}
