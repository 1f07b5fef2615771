/*
 * Pushes farm labor team changes from the PC side to a mobile device. The added, updated and
 * deleted items are converted to JSON labour teams, their compositions are trimmed to the device's
 * harvest years, and the result is serialized, gzip-compressed and stored as a new numbered
 * package in the device sync history. Only the MobilityIntrant device kind is handled, and any
 * other kind throws NotSupportedException. Along the way the method sets ambient state, namely the
 * current sync context with backward loading mode and the caller kind, which is put back to
 * Default just before returning.
 */
namespace Lanlavik.PV.Core.Third.FarmLaborTeam;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel.Streaming;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Service layer which implements the sync service pc format of labour teams
/// </summary>
/// <seealso cref="Lanlavik.PV.Sync.SyncServiceBase" />
/// <seealso cref="Lanlavik.PV.Core.Third.FarmLaborTeam.ISyncPCFormatFarmLaborTeamService" />
public class SyncPCFormatFarmLaborTeamService : SyncServiceBase, ISyncPCFormatFarmLaborTeamService
{
    /// <inheritdoc/>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object>? switchedEntityIds, out BusinessResult businessResult)
    {
        // The four collection and context arguments are checked before any shared state is
        // touched.
        ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
        ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
        ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
        ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

        SyncSqlQueryService.CurrentSyncContext = syncContext;

        // Each list is materialized once, so the counts reported at the end match exactly what was
        // converted, and an element of the wrong type throws InvalidCastException here.
        List<FarmLaborTeam> addedEntitiesList = addedEntities.Cast<FarmLaborTeam>().ToList();
        List<FarmLaborTeam> updatedEntitiesList = updatedEntities.Cast<FarmLaborTeam>().ToList();
        List<Guid> deletedEntitiesList = deletedEntityIds.Cast<Guid>().ToList();

        businessResult = new BusinessResult();

        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

        // The cast requires syncContext.Parameters to be a DeviceSyncFilter, otherwise it throws
        // InvalidCastException.
        PCFormatFromEntityParameters pCFormatFromEntityParameters = new()
        {
            DeviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters,
            EntityKind = EntityKind.Root,
            PCFormatNode = PCFormatNode.LabourTeams,
            SyncDirection = SyncMobilityDirection.PcToDevice,
            IsSyncStatusNeeded = true,
        };
        
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Backward;
        if (pCFormatFromEntityParameters.DeviceSyncFilter.DeviceSyncKind == DeviceSyncKind.MobilityIntrant)
        {
            List<JsonLabourTeam> labourTeams = SyncFarmLaborTeamConverter.Convert(addedEntitiesList, updatedEntitiesList, deletedEntitiesList);
            // Filtering runs after conversion and skips deleted teams, so those reach the device
            // with their compositions untouched.
            labourTeams = FilterLaborTeams(labourTeams, pCFormatFromEntityParameters.DeviceSyncFilter);

            ISyncSerializer serializer = new SyncDeviceSerializerSelector()
            {
                DeviceSyncKind = pCFormatFromEntityParameters.DeviceSyncFilter.DeviceSyncKind,
            }.Select();
            using MemoryStream ms = new();
            serializer.Serialize(labourTeams, ms);
            // Writing leaves the stream at its end, so it is rewound for the compression step to
            // read the serialized bytes from the start.
            ms.Position = 0;
            using MemoryStream compressed = new(GZipHelper.Compress(ms));
            using var response = SyncDeviceHistoryStreamingService.AddJsonOutWithPackageNumberAutoIncrement(
                pCFormatFromEntityParameters.DeviceSyncFilter.SyncDeviceHistoryId,
                SmartphoneConcepts.LabourTeams,
                compressed);
            // A storage failure does not throw; it is reported through the businessResult out
            // parameter while the method still returns counts.
            businessResult.Merge(response.Br);
        }
        else
        {
            throw new NotSupportedException();
        }

        //Sync management
        UpdateDataResult syncResult = new();
        // The counts are the sizes of the input lists, for example 3 added and 1 deleted,
        // regardless of how many compositions were filtered out.
        syncResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
        {
            AddedEntitiesCount = addedEntitiesList.Count,
            DeletedEntitiesCount = deletedEntitiesList.Count,
            UpdatedEntitiesCount = updatedEntitiesList.Count
        };
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

        return syncResult;
    }

    /// <summary>
    /// Changes the teams in place and returns the same list instance. For example, with device
    /// HarvestYearIds {A}, a team with compositions for A and B keeps only A.
    /// </summary>
    private static List<JsonLabourTeam> FilterLaborTeams(List<JsonLabourTeam> jsonLaborTeams, DeviceSyncFilter deviceSyncFilter)
    {
        foreach (JsonLabourTeam item in jsonLaborTeams)
        {
            if (item.SyncStatus != SPSyncStatus.Deleted)
            {
                item.Compositions = item.Compositions
                    .Where(comp =>
                    {
                        // The composition's harvest year is held as a string, and a value that is
                        // not a valid Guid throws FormatException.
                        Guid harvestYearId = new(comp.HarvestYearId);
                        return deviceSyncFilter.HarvestYearIds.Contains(harvestYearId);
                    })
                    .ToList();
            }
        }
        return jsonLaborTeams;
    }
}
