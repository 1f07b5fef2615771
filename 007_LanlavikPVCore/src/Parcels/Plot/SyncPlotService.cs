/*
 * Synchronizes plots between the server and devices. LoadData reads plots changed on the server in
 * up to three passes (added, updated, deleted), and which passes run depends on the last entity
 * ids held in the sync context. UpdateData takes the plots a device sent and runs them through an
 * ordered chain of checks. Each check can move a plot from being added to being updated, send the
 * server copy back to the device, or tell the device to delete it. Plots that survive are then
 * written. Both entry points first publish the context through the static
 * SyncSqlQueryService.CurrentSyncContext, and they switch its LoadingMode to LinkedData only
 * around linked-data steps. The static helpers fill device-only fields (geolocation point, region
 * code) or build SQL fragments for the change-tracking queries.
 */
namespace Lanlavik.PV.Core.Parcels.Plot;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Sync;

/// <summary>
/// Sync service for plots: overrides the two SyncServiceBase entry points and adds static SQL
/// builders that work on the change-tracking temp table.
/// </summary>
public class SyncPlotService : SyncServiceBase, ISyncPlotService
{
    /// <summary>
    /// Runs one DAL load per kind of change. All three loads use the same filter and info levels
    /// and differ only in the SyncAction set on the shared context. The update and delete passes
    /// are skipped once an earlier pass has put an error into businessResult. A pass that does not
    /// run leaves its out parameter as the empty collection created below.
    /// </summary>
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities,
       out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, "syncContext");

        PlotDalService dalService = new PlotDalService();

        var plotBR = new BusinessResult<PlotCollection>();
        PlotCollection deletedPlots = null;

        // The out parameters are set to empty collections up front, so callers never get null even
        // when no pass runs.
        addedEntities = new PlotCollection();
        updatedEntities = new PlotCollection();
        deletedEntityIds = new List<Guid>();

        businessResult = new BusinessResult();

        // Loads at the technical info level and converts units for the client. SyncFilter is the
        // caller's own parameters object, so device-specific filtering reaches the DAL through it.
        var filter = new PlotFilter
        {
            FilterInfoLevels = FilterInfoLevels._3_Technical,
            SyncFilter = syncContext.Parameters,
            UnitConversionMode = Common.List.Unit.UnitConversionMode.LoadingToClient
        };

        PlotInfoLevels infoLevels = syncContext.Parameters.PlotInfoLevels;

        // The static context must be set before any Load. The passes below read the Last*EntityId
        // values from it and set SyncAction on it.
        SyncSqlQueryService.CurrentSyncContext = syncContext;

        if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
        {
            // The filter is the same in all three passes, so this SyncAction value is what makes
            // the load return added rather than updated or deleted plots.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Adding;
            filter.LoadingLevel = LoadingLevel.Level4;

            plotBR.Value = new PlotCollection();
            // Each pass opens its own connection and disposes it when the load finishes.
            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                dalService.Load(filter, infoLevels, plotBR.Value, connect, plotBR);
            }
            // plotBR.Value gets a fresh collection at the start of every pass, so this reference
            // stays with the added plots and is not overwritten by later passes.
            addedEntities = plotBR.Value;

            // Merging here makes a failed load stop the update and delete passes through their
            // IsSuccess test.
            businessResult.Merge(plotBR);

            // Copies the last added id from the static context back into the returned context.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // Passes plotBR, whose Value is the same collection as addedEntities, so the batched
            // geolocation lookup and the per-plot loop cover the same plots.
            FixDeviceSpecificPlotData(syncContext, addedEntities, businessResult, plotBR);
        }

        // Same pattern as the add pass, run only if nothing has failed so far.
        if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
        {
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updating;
            filter.LoadingLevel = LoadingLevel.Level4;

            plotBR.Value = new PlotCollection();
            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                dalService.Load(filter, infoLevels, plotBR.Value, connect, plotBR);
            }
            updatedEntities = plotBR.Value;

            businessResult.Merge(plotBR);

            syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;

            FixDeviceSpecificPlotData(syncContext, updatedEntities, businessResult, plotBR);
        }

        // The delete pass loads full plots but returns only their ids.
        if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
        {
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleting;
            filter.LoadingLevel = LoadingLevel.Level4;

            plotBR.Value = new PlotCollection();
            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                dalService.Load(filter, infoLevels, plotBR.Value, connect, plotBR);
            }
            deletedPlots = plotBR.Value;
            businessResult.Merge(plotBR);
            // Select is deferred, so the ids are produced from deletedPlots only when the caller
            // enumerates them.
            deletedEntityIds = deletedPlots.Select(item => item.Id);
            syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
        }

        return syncContext;
    }

    /// <summary>
    /// Fills fields that only device sync needs: a decimal X/Y geolocation point and the region
    /// level-2 code of the plot's city. It does nothing unless the parameters are a
    /// DeviceSyncFilter and the collection has at least one plot. It reads map object ids from
    /// plotsBR.Value but changes the plots enumerated from entities, so callers pass the same
    /// collection for both.
    /// </summary>
    static void FixDeviceSpecificPlotData(SyncContext syncContext, IEnumerable entities,
        BusinessResult businessResult, BusinessResult<PlotCollection> plotsBR)
    {
        if (syncContext.Parameters is DeviceSyncFilter && plotsBR.Value != null && plotsBR.Value.Any())
        {
            // One batched lookup for all map object ids of the batch. The result is indexed by map
            // object id in the loop below.
            var geolocationBr = MapObjectDalService.GetGeolocationPoints(plotsBR.Value.Select(item => item.MapObjectId).ToList(), null);
            businessResult.Merge(geolocationBr);

            foreach (Plot plot in entities)
            {
                // Plots without a map object keep their existing GeolocationPoint.
                if (!plot.MapObjectId.IsNullOrEmpty())
                {
                    // The point coordinates are converted to decimal to fit PlotGeolocationPoint.
                    var point = geolocationBr.Value[plot.MapObjectId];
                    plot.GeolocationPoint = new PlotGeolocationPoint
                    {
                        X = (decimal)point.X,
                        Y = (decimal)point.Y
                    };
                }

                // CityId is stored as a string and parsed into a Guid here. Each plot with a city
                // triggers its own city load in GetRegionLevel2.
                if (!string.IsNullOrEmpty(plot.PlotDescription.CityId))
                {
                    plot.PlotDescription.RegionLevel2Code = GetRegionLevel2(new Guid(plot.PlotDescription.CityId), businessResult);
                }
            }
        }
    }

    /// <summary>
    /// Applies plots sent by a device. Working lists: plotsToAdd and plotsToUpdate hold what will
    /// be written; plotsToCheck is their union, used by the per-plot checks; plotIdsToDelete holds
    /// server-side deletions; plotsToNotify holds plots sent back to the device;
    /// plotIdsToDeleteSyncAdd holds ids the device must drop; plotFilter.SyncFilter.IdsToLoad holds
    /// rejected updates to reload from the database. Every check removes a rejected plot from the
    /// lists it was in. Each early return gives back the empty result, with the reason left in
    /// businessResult.
    /// </summary>
    public override UpdateDataResult UpdateData(SyncContext syncContext,
        IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds,
        Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, "syncContext");
        ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
        ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
        ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

        businessResult = new BusinessResult();

        var existingPlotBR = new BusinessResult();

        var updateDataReturn = new UpdateDataResult();

        // Copies the inputs into new lists so the RemoveAll calls below act on these lists. The
        // original addedEntities and updatedEntities are enumerated again near the end and still
        // contain the plots rejected in between.
        var plotsToAdd = new PlotCollection(addedEntities.Cast<Plot>().ToList());
        var plotsToUpdate = new PlotCollection(updatedEntities.Cast<Plot>().ToList());
        List<Guid> plotIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();

        var plotsToNotify = new PlotCollection();
        var plotIdsToDeleteSyncAdd = new List<Guid>();

        // Built before added plots are moved into the update list, so a plot that moves from add
        // to update stays in plotsToCheck exactly once.
        var plotsToCheck = new PlotCollection(plotsToAdd.Union(plotsToUpdate));

        PlotInfoLevels infoLevels = syncContext.Parameters.PlotInfoLevels;

        // IdsToLoad starts empty and collects the ids of updated plots whose server copy must be
        // returned. The same filter is later reused for deletion, the reload and UpdatePlots.
        var plotFilter = new PlotFilter
        {
            FilterInfoLevels = FilterInfoLevels._3_Technical,
            SyncFilter = new SyncFilter
            {
                IdsToLoad = new List<Guid>(),
                PlotInfoLevels = infoLevels
            },
            DefaultFilterSettings = new DefaultFilterSettings(),
            UnitConversionMode = Common.List.Unit.UnitConversionMode.LoadingToClient
        };

        var commonRuleService = new CommonRuleService();
        var plotRuleService = new PlotRuleService();
        var syncPlotRuleService = new PlotRuleService();
        var plotDalService = new PlotDalService();

        List<Guid> existingPlotIds = null;

        SyncSqlQueryService.CurrentSyncContext = syncContext;

        // Marks the caller as sync for the rule and DAL calls that follow. It is set back to
        // Unknown after the writes.
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

        // Gestion des cultures enherbées (pour reconstitution éventuelle par le serveur du code couvert pour les subtituées)
        HashSet<Guid> plotsToIgnoreSubsituted = PlotRuleService.GetExistingUndersownPlotIds(plotsToAdd, businessResult);

        // Suppression des parcelles existantes
        if (!businessResult.HasViolations())
        {
            // Ids of undersown plots that already exist for plots being added join the server
            // deletions, so those plots are removed before the batch is written.
            plotIdsToDelete.AddRange(plotsToIgnoreSubsituted);
        }

        if (businessResult.IsSuccess && plotIdsToDelete.Any())
        {
            existingPlotBR = new BusinessResult();
            // Keeps only ids that really exist in PV.Plot. The count reported at the end is the
            // size of this filtered list.
            plotIdsToDelete = commonRuleService.GetExistingIds(plotIdsToDelete, "PV.Plot", "Id", null, existingPlotBR);
            businessResult.Merge(existingPlotBR);

            if (businessResult.IsSuccess)
            {
                // LoadingMode and FilterInfoLevels are switched to linked data for the delete and
                // restored right after, because plotFilter and the static context are used again
                // in normal mode below.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = Common.Sync.LoadingMode.LinkedData;
                var filterInfoLevelsBack = plotFilter.FilterInfoLevels;
                plotFilter.FilterInfoLevels = FilterInfoLevels._11_LinkedData;

                existingPlotBR = new BusinessResult();

                PlotDalService.DeletePlots(plotFilter, new HashSet<Guid>(plotIdsToDelete), DeleteKinds.LinkedData, null, existingPlotBR);
                businessResult.Merge(existingPlotBR);

                plotFilter.FilterInfoLevels = filterInfoLevelsBack;

                SyncSqlQueryService.CurrentSyncContext.LoadingMode = Common.Sync.LoadingMode.Normal;
            }
        }

        // Plots sent as new but already on the server become updates. Example: A and B sent as
        // added, and A already exists, so A moves to plotsToUpdate and plotsToAdd keeps only B.
        List<Guid> addedPlotIds = plotsToAdd.Select(item => item.Id).ToList();
        if (addedPlotIds.Any())
        {
            existingPlotBR = new BusinessResult();
            existingPlotIds = commonRuleService.GetExistingIds(addedPlotIds, "PV.Plot", "Id", null, existingPlotBR);
            businessResult.Merge(existingPlotBR);
            if (businessResult.IsSuccess)
            {
                if (existingPlotIds != null && existingPlotIds.Any())
                {
                    plotsToUpdate.AddRange(plotsToAdd.Where(item => existingPlotIds.Contains(item.Id)));
                    plotsToAdd.RemoveAll(item => existingPlotIds.Contains(item.Id));
                }
            }
            else
            {
                return updateDataReturn;
            }
        }

        // check plot linked data
        plotRuleService.CheckLinkedData(new PlotCollection(plotsToCheck.Cast<Plot>()),
            existingPlotBR);

        if (existingPlotBR == null || !existingPlotBR.IsSuccess)
        {
            return updateDataReturn;
        }

        // Each warning identifies its plot through EntityRefKey["Id"]. A rejected new plot is
        // deleted on the device; a rejected update is reloaded from the server and sent back.
        if (existingPlotBR.AllWarnings() != null && existingPlotBR.AllWarnings().Any())
        {
            foreach (BusinessViolation violation in existingPlotBR.AllWarnings())
            {
                var plotId = (Guid)violation.EntityRefKey["Id"];

                if (plotsToAdd != null && plotsToAdd.Any())
                {
                    if (plotsToAdd.Select(item => item.Id).Contains(plotId))
                    {
                        plotIdsToDeleteSyncAdd.Add(plotId);
                        plotsToAdd.RemoveAll(item => item.Id == plotId);
                        plotsToCheck.RemoveAll(item => item.Id == plotId);
                    }
                }

                if (plotsToUpdate != null && plotsToUpdate.Any())
                {
                    if (plotsToUpdate.Select(item => item.Id).Contains(plotId))
                    {
                        plotFilter.SyncFilter.IdsToLoad.Add(plotId);
                        plotsToUpdate.RemoveAll(item => item.Id == plotId);
                        plotsToCheck.RemoveAll(item => item.Id == plotId);
                    }
                }
            }
        }

        // Only now are the linked-data results, warnings included, merged into the overall result.
        businessResult.Merge(existingPlotBR);

        existingPlotBR = new BusinessResult();
        // Finds updates for plots the server no longer has. Those plots are dropped from the
        // update and the device is told to delete them, each with a DeletedModified message.
        var unexistingPlotIds = commonRuleService.GetUnexistingIds(plotsToUpdate.Select(item => item.Id).ToList(), "PV.Plot",
            "Id", null, existingPlotBR);
        businessResult.Merge(existingPlotBR);

        if (businessResult.IsSuccess)
        {
            if (unexistingPlotIds != null && unexistingPlotIds.Any())
            {
                plotIdsToDeleteSyncAdd.AddRange(plotsToUpdate.Where(item => unexistingPlotIds.Contains(item.Id)).
                    Select(item => item.Id));

                foreach (Plot plotUnexisting in plotsToUpdate.Where(item => unexistingPlotIds.Contains(item.Id)))
                {
                    syncPlotRuleService.SyncPlotRuleService.AddBusinessSyncMessage(plotUnexisting, new SyncPlotMessageParameters
                    {
                        MessageId = "Core.Parcels.Plot.Message.DeletedModifiedSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                    }, businessResult: businessResult);
                }

                plotsToUpdate.RemoveAll(item => unexistingPlotIds.Contains(item.Id));
                plotsToCheck.RemoveAll(item => unexistingPlotIds.Contains(item.Id));
            }
        }
        else
        {
            return updateDataReturn;
        }

        // EDI code uniqueness. When a plot's code clashes, a new code is set. An undersown subplot
        // whose main plot is in the batch takes a code derived from the main plot's code; any
        // other plot gets a unique code from SetCodeUnicity, which is given the whole batch. The
        // changed plot is sent back with a message that carries its old code.
        string oldValue;
        foreach (Plot plot in plotsToCheck)
        {
            existingPlotBR = new BusinessResult();
            PlotRuleService.CheckEdiCodeUnicity(plot.Yield(), null, existingPlotBR);
            if (!existingPlotBR.IsSuccess)
            {
                if (existingPlotBR.AllErrors() != null && existingPlotBR.AllErrors().Any())
                {
                    // The old code is captured before it is replaced, so the message can show it.
                    oldValue = string.Copy(plot.PlotDescription.EDICode);
                    bool undersownCodeSet = false;

                    // Plot kinds are compared by converting the enum's string value to an int with
                    // invariant culture. The same pattern is used for every kind test below.
                    if (plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Undersown), CultureInfo.InvariantCulture) ||
                        plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_UndersownAreaSubstitution), CultureInfo.InvariantCulture))
                    {
                        if (plotsToCheck.Select(item => item.Id).Contains(plot.PlotCrop.MainPlotId))
                        {
                            // FirstOrDefault finds the main plot here, because the Contains test
                            // just above looked it up in the same list.
                            plot.PlotDescription.EDICode = PlotRule.GetUndersownCode(plotsToCheck.Where(item => item.Id == plot.PlotCrop.MainPlotId).FirstOrDefault().PlotDescription.EDICode,
                                plot.PlotCrop.PVPlotKindId);
                            undersownCodeSet = true;
                        }
                    }

                    if (!undersownCodeSet)
                    {
                        existingPlotBR = new BusinessResult();
                        PlotRuleService.SetCodeUnicity(plot, plotsToCheck, existingPlotBR);
                        businessResult.Merge(existingPlotBR);
                    }

                    // businessResult gathers every earlier step, so any failure so far stops the
                    // sync here.
                    if (businessResult.IsSuccess)
                    {
                        if (!plotsToNotify.Contains(plot))
                        {
                            plotsToNotify.Add(plot);
                        }

                        syncPlotRuleService.SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
                        {
                            MessageId = "Core.Parcels.Plot.Message.DeletedExistingPlotCodeSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotCode,
                            OldValue = oldValue
                        }, businessResult: businessResult);
                    }
                    else
                    {
                        return updateDataReturn;
                    }
                }
            }
        }
        // The external id and traceability code checks below are skipped when conflicted data is
        // being updated. They follow the EDI pattern: detect a clash, assign a new value, send the
        // plot back with the old value.
        if (!syncContext.IsUpdatingConflictedData)
        {
            // External ID unicity check on all client plots
            foreach (Plot plot in plotsToCheck)
            {
                existingPlotBR = new BusinessResult();
                PlotRuleService.CheckExternalIdUnicity(plot.Yield(), null, existingPlotBR);
                if (!existingPlotBR.IsSuccess)
                {
                    oldValue = string.Copy(plot.PlotDescription.ExternalId);

                    existingPlotBR = new BusinessResult();
                    PlotRuleService.SetExternalIdUnicity(plot, existingPlotBR);
                    businessResult.Merge(existingPlotBR);

                    if (businessResult.IsSuccess)
                    {
                        if (!plotsToNotify.Contains(plot))
                        {
                            plotsToNotify.Add(plot);
                        }

                        syncPlotRuleService.SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
                        {
                            MessageId = "Core.Parcels.Plot.Message.DeletedExistingPlotExternalIdSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotExternalId,
                            OldValue = oldValue
                        }, businessResult: businessResult);
                    }
                    else
                    {
                        return updateDataReturn;
                    }
                }
                // Traceability code unicity check on all client plots
                existingPlotBR = new BusinessResult();
                PlotRuleService.CheckTraceabilityCodeUnicity(plot.Yield(), null, existingPlotBR);
                if (!existingPlotBR.IsSuccess)
                {
                    oldValue = string.Copy(plot.PlotDescription.TraceabilityCode);

                    // This call writes straight into businessResult, so the IsSuccess test right
                    // after it covers all earlier results as well.
                    syncPlotRuleService.SetTraceabilityCodeUnicity(plot, businessResult);
                    if (businessResult.IsSuccess)
                    {
                        if (!plotsToNotify.Contains(plot))
                        {
                            plotsToNotify.Add(plot);
                        }
                        syncPlotRuleService.SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
                        {
                            MessageId = "Core.Parcels.Plot.Message.DeletedExistingPlotTraceabilityCodeSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotTraceabilityCode,
                            OldValue = oldValue
                        }, businessResult: businessResult);
                    }
                    else
                    {
                        return updateDataReturn;
                    }
                }
            }
        }

        // Tester si toute les parcelles secondaire ont bien encore leur parcelle principale (si principale supprimé au new arg pas de message pour le client)
        if (!syncContext.IsUpdatingConflictedData)
        {
            // Selects new subplots (ungrass, undersown, substitution) whose MainPlotId does not
            // match the MainPlotId of any Ordinary plot in the same batch. Each warning from the
            // existence check rejects the subplot and makes the device delete it.
            existingPlotBR = new BusinessResult();
            var plotsToTestMainPlotExistence = new PlotCollection(plotsToAdd.Where(
                plot =>
                    (plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Ungrass), CultureInfo.InvariantCulture) ||
                    plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_UndersownAreaSubstitution), CultureInfo.InvariantCulture) ||
                    plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Undersown), CultureInfo.InvariantCulture)) &&
                    !plotsToAdd.Where(item => item.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.Ordinary), CultureInfo.InvariantCulture))
                 .Select(item => item.PlotCrop.MainPlotId).Contains(plot.PlotCrop.MainPlotId)));
            syncPlotRuleService.CheckMainPlotExistence(plotsToTestMainPlotExistence, existingPlotBR);
            if (existingPlotBR.IsSuccess)
            {
                if (existingPlotBR.AllWarnings() != null && existingPlotBR.AllWarnings().Any())
                {
                    foreach (BusinessViolation violation in existingPlotBR.AllWarnings())
                    {
                        var plotId = (Guid)violation.EntityRefKey["Id"];
                        plotIdsToDeleteSyncAdd.Add(plotId);
                        plotsToAdd.RemoveAll(item => item.Id == plotId);
                        plotsToCheck.RemoveAll(item => item.Id == plotId);
                    }
                }
            }
            else
            {
                return updateDataReturn;
            }

            // Returns main plot ids whose attachment kind does not fit. It is given the selection
            // made before the removals above.
            var plotsToDeleteFromCheck = PlotRuleService.CheckMainPlotAttachmentKindCompatibility(plotsToTestMainPlotExistence,
                existingPlotBR);

            // Ids are collected first and removed in a second loop, because removing from
            // plotsToAdd while the foreach enumerates it would throw.
            var plotIdsToRemoveFromList = new List<Guid>();
            foreach (Plot plot in plotsToAdd)
            {
                if (plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Ungrass), CultureInfo.InvariantCulture) ||
                    plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_UndersownAreaSubstitution), CultureInfo.InvariantCulture) ||
                    plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Undersown), CultureInfo.InvariantCulture))
                {
                    if (plotsToDeleteFromCheck.Contains(plot.PlotCrop.MainPlotId))
                    {
                        plotIdsToRemoveFromList.Add(plot.Id);
                    }
                }
            }

            foreach (Guid id in plotIdsToRemoveFromList)
            {
                plotIdsToDeleteSyncAdd.Add(id);
                plotsToAdd.RemoveAll(item => item.Id == id);
                plotsToCheck.RemoveAll(item => item.Id == id);
            }

            businessResult.Merge(existingPlotBR);
        }

        //On verifie que
        //   Si une principale change de GroupeExploitation->On refuse de mettre à jour tant que celle-ci est prise dans des pré-comptab ou prestation
        //    idem pour les enfants aussi
        if (!syncContext.IsUpdatingConflictedData)
        {
            // For each update whose farm group changed, CheckPlotsUsed reports through warnings
            // whether the plot is in use. Such plots are queued for reload rather than written.
            // The removal happens after the loop because the loop enumerates plotsToUpdate.
            foreach (Plot plot in plotsToUpdate)
            {
                 existingPlotBR = new BusinessResult();
                var plotToTestFarmGroup = new PlotCollection();
                plotToTestFarmGroup.Add(plot);
                if (PlotRuleService.CheckPlotsFarmGroupIdChanged(plotToTestFarmGroup, existingPlotBR))
                {
                    if (existingPlotBR.IsSuccess)
                    {
                        var plotToTestUsed = new PlotCollection();
                        plotToTestUsed.Add(plot);
                        syncPlotRuleService.CheckPlotsUsed(plotToTestUsed, existingPlotBR);
                        if (existingPlotBR.IsSuccess)
                        {
                            if (existingPlotBR.AllWarnings() != null && existingPlotBR.AllWarnings().Any())
                            {
                                foreach (BusinessViolation violation in existingPlotBR.AllWarnings())
                                {
                                    var plotId = (Guid)violation.EntityRefKey["Id"];
                                    plotFilter.SyncFilter.IdsToLoad.Add(plotId);
                                }
                            }
                        }
                        else
                        {
                            return updateDataReturn;
                        }
                    }
                    else
                    {
                        return updateDataReturn;
                    }
                }
                businessResult.Merge(existingPlotBR);

            }

            plotsToUpdate.RemoveAll(item => plotFilter.SyncFilter.IdsToLoad.Contains(item.Id));
            plotsToCheck.RemoveAll(item => plotFilter.SyncFilter.IdsToLoad.Contains(item.Id));

        }

        //On verifie que les parcelles principale ne soit utilisé dans aucune pos-compta com ou stock.
        if (!syncContext.IsUpdatingConflictedData)
        {
            // Each update is checked for use in other credit or cost records. Plots flagged by a
            // warning are queued for reload, and they are removed after the loop.
            foreach (Plot plot in plotsToUpdate)
            {
                syncPlotRuleService.CheckPlotUsedInOtherCreditCost(new PlotCollection { plot }, null, existingPlotBR);

                if (existingPlotBR.IsSuccess)
                {
                    if (existingPlotBR.AllWarnings() != null && existingPlotBR.AllWarnings().Any())
                    {
                        foreach (BusinessViolation violation in existingPlotBR.AllWarnings())
                        {
                            var plotId = (Guid)violation.EntityRefKey["Id"];
                            plotFilter.SyncFilter.IdsToLoad.Add(plotId);
                        }
                    }
                }
                else
                {
                    return updateDataReturn;
                }
                businessResult.Merge(existingPlotBR);
            }

            plotsToUpdate.RemoveAll(item => plotFilter.SyncFilter.IdsToLoad.Contains(item.Id));
            plotsToCheck.RemoveAll(item => plotFilter.SyncFilter.IdsToLoad.Contains(item.Id));
        }

        // Control de PAC
        if (!syncContext.IsUpdatingConflictedData)
        {
            // CheckPacAssociatedPlot changes the three lists in place. Invalid new plots go to the
            // device delete list; invalid updates and updates whose area must be adjusted come
            // back in invalidPacAssociatedplots.
            var invalidPacAssociatedplots = new List<Plot>();
            CheckPacAssociatedPlot(plotsToAdd, plotsToUpdate, plotsToCheck, invalidPacAssociatedplots, plotIdsToDeleteSyncAdd, syncPlotRuleService.SyncPlotRuleService, businessResult);
            plotFilter.SyncFilter.IdsToLoad.AddRange(invalidPacAssociatedplots.Select(item => item.Id));
            plotsToNotify.AddRange(invalidPacAssociatedplots);
        }

        // Check plot main type
        if (!syncContext.IsUpdatingConflictedData)
        {
            // Updated subplots whose main plot no longer exists are dropped from the write. Unlike
            // other rejects, they are neither reloaded nor deleted on the device.
            existingPlotBR = new BusinessResult();
            var plotsToTestMainPlotExistence = new PlotCollection(plotsToUpdate.Where(
                plot => plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Ungrass), CultureInfo.InvariantCulture) ||
                plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_UndersownAreaSubstitution), CultureInfo.InvariantCulture) ||
                plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.SubPlot_Undersown), CultureInfo.InvariantCulture)));

            syncPlotRuleService.CheckMainPlotExistence(plotsToTestMainPlotExistence, existingPlotBR);
            if (existingPlotBR.IsSuccess)
            {
                if (existingPlotBR.AllWarnings() != null && existingPlotBR.AllWarnings().Any())
                {
                    foreach (BusinessViolation violation in existingPlotBR.AllWarnings())
                    {
                        var plotId = (Guid)violation.EntityRefKey["Id"];
                        plotsToUpdate.RemoveAll(item => Guid.Equals(item.Id, plotId));
                        plotsToCheck.RemoveAll(item => Guid.Equals(item.Id, plotId));
                    }

                    businessResult.Merge(existingPlotBR);
                }
            }
            else
            {
                return updateDataReturn;
            }
        }

        // On ne veut pas ajouter/modifier les parcelles subtitués qui seront supprimé
        foreach (Plot plot in plotsToAdd)
        {
            if (plotIdsToDeleteSyncAdd.Contains(plot.PlotCrop.MainPlotId))
            {
                plotIdsToDeleteSyncAdd.Add(plot.Id);
            }
        }

        plotsToAdd.RemoveAll(item => plotIdsToDeleteSyncAdd.Contains(item.Id));

        // The device deletes these plots, so they must not also be sent back to it.
        foreach (Guid id in plotIdsToDeleteSyncAdd)
        {
            plotsToNotify.RemoveAll(item => item.Id == id);
        }

        // Reload the rejected plots to send them back to the device
        if (plotFilter.SyncFilter.IdsToLoad.Any())
        {
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = Common.Sync.LoadingMode.LinkedData;
            // This LoadingLevel stays on plotFilter and is still set when plotFilter is passed to
            // UpdatePlots below.
            plotFilter.LoadingLevel = LoadingLevel.Level2;
            var filter = new PlotFilter
            {
                Ids = new HashSet<Guid>(plotFilter.SyncFilter.IdsToLoad),
                LoadingLevel = LoadingLevel.Level2,
                RespectThreshold = false,
                UnitConversionMode = Common.List.Unit.UnitConversionMode.LoadingToClient
            };
            var loadBR = new BusinessResult();
            PlotCollection loadedPlots = plotDalService.LoadPlots(filter, plotFilter.SyncFilter.PlotInfoLevels, loadBR);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = Common.Sync.LoadingMode.Normal;
            businessResult.Merge(loadBR);

            if (businessResult.IsSuccess)
            {
                if (loadedPlots != null && loadedPlots.Any())
                {
                    businessResult.Merge(CompleteMissingSmartphoneData(loadedPlots, syncContext));
                    // Server copies replace any device copies with the same id, so each reloaded
                    // plot is sent back once.
                    plotsToNotify.RemoveAll(item => loadedPlots.Select(loadedPlot => loadedPlot.Id).Contains(item.Id));
                    plotsToNotify.AddRange(loadedPlots);
                }
            }
            else
            {
                return updateDataReturn;
            }
        }

        var device = syncContext.Parameters as DeviceSyncFilter;
        // Cyclofarm devices get extra handling: soil kind cleanup, recalculation warnings, and
        // every written plot sent back.
        bool isCyclofarm = device != null && device.DeviceSyncKind == DeviceSyncKind.Cyclofarm;

        // Soil kind
        if (isCyclofarm && !syncContext.IsUpdatingConflictedData)
        {
            if (plotsToAdd.Any() || plotsToUpdate.Any())
            {
                // Plots already being sent back or deleted are left out of the soil kind check.
                var excludedIds = plotsToNotify.Select(item => item.Id).Concat(plotIdsToDeleteSyncAdd).ToHashSet();

                CheckAndEmptySoilKind(plotsToAdd.Where(item => !excludedIds.Contains(item.Id))
                    .Concat(plotsToUpdate.Where(item => !excludedIds.Contains(item.Id))), businessResult);
            }
        }

        // Goes over the original input, so updates rejected above are still checked for
        // fertilization recalculation.
        foreach (Plot plot in updatedEntities)
        {
            businessResult.Merge(PlotRuleService.CheckFertiCalcNeed(plot));
        }

        // Warning message with list of plot to recalculated
        if (isCyclofarm)
        {
            // One warning per plot received as added, with its id as the parameter, including
            // plots rejected above.
            foreach (Plot plot in addedEntities)
            {
                businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForPlot,
                    "Core.Parcels.Plot.Message.FertiCalcNeededWarning", new object[] { plot.Id.ToString() });
            }
        }

        // Update / create
        if (businessResult.IsSuccess)
        {
            if (plotsToAdd.Any())
            {
                var adderBusinessResult = new BusinessResult();

                // Plots are created with the sync type taken from the parameters and without
                // planted grapes being generated.
                new PlotAdder(null, adderBusinessResult)
                {
                    SyncType = SyncEnumHelper.GetSyncTypes(syncContext.Parameters),
                    ConvMode = plotFilter.UnitConversionMode,
                    GeneratePlantedGrapes = false
                }.Execute(plotsToAdd, null);

                businessResult.Merge(adderBusinessResult);
            }
        }
        else
        {
            return updateDataReturn;
        }

        if (businessResult.IsSuccess)
        {
            if (plotsToUpdate.Any())
            {
                // The update is called with an empty map object list and Guid.Empty.
                BusinessResult updateBR = plotDalService.UpdatePlots(plotFilter, plotsToUpdate,
                                                                     new List<PVMapObject>(), Guid.Empty, infoLevels, null, null);
                businessResult.Merge(updateBR);
            }
        }
        else
        {
            return updateDataReturn;
        }

        // Liste des entités à envoyer dans le device
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;

        // Cyclofarm devices also get back every plot written, apart from plots already being sent
        // or deleted.
        if (!syncContext.IsUpdatingConflictedData)
        {
            if (plotsToAdd.Any() || plotsToUpdate.Any())
            {
                if (isCyclofarm)
                {
                    var excludedIds = plotsToNotify.Select(item => item.Id).Concat(plotIdsToDeleteSyncAdd).ToHashSet();

                    // ajout des nouvelles parcelles pour cyclofarm
                    foreach (Plot plot in plotsToAdd.Where(item => !excludedIds.Contains(item.Id)))
                    {
                        plotsToNotify.Add(plot);
                    }

                    // ajout des parcelles à modifier pour cyclofarm
                    foreach (Plot plot in plotsToUpdate.Where(item => !excludedIds.Contains(item.Id)))
                    {
                        plotsToNotify.Add(plot);
                    }
                }
            }
        }

        // Send back plots and results
        updateDataReturn.EntitiesToUpdate = plotsToNotify;
        // Ids the device must drop: rejected new plots, unknown updates and their cascaded
        // subplots.
        updateDataReturn.EntityIdsToDelete = plotIdsToDeleteSyncAdd;

        updateDataReturn.SynchronizedElementsInfos = new SynchronizedElementsInfos();
        updateDataReturn.SynchronizedElementsInfos.AddedEntitiesCount = plotsToAdd.Count;
        // Counts server-side deletions only, after filtering to existing ids, and not the device
        // deletions.
        updateDataReturn.SynchronizedElementsInfos.DeletedEntitiesCount = plotIdsToDelete.Count;
        updateDataReturn.SynchronizedElementsInfos.UpdatedEntitiesCount = plotsToUpdate.Count;

        return updateDataReturn;
    }
    
    /// <summary>
    /// Same enrichment as FixDeviceSpecificPlotData, applied to reloaded plots, but only for
    /// Cyclofarm devices. Plots without a map object are left out of the lookup. If the lookup
    /// fails, the plots are not changed and the failure is returned.
    /// </summary>
    static BusinessResult CompleteMissingSmartphoneData(PlotCollection loadedPlots, SyncContext syncContext)
    {
        var businessResult = new BusinessResult();

        if (!(syncContext.Parameters is DeviceSyncFilter device && device.DeviceSyncKind == DeviceSyncKind.Cyclofarm))
        {
            return businessResult;
        }

        var geolocationBr = MapObjectDalService.GetGeolocationPoints(loadedPlots.Where(item => !item.MapObjectId.IsNullOrEmpty()).
            Select(item => item.MapObjectId).ToList(), null);
        businessResult.Merge(geolocationBr);

        if (!businessResult.IsSuccess)
        {
            return businessResult;
        }

        foreach (Plot plot in loadedPlots)
        {
            if (!plot.MapObjectId.IsNullOrEmpty())
            {
                var point = geolocationBr.Value[plot.MapObjectId];
                plot.GeolocationPoint = new PlotGeolocationPoint
                {
                    X = (decimal)point.X,
                    Y = (decimal)point.Y
                };
            }

            if (!string.IsNullOrEmpty(plot.PlotDescription.CityId))
            {
                plot.PlotDescription.RegionLevel2Code = GetRegionLevel2(new Guid(plot.PlotDescription.CityId), businessResult);
            }
        }

        return businessResult;
    }

    /// <summary>
    /// Returns the region level-2 code of the city with the given id. It returns null for an empty
    /// id, for a failed load, or when no city matches. br is the caller's shared result, so an
    /// error already in it also leads to null.
    /// </summary>
    static string GetRegionLevel2(Guid cityId, BusinessResult br)
    {
        string regionLevel2EtalabCode = null;

        if (cityId.IsNullOrEmpty())
        {
            return regionLevel2EtalabCode;
        }

        List<Common.List.City.CityPV> cities = Lanlavik.PV.Core.List.City.CityPVDalService.LoadNoSync(new Common.List.City.CityPVFilter()
        {
            LoadingLevel = Common.LoadingLevel.Level2,
            RespectThreshold = false,
            LoadFromReferential = false,
            Ids = new HashSet<Guid> { cityId }
        }, null, br);

        if (br.IsSuccess)
        {
            if (cities != null && cities.Any())
            {
                // Ids holds a single city, so the first result is the only one.
                regionLevel2EtalabCode = cities.First().RegionLevel2LocationCode;
            }
        }

        return regionLevel2EtalabCode;
    }

    #region AddPackageQuery

    public static string AddPackageQuery(SyncContext syncContext, SyncAction syncAction)
    {
        var ctTable = SyncSqlQueryService.GetTempCTTable(syncContext, syncAction);
        return @"
--Création de paquets pour les parcelles principales
UPDATE @CTTABLE
    SET PackageId = hy.YearId*10 + 
        CASE
            WHEN PVPlotKindId=@MainPVPlotKindId AND pp.AssociatedSpecificationPlotPACId IS NULL THEN 0  
            WHEN PVPlotKindId=@MainPVPlotKindId THEN 1 
            ELSE 2
        END
FROM @CTTABLE t
    INNER JOIN PV.Plot p ON (p.Id = t.Id AND p.DomainId = t.DomainId)
    LEFT OUTER JOIN PV.PlotPAC pp ON (pp.PlotPACId = p.Id AND pp.DomainId = p.DomainId)
    INNER JOIN PV.HarvestYear hy ON (hy.Id = p.HarvestYearId AND hy.DomainId = p.DomainId)
WHERE t.DomainId = @DomainId".Replace("@MainPVPlotKindId", Data.EnumHelper.GetDataValue(PVPlotKinds.Ordinary)).Replace("@CTTABLE", ctTable);
    }

    #endregion AddPackageQuery

    /// <summary>
    /// Returns a join fragment that links PV.Plot to PV.Farm, so the filters from AddFilterCTTable
    /// can refer to PV.Farm.
    /// </summary>
    public static string AddJoinCTTable(SyncContext syncContext)
    {
        // Add Join on farm
        return "   INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)";
    }

    /// <summary>
    /// Returns farm-group filter queries for each sync version, applied to the PV.Farm join added
    /// by AddJoinCTTable.
    /// </summary>
    public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
    {
        return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
    }
    
    /// <summary>
    /// Checks PAC-associated plots and changes the caller's lists in place. Here plotsToUpdate
    /// receives plots to reload and plotIdsToDelete receives ids for the device to delete. Only
    /// plots that have a PlotPAC with a specification id are checked. ToDictionary throws if two
    /// plots in one list share an id.
    /// </summary>
    static void CheckPacAssociatedPlot(IList<Plot> added, IList<Plot> updated, IList<Plot> all, IList<Plot> plotsToUpdate,
          IList<Guid> plotIdsToDelete, SyncPlotRuleService syncPlotRule, BusinessResult br)
    {
        var addedPacPlots = added.Where(item => item.PlotPAC != null && item.PlotPAC.PACAssociatedPlotSpecificationId.HasValue).ToDictionary(item => item.Id);
        var updatedPacPlots = updated.Where(item => item.PlotPAC != null && item.PlotPAC.PACAssociatedPlotSpecificationId.HasValue).ToDictionary(item => item.Id);

        // parcelles pac invalides
        var invalidAdded = PlotRuleService.FindInvalidPacAssociatedPlot(addedPacPlots.Values, null, br).ToList();

        // Invalid new plots are dropped from both lists, deleted on the device and reported with a
        // message.
        foreach (Plot plot in invalidAdded)
        {
            added.Remove(plot);
            all.Remove(plot);
            plotIdsToDelete.Add(plot.Id);

            syncPlotRule.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
            {
                MessageId = "Core.Parcels.Plot.Message.InvalidPacAssociatedPlotSyncMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.InvalidPacAssociatedPlot
            }, businessResult: br);
        }

        // parcelles pac invalides
        var invalidUpdated = PlotRuleService.FindInvalidPacAssociatedPlot(updatedPacPlots.Values, null, br).ToList();

        // Invalid updates are sent back from the server. Removing them from updatedPacPlots keeps
        // them out of the area-adjustment search that follows.
        foreach (Plot plot in invalidUpdated)
        {
            updated.Remove(plot);
            all.Remove(plot);
            updatedPacPlots.Remove(plot.Id);

            plotsToUpdate.Add(plot);

            syncPlotRule.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
            {
                MessageId = "Core.Parcels.Plot.Message.InvalidPacAssociatedPlotSyncMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.InvalidPacAssociatedPlot
            }, businessResult: br);
        }

        // parcelles pac associées qui necessite de reajuster leur superficie
        var plotsWithSuperficiyToAdjust = PlotRuleService.FindPacAssociatedPlotBy(updatedPacPlots.Values, null, br).ToList();

        // Updates whose area must be adjusted are also sent back instead of written, under the
        // same message.
        foreach (Plot plot in plotsWithSuperficiyToAdjust)
        {
            updated.Remove(plot);
            all.Remove(plot);
            updatedPacPlots.Remove(plot.Id);

            plotsToUpdate.Add(plot);

            syncPlotRule.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
            {
                MessageId = "Core.Parcels.Plot.Message.InvalidPacAssociatedPlotSyncMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.InvalidPacAssociatedPlot
            }, businessResult: br);
        }
    }

    /// <summary>
    /// Checks the soil kind of the given plots and clears it where invalid, with a message for each
    /// such plot. The plots are the same objects as in plotsToAdd and plotsToUpdate, and this runs
    /// before they are written, so they are saved without the soil kind. Plots without a soil kind
    /// are not checked. If the check fails, nothing is cleared.
    /// </summary>
    static void CheckAndEmptySoilKind(IEnumerable<Plot> plots, BusinessResult businessResult)
    {
        var syncPlotRule = new SyncPlotRuleService();

        BusinessResult<List<Plot>> invalidSoilKindPlot = PlotRuleService.CheckInvalidSoilKind(plots.Where(item => item.PlotDescription.SoilKindId != null));
        businessResult.Merge(invalidSoilKindPlot);

        if (!invalidSoilKindPlot.IsSuccess)
        {
            return;
        }

        foreach (Plot plot in invalidSoilKindPlot.Value)
        {
            syncPlotRule.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
            {
                MessageId = "Core.Parcels.Plot.Message.InvalidSoilKindPlot",
                ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.InvalidSoilKindPlot
            }, businessResult: businessResult);

            plot.PlotDescription.SoilKindId = null;
        }
    }
}
