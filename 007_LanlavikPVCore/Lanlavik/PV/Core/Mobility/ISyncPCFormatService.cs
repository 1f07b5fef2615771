/*
 * Declares the PC format side of device synchronisation, keyed by a sync device history id.
 * Reading runs from nodes to entities: GetPCFormatNodes returns node strings grouped by
 * SyncStatus, the same dictionary type that GetEntitiesFromNodes accepts. The entity readers split
 * their output into four out sequences: without status, added, updated and deleted ids. Writing
 * runs the other way through AddPCFormatFromEntity and AddPCFormatFromEntities. Many calls come in
 * pairs, one taking a Connect and one without, or with Connect defaulting to null, so several
 * steps can share one Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// The device synchronisation in PC format (the XML exchange kept by sync history): the contract of SyncPCFormatService.
    /// </summary>
    public interface ISyncPCFormatService
    {
        /// <summary>
        /// One of the few calls returning a plain value: the SheetBusinessKindKind for a
        /// PCFormatNode.
        /// </summary>
        SheetBusinessKindKind GetSheetKind(PCFormatNode pcFormatNode);

        /// <summary>
        /// Takes the actions as a non-generic IEnumerable, so their element type is not checked
        /// when compiling, and returns nothing.
        /// </summary>
        void ConvertActionsInJsonEntities(JsonFolderDataExchange smartphoneFolderDataExchange, IEnumerable actions, Lanlavik.PV.Common.Mobility.SyncStatus syncStatus);

        BusinessResult<List<Guid>> GetFilterHarvestYearIds(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, Connect connect);

        /// <summary>
        /// Takes added and updated settings as two separate collections, with the filter and
        /// direction of the sync.
        /// </summary>
        BusinessResult AddPCFormatActionSettings(SettingsBaseCollection addedSettings, SettingsBaseCollection updatedSettings, DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Connect connect);

        BusinessResult<string> GetNodes(Connect connect, string query);

        /// <summary>
        /// This overload also takes a pcFormatStream and criterias keyed by System.Enum; the
        /// shorter one below takes neither. TKey is constrained to value types.
        /// </summary>
        BusinessResult<Dictionary<SyncStatus, List<string>>> GetPCFormatNodes<TKey>(DeviceSyncFilter deviceSyncFilter, string pcFormatStream, PCFormatNode pcFormatNode, string idAttributeName, ThresholdConcept thresholdConcept, SyncMobilityDirection syncDirection, Dictionary<System.Enum, List<string>> criterias, Connect connect) where TKey : struct;

        BusinessResult<Dictionary<SyncStatus, List<string>>> GetPCFormatNodes<TKey>(DeviceSyncFilter deviceSyncFilter, PCFormatNode pcFormatNode, string idAttributeName, ThresholdConcept thresholdConcept, SyncMobilityDirection syncDirection, Connect connect) where TKey : struct;

        /// <summary>
        /// Besides the map objects, fills two out lists of guidance and reference line
        /// descriptions; srsId is passed as a string.
        /// </summary>
        BusinessResult<List<PVMapObject>> GetPVMapObjectsFromNodes(DeviceSyncFilter deviceSyncFilter, PCFormatNode pcFormatNode, string srsId, out List<GuidanceDescription> guidanceDescriptions, out List<ReferenceLineDescription> referenceLineDescriptions, SyncStatus syncStatus, SyncMobilityDirection syncDirection, Connect connect);

        /// <summary>
        /// Takes the status-grouped nodes that GetPCFormatNodes returns and an idSelector mapping
        /// an entity to its TKey; the new() constraint lets the implementation create TEntity
        /// instances.
        /// </summary>
        BusinessResult GetEntitiesFromNodes<TEntity, TKey>(EntityKind entityKind, Dictionary<SyncStatus, List<string>> nodes, PCFormatNode pcFormatNode, Func<TEntity, TKey> idSelector, DeviceSyncFilter deviceSyncFilter, out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, SyncMobilityDirection syncDirection, Connect connect) where TEntity : class, new() where TKey : struct;

        /// <summary>
        /// Unlike GetPCFormatNodes, idAttributeName is an object here; the overload below drops
        /// pcFormatStream and criterias, and Connect is optional in both.
        /// </summary>
        BusinessResult GetEntitiesFromPCFormat<TEntity, TKey>(EntityKind entityKind, DeviceSyncFilter deviceSyncFilter, string pcFormatStream, PCFormatNode pcFormatNode, ThresholdConcept thresholdConcept, Func<TEntity, TKey> idSelector, SyncMobilityDirection syncDirection, object idAttributeName, Dictionary<System.Enum, List<string>> criterias, out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, Connect connect = null) where TEntity : class, new() where TKey : struct;

        BusinessResult GetEntitiesFromPCFormat<TEntity, TKey>(EntityKind entityKind, DeviceSyncFilter deviceSyncFilter, PCFormatNode pcFormatNode, ThresholdConcept thresholdConcept, Func<TEntity, TKey> idSelector, SyncMobilityDirection syncDirection, object idAttributeName, out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, Connect connect = null) where TEntity : class, new() where TKey : struct;

        /// <summary>
        /// The version lookups return, per Guid, a HashSet of SyncVersions; the third overload adds
        /// a sync direction.
        /// </summary>
        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetUpdatedLastSyncServerVersions(Guid syncDeviceHistoryId, Guid farmGroupId, Synchronization synchronization, Connect connect);

        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSyncServerVersions(Guid syncDeviceHistoryId, Guid farmGroupId, Synchronization synchronization, Connect connect);

        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSyncServerVersions(Guid syncDeviceHistoryId, Guid farmGroupId, Synchronization synchronization, SyncMobilityDirection syncDirection, Connect connect);

        BusinessResult<Guid> GetContextId(Guid syncDeviceHistoryId, Connect connect);

        /// <summary>
        /// Returns one bool per requested SyncPCFormatConcept.
        /// </summary>
        BusinessResult<Dictionary<SyncPCFormatConcept, bool>> GetSyncPCFormatTablesState(Guid syncDeviceHistoryId, List<SyncPCFormatConcept> syncPCFormatConcepts, Connect connect);

        /// <summary>
        /// Returns attribute values as object, so callers cast by PCFormatFolderProperty; Connect
        /// is optional.
        /// </summary>
        BusinessResult<Dictionary<PCFormatFolderProperty, object>> GetFolderAttributes(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, Connect connect = null);

        /// <summary>
        /// Only this overload exposes checkParentNode and isRecordingNeeded, and it requires a
        /// Connect; the shorter one takes neither.
        /// </summary>
        BusinessResult<string> AddPCFormatFromEntity<TEntity>(PCFormatFromEntityParameters param, TEntity entity, bool checkParentNode, bool isRecordingNeeded, Connect connect) where TEntity : class;

        BusinessResult<string> AddPCFormatFromEntity<TEntity>(PCFormatFromEntityParameters param, TEntity entity) where TEntity : class;

        /// <summary>
        /// Like the sync concept and sync device specific calls below, pairs an overload with
        /// Connect and one without.
        /// </summary>
        BusinessResult AddConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept, List<Guid> conflictedEntityIds, Connect connect);

        BusinessResult AddConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept, List<Guid> conflictedEntityIds);

        BusinessResult<List<Guid>> GetConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept, Connect connect);

        BusinessResult<List<Guid>> GetConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept);

        BusinessResult DeleteTemporaryData(List<Guid> syncDeviceHistoryIds);

        BusinessResult AddSyncDevicePCFormatConcept(Guid syncDeviceHistoryId, SyncConcept syncConcept, Connect connect);

        BusinessResult AddSyncDevicePCFormatConcept(Guid syncDeviceHistoryId, SyncConcept syncConcept);

        BusinessResult<string> GetPolyNodesFromIds(DeviceSyncFilter deviceSyncFilter, List<Guid> ids, PCFormatNode pcFormatNode, SyncMobilityDirection syncDirection, Connect connect);

        /// <summary>
        /// Three overloads: a non-generic IEnumerable, a List of TEntity, and a parent-aware form
        /// whose TKey, unlike elsewhere here, has no struct constraint.
        /// </summary>
        BusinessResult AddPCFormatFromEntities(PCFormatFromEntityParameters param, IEnumerable entities);

        BusinessResult AddPCFormatFromEntities<TEntity>(PCFormatFromEntityParameters param, List<TEntity> entities, Connect connect = null) where TEntity : class;

        BusinessResult AddPCFormatFromEntities<TEntity, TParentEntity, TKey>(PCFormatFromEntityParameters<TEntity, TParentEntity, TKey> param, List<TEntity> entities, Connect connect = null) where TEntity : class, new() where TParentEntity : class, new();

        BusinessResult DeletePCFormatConcept(Guid syncDeviceHistoryId, List<PCFormatNode> pcFormatNodes);

        BusinessResult AddSyncDeviceSpecific(Guid syncDeviceHistoryId, Connect connect);

        BusinessResult AddSyncDeviceSpecific(Guid syncDeviceHistoryId);

        /// <summary>
        /// Returns a bool per harvest year Guid and sets needToRefreshDatas through an out
        /// parameter.
        /// </summary>
        BusinessResult<Dictionary<Guid, bool>> GetAndSaveMobileHarvestYearIds(Guid syncDeviceHistoryId, int syncDomainId, DeviceSyncFilter deviceSyncFilter, out bool needToRefreshDatas);

        BusinessResult<string> SendFolderDataToServer(string json);

        /// <summary>
        /// Parent and child form: its inputs come bundled in EntityFromPCFormatParameters, with the
        /// same four out sequences as the other entity readers.
        /// </summary>
        BusinessResult GetEntitiesFromPCFormat<TChildEntity, TParentEntity, TKey>(EntityFromPCFormatParameters<TChildEntity, TParentEntity, TKey> entityFromPCFormatParameters, out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, Connect connect = null) where TChildEntity : class, new() where TParentEntity : class, new() where TKey : struct;

        BusinessResult CompareDatabaseAndPCFormatEntities(DeviceSyncFilter deviceSyncFilter, PCFormatFromEntityParameters pcFormatFromEntityParameters, DefaultFilterSettings defaultFilterSettings);

        /// <summary>
        /// Takes candidate ids and returns a list of the same TKey, which must be a value type.
        /// </summary>
        BusinessResult<List<TKey>> GetExistingIds<TKey>(List<TKey> entityIds, PCFormatNode pcFormatNode, System.Guid syncDeviceHistoryId, string idAttributeName, SyncMobilityDirection syncDirection, Connect connect) where TKey : struct;
    }
}
