/*
 * Moves map objects between mobile devices and the server during a PCFormat sync, as a streaming
 * sync service. LoadData opens one database connection, reads the folder attributes of the
 * device's sync history, then loads the map objects stored under the node kind that matches the
 * sync concept and wraps them in a MapObjectsStream. UpdateData deserializes map objects from an
 * incoming stream, counts them by sync action and, for any action except Delete, reverses each
 * geometry and adds PCFormat tasks for them. Both methods first set the static
 * SyncSqlQueryService.CurrentSyncContext, which later calls such as GetSyncAction read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel.Streaming;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map;

public class SyncPCFormatMapStreamingService : SyncStreamingServiceBase, ISyncPCFormatMapStreamingService {

    #region Stream generation

    /// <summary>
    /// Reads the map objects for the current sync concept and action and returns them as a stream.
    /// An empty MemoryStream is returned when there are no folder attributes, no matching concept,
    /// or no objects.
    /// </summary>
    public override LoadDataStreamResult LoadData(LoadDataStreamParameters parameters) {
        ParameterHelper.CheckNullParameter(parameters.SyncContext, "SyncContext");

        var syncPCFormatService = new SyncPCFormatService();
        var br = new BusinessResult();
        var dataStreamResult = new LoadDataStreamResult();
        // The context is stored statically before any query runs, because the stream built below
        // takes its SyncAction from SyncSqlQueryService.GetSyncAction().
        SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
        // The result starts with an empty list, so the Any() call after the switch works even when
        // no case loads objects.
        BusinessResult<List<PVMapObject>> mapObjectBr = new BusinessResult<List<PVMapObject>> {
            Value = []
        };

        // The sync context parameters are expected to be a DeviceSyncFilter; any other type makes
        // this cast throw.
        var deviceSyncFilter = (DeviceSyncFilter)parameters.SyncContext.Parameters!;
        var syncStatus = new SyncStatus();
        // Only Add, Update and Delete map to a status; any other action keeps the default
        // SyncStatus.
        switch (parameters.SyncContext.SyncAction) {
            case SyncAction.Add:
                syncStatus = SyncStatus.Added;
                break;
            case SyncAction.Update:
                syncStatus = SyncStatus.Updated;
                break;
            case SyncAction.Delete:
                syncStatus = SyncStatus.Deleted;
                break;
        }
        // The connection is disposed at the end of this block, before the stream is built, so
        // every query that needs it runs inside.
        using (var cn = new Connect()) {
            cn.Open();
            // Folder attributes are read for this device sync history in the device-to-server
            // direction, and their violations are merged into the result.
            BusinessResult<Dictionary<PCFormatFolderProperty, object>> foldersAttributesBr = syncPCFormatService.GetFolderAttributes(deviceSyncFilter.SyncDeviceHistoryId, SyncMobilityDirection.DeviceToServer, cn);
            br.Merge(foldersAttributesBr);

            if (foldersAttributesBr.Value != null && foldersAttributesBr.Value.Any()) {
                // The node id comes from the SyncNodeId attribute; this lookup throws if the
                // attributes are non-empty but lack that key.
                string nodeId = foldersAttributesBr.Value[PCFormatFolderProperty.SyncNodeId].ToString()!;

                // Each concept selects the PCFormat node kind to read from. For most concepts the
                // guidance and reference line outputs are discarded, and a concept with no case
                // here loads nothing.
                switch (parameters.SyncContext.SyncConcept) {
                    case SyncConcept.MapSheet:
                        // 'Dalles'
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(
                                                                            deviceSyncFilter,
                                                                            PCFormatNode.SheetObject,
                                                                            nodeId,
                                                                            out List<GuidanceDescription> guidanceDescriptionsSheet,
                                                                            out List<ReferenceLineDescription> referenceLineDescriptionsSheet,
                                                                            syncStatus,
                                                                            SyncMobilityDirection.DeviceToServer,
                                                                            cn);
                        br.Merge(mapObjectBr);
                        break;
                    case SyncConcept.MapEmprise:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(
                                                                            deviceSyncFilter,
                                                                            PCFormatNode.NetworkAxis,
                                                                            nodeId,
                                                                            out List<GuidanceDescription> guidanceDescriptionsEmprise,
                                                                            out List<ReferenceLineDescription> referenceLineDescriptionsEmprise,
                                                                            syncStatus,
                                                                            SyncMobilityDirection.DeviceToServer,
                                                                            cn);
                        br.Merge(mapObjectBr);
                        break;
                    case SyncConcept.MapElementCountry:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(
                                                                            deviceSyncFilter,
                                                                            PCFormatNode.Country,
                                                                            nodeId,
                                                                            out List<GuidanceDescription> guidanceDescriptionsCountry,
                                                                            out List<ReferenceLineDescription> referenceLineDescriptions,
                                                                            syncStatus,
                                                                            SyncMobilityDirection.DeviceToServer,
                                                                            cn);
                        br.Merge(mapObjectBr);
                        break;
                    case SyncConcept.MapReferenceLine:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(
                                                                            deviceSyncFilter,
                                                                            PCFormatNode.ReferenceLine,
                                                                            nodeId,
                                                                            out List<GuidanceDescription> guidanceDescriptionsReferenceLine,
                                                                            out List<ReferenceLineDescription> referenceLineDescriptionsReferenceLine,
                                                                            syncStatus,
                                                                            SyncMobilityDirection.DeviceToServer,
                                                                            cn);
                        br.Merge(mapObjectBr);
                        // Reference line descriptions are passed on as stream parameters only for
                        // Add or Update, so a Delete stream carries objects without them.
                        if (parameters.SyncContext.SyncAction == SyncAction.Update || parameters.SyncContext.SyncAction == SyncAction.Add) {
                            var referenceLineParam = new SyncReferenceLineMapStreamParameters {
                                ReferenceLineDescriptions = referenceLineDescriptionsReferenceLine
                            };
                            dataStreamResult.SyncStreamParameters = referenceLineParam;
                        }
                        break;
                    case SyncConcept.MapObstacle:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(
                                                                            deviceSyncFilter,
                                                                            PCFormatNode.ObstacleObject,
                                                                            nodeId,
                                                                            out List<GuidanceDescription> guidanceDescriptionsObstacle,
                                                                            out List<ReferenceLineDescription> referenceLineDescriptionsObstacle,
                                                                            syncStatus,
                                                                            SyncMobilityDirection.DeviceToServer,
                                                                            cn);
                        br.Merge(mapObjectBr);
                        break;
                    case SyncConcept.MapGuidance:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(deviceSyncFilter,
                                                                                   PCFormatNode.GuidanceAxis,
                                                                                   nodeId,
                                                                                   out List<GuidanceDescription> dummyGuidance2,
                                                                                   out List<ReferenceLineDescription> dummyReferenceLine2,
                                                                                   syncStatus,
                                                                                   SyncMobilityDirection.DeviceToServer,
                                                                                   cn);
                        br.Merge(mapObjectBr);
                        // Guidance descriptions are attached only for Add or Update, like the
                        // reference line case.
                        if (parameters.SyncContext.SyncAction == SyncAction.Update || parameters.SyncContext.SyncAction == SyncAction.Add) {
                            var guidanceParam = new SyncGuidanceMapStreamParameters {
                                GuidanceDescriptions = dummyGuidance2
                            };
                            dataStreamResult.SyncStreamParameters = guidanceParam;
                        }
                        break;
                    case SyncConcept.MapGuidanceSubstituted:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(deviceSyncFilter,
                                                                                   PCFormatNode.GuidanceAxisSubstituted,
                                                                                   nodeId,
                                                                                   out List<GuidanceDescription> dummyGuidance3,
                                                                                   out List<ReferenceLineDescription> dummyReferenceLine3,
                                                                                   syncStatus,
                                                                                   SyncMobilityDirection.DeviceToServer,
                                                                                   cn);
                        br.Merge(mapObjectBr);
                        // Substituted guidance reuses SyncGuidanceMapStreamParameters, so the
                        // stream parameters alone do not tell it apart from plain guidance.
                        if (parameters.SyncContext.SyncAction == SyncAction.Update || parameters.SyncContext.SyncAction == SyncAction.Add) {
                            var guidanceSubstitutedParam = new SyncGuidanceMapStreamParameters {
                                GuidanceDescriptions = dummyGuidance3
                            };
                            dataStreamResult.SyncStreamParameters = guidanceSubstitutedParam;
                        }
                        break;
                    case SyncConcept.MapArea:
                        mapObjectBr = syncPCFormatService.GetPVMapObjectsFromNodes(
                                                                            deviceSyncFilter,
                                                                            PCFormatNode.PredefAreaObject,
                                                                            nodeId,
                                                                            out List<GuidanceDescription> guidanceDescriptionsMapArea,
                                                                            out List<ReferenceLineDescription> referenceLineDescriptionsMapArea,
                                                                            syncStatus,
                                                                            SyncMobilityDirection.DeviceToServer,
                                                                            cn);
                        br.Merge(mapObjectBr);
                        break;
                }
            }
        }
        // Violations from the folder lookup and the object load are returned even when no data was
        // found.
        dataStreamResult.Br = br;
        // HasData decides between a MapObjectsStream over the in-memory list and an empty
        // MemoryStream; no labels, aspects or data reader are given in the list mode.
        dataStreamResult.HasData = mapObjectBr.Value.Any();
        dataStreamResult.Stream = dataStreamResult.HasData
            ? new MapObjectsStream(new MapObjectStreamParameter() {
                ReadingDataMode = ReadingDataMode.DataList,
                MapObjects = mapObjectBr.Value,
                StreamDataReader = null,
                DicLabels = null,
                DicAspects = null,
                SyncAction = SyncSqlQueryService.GetSyncAction()
            })
            : new MemoryStream();

        return dataStreamResult;
    }
    #endregion

    #region Updating stream processings

    /// <summary>
    /// Applies map objects sent by the device: it counts them by action and, unless the data is
    /// conflicted or the action is Delete, generates PCFormat tasks for them. It always returns a
    /// non-null stream.
    /// </summary>
    public override UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters) {
        ParameterHelper.CheckNullParameter(parameters.SyncContext, "SyncContext");

        var dataStreamResult = new UpdateDataStreamResult();
        SyncSqlQueryService.CurrentSyncContext = parameters.SyncContext;
        // The caller kind is set on the shared service context before any processing, marking the
        // work as coming from the mobile app.
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.MobileApp;
        DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)parameters.SyncContext.Parameters!;

        // The map objects to update
        var mapObjects = DeserializeMapObjects(parameters.Stream);
        // LastLoadedId is taken from the last deserialized object, so it is left unset when the
        // stream holds no objects.
        if (mapObjects.Any()) {
            dataStreamResult.LastLoadedId = mapObjects.Last().Id;
        }

        // Conflicted data is neither counted nor turned into PCFormat tasks.
        if (!parameters.SyncContext.IsUpdatingConflictedData) {
            switch (parameters.SyncContext.SyncAction) {
                case SyncAction.Add:
                    dataStreamResult.AddedEntitiesCount += mapObjects.Count;
                    break;
                case SyncAction.Update:
                    dataStreamResult.UpdatedEntitiesCount += mapObjects.Count;
                    break;
                case SyncAction.Delete:
                    dataStreamResult.DeletedEntitiesCount += mapObjects.Count;
                    break;
            }

            // Deleted objects get no PCFormat generation; every other action with at least one
            // object does.
            if (mapObjects.Count > 0 && parameters.SyncContext.SyncAction != SyncAction.Delete) {    // PCT Sync
                BusinessResult mapObjectsGenerationStreamBr = GenerateStreamForMapObjects(mapObjects, deviceSyncFilter);
                // Only a result with violations is merged, so a result without violations leaves
                // dataStreamResult.Br untouched.
                if (mapObjectsGenerationStreamBr.HasViolations()) {
                    dataStreamResult.Br.Merge(mapObjectsGenerationStreamBr);
                }
            }
        }

        // Nothing above assigns Stream, so this sets an empty MemoryStream unless Stream was
        // already set.
        dataStreamResult.Stream ??= new MemoryStream();
        return dataStreamResult;
    }

    #endregion

    #region Stream generation / update helpers

    /// Generates the PCFormat tasks (index + sync) for a collection of map objects.
    private BusinessResult GenerateStreamForMapObjects(List<PVMapObject> mapObjects, DeviceSyncFilter deviceSyncFilter) {
        // Sets up PCFormat parameters for map entities on the geometry node in the
        // server-to-device direction, without sync status, then adds tasks for the whole list in
        // one call.
        var br = new BusinessResult();
        var param = new PCFormatFromEntityParameters();
        var syncPCFormatService = new SyncPCFormatService();

        // An empty list skips the setup and returns an empty result.
        if (mapObjects.Count > 0) {
            param.DeviceSyncFilter = deviceSyncFilter;
            param.EntityKind = EntityKind.Map;
            param.PCFormatNode = PCFormatNode.GeometryObject;
            param.SyncDirection = SyncMobilityDirection.ServerToDevice;
            param.IsSyncStatusNeeded = false;

            foreach (PVMapObject mapObject in mapObjects) {
                // Objects without WKB or without an SrsId keep their geometry as received.
                if (mapObject.Wkb != null && mapObject.SrsId != null) {
                    // Each geometry is rebuilt from WKB in its SrsId, reversed, and written back
                    // into the same object, so the caller's list also holds the reversed WKB
                    // afterwards.
                    GeometryBase geometry = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId)!;
                    geometry.Reverse();
                    mapObject.Wkb = geometry.ToWKB();
                }
            }

            // Violations from task creation are merged into the returned result.
            br.Merge(syncPCFormatService.AddPCFormatFromEntities(param, mapObjects, null));
        }

        return br;
    }

    /// Deserializes the map objects from the update stream.
    private List<PVMapObject> DeserializeMapObjects(Stream stream) {
        // Objects are added in stream order, which is why UpdateData takes the last one as the
        // last loaded id.
        List<PVMapObject> lstMapObject = [];
        var serializer = new PVMapObjectSerializer();
        PVMapObject? mapObject;
        // Deserialize is called until it returns null, so the whole stream is consumed; an empty
        // stream yields an empty list.
        while ((mapObject = serializer.Deserialize(stream)) != null) {
            lstMapObject.Add(mapObject);
        };

        return lstMapObject;
    }
    #endregion
}
