/*
 * Declares sync bookkeeping on top of ISyncManagerServiceBase, redeclaring many of the same
 * signatures as ISyncManagerService instead of sharing them. It adds the loading of updated
 * versions and harvest-year filtering from a DeviceSyncFilter. It leaves out the identification,
 * merging, settings and availability members. Every member returns a BusinessResult or
 * BusinessResult<T>.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Treatment;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Contrat du service SyncPCFormatManagerService
    /// </summary>
    public interface ISyncPCFormatManagerService : ISyncManagerServiceBase
    {
        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter);

        /// <summary>
        /// Has the same parameters and return type as GetLastSynchronizationVersions above.
        /// </summary>
        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetUpdatedLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter);

        BusinessResult UpdateSynchronizationState(Synchronization synchronization, SyncFilter syncFilter);

        /// <summary>
        /// As in ISyncManagerService, takes a ConnectBase so the write can run on a connection the
        /// caller holds.
        /// </summary>
        BusinessResult AddAndUpdateSynchronizationVersions(Guid syncServerId, int syncDomainId, SyncConcept concept, HashSet<SyncVersions> syncVersions, SyncFilter syncFilter, ConnectBase connect);

        BusinessResult<Guid> GetContextId(Guid syncServerId, SyncFilter syncFilter);

        BusinessResult UpdateContextId(Guid syncServerId, Guid contextId, SyncFilter syncFilter);

        BusinessResult<int> GetCurrentVersion();

        BusinessResult<Dictionary<Guid, bool>> GetTablesState(Synchronization synchronization, bool getClientTablesState, SyncFilter syncFilter);

        /// <summary>
        /// Reads harvest-year ids from a DeviceSyncFilter, a type the other sync contract never
        /// takes.
        /// </summary>
        BusinessResult<List<Guid>> LoadFilterHarvestYearIds(DeviceSyncFilter parameters);

        BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> GetChangeTrackingTables(List<SyncConcept> syncConcepts);

        BusinessResult CheckAndAddConceptLastSyncVersions(Guid syncServerId, IEnumerable<Guid> farmGroupIds, string syncKindCode);

        BusinessResult SaveLogs(List<SyncLog> syncLogs);

        BusinessResult<bool> IsSyncLogActivated();

        BusinessResult<SQLInfos> LoadSQLInfos();

        BusinessResult AddTempDbRight();

        BusinessResult<SyncThresholdParameterCollection> LoadSyncThresholdParameters();

        BusinessResult SaveTreatmentReport(TreatmentReport report);

        BusinessResult<SyncTrackingTableResult> CreateSyncTrackingTable(SyncContext syncContext, SyncAction syncAction);

        /// <summary>
        /// mobilyMode is spelled as in ISyncManagerService; calls with named arguments must use it
        /// as written.
        /// </summary>
        BusinessResult TracePeriodicallyChangeTrackingHistory(Guid syncId, OrganismMobilityMode mobilyMode);

        /// <summary>
        /// Returns a long per SyncConcept, matching ISyncManagerService.
        /// </summary>
        BusinessResult<Dictionary<SyncConcept, long>> GetCTMinValidVersion(IEnumerable<SyncConcept> syncConcepts);
    }
}
