/*
 * Declares sync bookkeeping on top of ISyncManagerServiceBase: synchronisation versions, context
 * ids, change-tracking data and tables, sync logs and settings, and availability flags per task
 * kind. Every member returns a BusinessResult or BusinessResult<T>. Version sets travel as
 * HashSet<SyncVersions> keyed by Guid.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Treatment;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Contrat du service SyncManagerService
    /// </summary>
    public interface ISyncManagerService : ISyncManagerServiceBase
    {
        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter);

        BusinessResult UpdateSynchronizationState(Synchronization synchronization, SyncFilter syncFilter);

        BusinessResult<Guid> GetContextId(Guid syncServerId, SyncFilter syncFilter);

        BusinessResult UpdateContextId(Guid syncServerId, Guid contextId, SyncFilter syncFilter);

        /// <summary>
        /// Version widths differ here: GetCurrentVersion and GetLastServerSynchronizationVersion
        /// return int, while GetServerSyncVersion and the history and deletion methods use long.
        /// </summary>
        BusinessResult<int> GetCurrentVersion();

        /// <summary>
        /// Takes a ConnectBase so the write can run on a connection the caller holds;
        /// InputSyncService calls SyncManagerService's method of this shape with its session's
        /// connection.
        /// </summary>
        BusinessResult AddAndUpdateSynchronizationVersions(Guid syncServerId, int syncDomainId, SyncConcept concept, HashSet<SyncVersions> syncVersions, SyncFilter syncFilter, ConnectBase connect);

        BusinessResult<SyncIdentificationResult> Identify(IdentificationInfo identificationInfo);

        BusinessResult<SyncAuthenticationResult> Authenticate(AuthenticationInfo authenticationInfo);

        BusinessResult<Dictionary<SyncConcept, List<RightLinkLevel>>> LoadSyncConceptsRightLinkLevel(IEnumerable<int> syncConceptIds);

        BusinessResult<Dictionary<Guid, bool>> GetTablesState(Synchronization synchronization, bool getClientTablesState, SyncFilter syncFilter);

        BusinessResult<int> GetLastServerSynchronizationVersion(TaskPVKind taskPVKind, SyncConcept concept);

        BusinessResult<bool> HasAddedFarmsByMerge(List<Guid> localFarmIds, int lastServerSyncVersion);

        BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> GetChangeTrackingTables(List<SyncConcept> syncConcepts);

        /// <summary>
        /// syncKindCode is a string, not the TaskPVKind enum used elsewhere here.
        /// </summary>
        BusinessResult CheckAndAddConceptLastSyncVersions(Guid syncServerId, IEnumerable<Guid> farmGroupIds, string syncKindCode);

        BusinessResult SaveLogs(List<SyncLog> syncLogs);

        BusinessResult<bool> IsSyncLogActivated();

        BusinessResult<SQLInfos> LoadSQLInfos();

        /// <summary>
        /// A null farm group id is allowed, and the returned version may itself be null.
        /// </summary>
        BusinessResult<long?> GetServerSyncVersion(int conceptId, Guid? farmGroupId);

        BusinessResult<List<MergeFarmGroupHistory>> LoadAddedMergeFarmGroupHistories(long lastSyncVersion, long currentSyncVersion);

        /// <summary>
        /// Takes two long server sync versions, a current one and an end one, alongside the farm
        /// groups.
        /// </summary>
        BusinessResult DeleteFarmGroupsAndUpdateVersions(IEnumerable<Guid> farmGroupIds, long currentServerSyncVersion, long endServerSyncVersion);

        BusinessResult AddTempDbRight();

        BusinessResult<bool> GetIsMergingManagedPropertyValue();

        BusinessResult<SyncThresholdParameterCollection> LoadSyncThresholdParameters();

        /// <summary>
        /// beforeUpgradeCurrentVersion is an int, while the change-tracking versions elsewhere here
        /// are long.
        /// </summary>
        BusinessResult DeleteChangeTrackingUpdateData(int beforeUpgradeCurrentVersion, List<SyncContext> syncContexts);

        /// <summary>
        /// Returns the current version through an out int, alongside the contexts held in the
        /// result.
        /// </summary>
        BusinessResult<List<SyncContext>> GetChangeTrackingSyncData(SyncChangeTrackingContext context, out int currentVersion);

        BusinessResult SaveTreatmentReport(TreatmentReport report);

        BusinessResult<SyncTrackingTableResult> CreateSyncTrackingTable(SyncContext syncContext, SyncAction syncAction);

        /// <summary>
        /// Maps each TaskPVKind to a bool; IsSynchroAvailable reads one kind and
        /// UpdateSynchroAvailability sets one kind.
        /// </summary>
        BusinessResult<Dictionary<TaskPVKind, bool>> LoadSynchroAvailabilities(bool addMissingOrganismSynchronization);

        BusinessResult<bool> IsSynchroAvailable(TaskPVKind kind);

        BusinessResult UpdateSynchroAvailability(TaskPVKind kind, bool isEnabled);

        /// <summary>
        /// thirdId is optional here, but DeleteSyncSettings requires one.
        /// </summary>
        BusinessResult<SyncSettings> LoadSyncSettings(PVContextLevel level, Guid? thirdId);

        BusinessResult DeleteSyncSettings(Guid thirdId);

        BusinessResult SaveSyncSettings(SyncSettings settings);

        BusinessResult DeleteChangeTrackingContextTriggers();

        BusinessResult DeleteFarmGroupSyncBasket(Guid farmGroupId);

        /// <summary>
        /// These three members read, block and unblock the same technical-error state.
        /// </summary>
        BusinessResult<bool> IsSyncOrgaBlockedDueToTechnicalError();

        BusinessResult BlockSyncOrgaDueToTechnicalError();

        BusinessResult UnblockSyncOrgaDueToTechnicalError();

        BusinessResult TracePeriodicallyChangeTrackingHistory(Guid syncId, OrganismMobilityMode mobilyMode);

        BusinessResult<Dictionary<SyncConcept, long>> GetCTMinValidVersion(IEnumerable<SyncConcept> syncConcepts);
    }
}
