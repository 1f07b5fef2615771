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
    /// Implements the sync manager contract for the PC exchange format; most server-side steps
    /// return empty or fixed results.
    /// </summary>
    public class SyncPCFormatManagerService : ServiceBase, ISyncPCFormatManagerService
    {
        #region IsyncManager implementation

        public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");

            // The filter must be a DeviceSyncFilter; any other type becomes null and the member
            // access below throws.
            DeviceSyncFilter syncFilterInternal = syncFilter as DeviceSyncFilter;
            SyncPCFormatService syncService = new SyncPCFormatService();

            // Only the first farm group id is used; an empty FarmGroupIds list throws.
            return syncService.GetLastSyncServerVersions(
                syncFilterInternal.SyncDeviceHistoryId,
                syncFilterInternal.FarmGroupIds[0],
                synchronization, null);
        }

        /// <summary>
        /// Returns the last synchronization version for each server task
        /// </summary>
        /// <param name="synchronization"></param>
        /// <param name="syncFilter">Synchronization filter</param>
        /// <returns></returns>
        public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetUpdatedLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");
            
            var syncFilterInternal = syncFilter as DeviceSyncFilter;
            var syncService = new SyncPCFormatService();

            // Same rules as GetLastSynchronizationVersions: the filter must be a DeviceSyncFilter
            // and only FarmGroupIds[0] is read.
            return syncService.GetUpdatedLastSyncServerVersions(
                syncFilterInternal.SyncDeviceHistoryId,
                syncFilterInternal.FarmGroupIds[0],
                synchronization,
                null);
        }

        /// <summary>
        /// Does nothing for the PC format synchronization.
        /// </summary>
        /// <param name="synchronization"></param>
        /// <param name="syncFilter">Synchronization filter.</param>
        /// <returns></returns>
        public BusinessResult UpdateSynchronizationState(Synchronization synchronization, SyncFilter syncFilter)
        {
            return new BusinessResult();
        }

        /// <summary>
        /// Used to add and/or update the versions of the last synchronization to be stored as the new one. For the SyncPC format server side context is not needed.
        /// </summary>
        /// <param name="syncServerId">ID of the synchronization server to update.</param>
        /// <param name="syncDomainId">Synchronization domain ID.</param>
        /// <param name="concept">Synchronized concept.</param>
        /// <param name="syncVersions">Versions to store for the concept. In the Syncro mobility those versions should be the value of CHANGE_TRACKING_CURRENT_VERSION() at the time the request was made</param>
        /// <param name="syncFilter">Synchronization filter.</param>
        /// <returns></returns>
        public BusinessResult AddAndUpdateSynchronizationVersions(Guid syncServerId, int syncDomainId, SyncConcept concept, HashSet<SyncVersions> syncVersions, SyncFilter syncFilter, ConnectBase connect)
        {
            // Versions are stored against the device history id from the filter; syncServerId and
            // connect are not used here.
            return SyncPCFormatService.UpdateLastSyncServerVersion((syncFilter as DeviceSyncFilter).SyncDeviceHistoryId, syncDomainId, concept, syncVersions, null);
        }

        /// <summary>
        /// Used to get the synchronization context of the last synchronization on a specified synchronization server.
        /// </summary>
        /// <param name="syncServerId">ID of the synchronization server to query.</param>
        /// <param name="syncFilter">Synchronization filter.</param>
        /// <returns>ID of the last synchronization context on success, empty ID otherwise.</returns>
        public BusinessResult<Guid> GetContextId(Guid syncServerId, SyncFilter syncFilter)
        {
            DeviceSyncFilter syncFilterInternal = syncFilter as DeviceSyncFilter;

            SyncPCFormatService syncService = new SyncPCFormatService();
            // The context is keyed by the device history id, not by syncServerId.
            return syncService.GetContextId(syncFilterInternal.SyncDeviceHistoryId, null);
        }

        /// <summary>
        /// Does nothing for the PC format synchronization.
        /// </summary>
        /// <param name="syncServerId">ID of the synchronization server to query</param>
        /// <param name="contextId">ID of the synchronization context</param>
        /// <param name="syncFilter">Synchronization filter. </param>
        public BusinessResult UpdateContextId(Guid syncServerId, Guid contextId, SyncFilter syncFilter)
        {
            return new BusinessResult();
        }

        /// <summary>
        /// Return the global version.
        /// </summary>
        /// <returns>The global version. For a PC format sync, this is 0.</returns>
        public BusinessResult<int> GetCurrentVersion()
        {
            // A fixed global version of 0 is returned for the PC format.
            return new BusinessResult<int>() { Value = 0 };
        }

        /// <summary>
        /// Checks that the concepts synchronized with the server must be synchronized.
        /// </summary>
        /// <param name="synchronization">synchronization object containing the concepts to check</param>
        /// <param name="syncFilter">synchronization parameters</param>
        /// <returns>returns false if no concepts synchronized.</returns>
        public BusinessResult<Dictionary<Guid, bool>> GetTablesState(Synchronization synchronization, bool getClientTablesState, SyncFilter syncFilter)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");
            ParameterHelper.CheckNullParameter(syncFilter, "parameters");

            BusinessResult<Dictionary<Guid, bool>> businessResult = new BusinessResult<Dictionary<Guid, bool>>();
            DeviceSyncFilter syncFilterInternal = syncFilter as DeviceSyncFilter;
            List<SyncPCFormatConcept> syncConcepts = new List<SyncPCFormatConcept>();
            SyncPCFormatService syncService = new SyncPCFormatService();

            businessResult.Value = new Dictionary<Guid, bool>();
            // Get all the times we will need the states of tables (for performance)
            foreach (var task in synchronization.Tasks)
            {
                // Each task starts as true, and keeps true when the server reports no state for
                // its concept.
                businessResult.Value.Add(task.Id, true);

                // Only tasks that pull data add their concept to the server query; push-only tasks
                // keep their default true.
                if ((task.ExecutionOptions  & SyncTaskExecutionOptions.PullData) == SyncTaskExecutionOptions.PullData)
                { 
                    // The mapped concept is added once, so several tasks on one concept share a
                    // single server lookup.
                    if (!syncConcepts.Contains(SyncPCFormatDescriptionAttribute.GetValueFromSyncConcept<SyncPCFormatConcept>(task.Concept)))
                    {
                        syncConcepts.Add(SyncPCFormatDescriptionAttribute.GetValueFromSyncConcept<SyncPCFormatConcept>(task.Concept));
                    }
                }
            }

            BusinessResult<Dictionary<SyncPCFormatConcept, bool>> serverTablesStateResult = syncService.GetSyncPCFormatTablesState(syncFilterInternal.SyncDeviceHistoryId, syncConcepts, null);

            businessResult.Merge(serverTablesStateResult);

            // On violations the dictionary is dropped, so callers get null rather than defaults
            // that look valid.
            if (businessResult.HasViolations())
            {
                businessResult.Value = null;
                return businessResult;
            }

            // Puts in the dictionnary of results the correct state for the tables needed
            foreach (var task in synchronization.Tasks)
            {
                // The mapping is done again here because every task is checked, not only the pull
                // tasks.
                SyncPCFormatConcept syncConcept = SyncPCFormatDescriptionAttribute.GetValueFromSyncConcept<SyncPCFormatConcept>(task.Concept);

                // A task whose concept is missing from the server answer keeps true.
                if (serverTablesStateResult.Value.ContainsKey(syncConcept))
                {
                    businessResult.Value[task.Id] = serverTablesStateResult.Value[syncConcept];
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Used to fetch the filter harvest years from the past synchronizations.
        /// </summary>
        /// <param name="parameters">Synchronization parameters.</param>
        /// <returns>A list of the harvest year identifiers.</returns>
        public BusinessResult<List<Guid>> LoadFilterHarvestYearIds(DeviceSyncFilter parameters)
        {
            DeviceSyncFilter syncFilterInternal = parameters as DeviceSyncFilter;
            SyncPCFormatService syncService = new SyncPCFormatService();

            // Harvest years are always read for the server-to-device direction only.
            return syncService.GetFilterHarvestYearIds(syncFilterInternal.SyncDeviceHistoryId, SyncMobilityDirection.ServerToDevice, null);
        }

        /// <summary>
        /// Returns the names of the tables to follow for the given synchronization concepts.
        /// </summary>
        /// <param name="syncConcepts">The synchronization concepts for which we want the tracked tables.</param>
        /// <returns>a dictionnary of tables names (values) indexed by synchronization concepts (keys)</returns>
        public BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> GetChangeTrackingTables(List<SyncConcept> syncConcepts)
        {
            return SynchroDalService.GetSyncConceptLinkedTable(syncConcepts, null);
        }

        /// <summary>
        /// Does nothing for the PC format synchronization.
        /// </summary>
        /// <param name="syncServerId">The id of the sync server</param>
        /// <param name="farmGroupIds">The ids of the farm groups concerned by the synchronization</param>
        /// <param name="syncKindCode">Contains the code of kind of synchronization (ie: FULL_SYNC, SIMPLE_SYNC, INITIAL_SYNC,...)</param>
        /// <returns>An empty business result.</returns>
        public BusinessResult CheckAndAddConceptLastSyncVersions(Guid syncServerId, IEnumerable<Guid> farmGroupIds, string syncKindCode)
        {
            return new BusinessResult();
        }

        /// <summary>
        /// Save last log to server.
        /// </summary>
        /// <param name="syncLogs">Logs to save.</param>
        /// <returns>Business result.</returns>
        public BusinessResult SaveLogs(List<SyncLog> syncLogs)
        {
            return SyncLogDalService.SaveLogs(syncLogs);
        }

        /// <summary>
        /// Check if synclog is activated.
        /// </summary>
        /// <returns>True if the synclog debug parameter is set to 1.</returns>
        public BusinessResult<bool> IsSyncLogActivated()
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            BusinessResult traceLogResult;
            string syncLogActivatedDebugParameter = new SettingsService().GetDebugParamsSettingsValue("TRACE_SYNCLOG", PVContextLevel.GLOBAL, out traceLogResult);

            // On a failed settings read, Value stays at default false, so logging counts as off.
            if (traceLogResult.IsSuccess)
            {
                // Only the exact string "1" turns logging on; a null setting with a success result
                // would throw here.
                result.Value = syncLogActivatedDebugParameter.Equals("1");
            }

            return result;
        }

        /// <summary>
        /// Returns an empty SQL information result.
        /// </summary>
        /// <returns>An empty result.</returns>
        public BusinessResult<SQLInfos> LoadSQLInfos()
        {
            return new BusinessResult<SQLInfos>();
        }

        /// <summary>
        /// Does nothing for the PC format synchronization.
        /// </summary>
        /// <returns>An empty business result.</returns>
        public BusinessResult AddTempDbRight()
        {
            return new BusinessResult();
        }

        /// <summary>
        /// Returns an empty SyncThreshold parameters result.
        /// </summary>
        /// <returns>An empty result.</returns>
        public BusinessResult<SyncThresholdParameterCollection> LoadSyncThresholdParameters()
        {
            return new BusinessResult<SyncThresholdParameterCollection>();
        }

        /// <summary>
        /// Does nothing for the PC format synchronization.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns>An empty business result.</returns>
        public BusinessResult SaveTreatmentReport(TreatmentReport report)
        {
            return new BusinessResult();
        }

        /// <summary>
        /// Returns an empty sync tracking table result.
        /// </summary >
        /// <param name="syncContext">The syncContext.</param>
        /// <param name="syncAction">The syncAction.</param>
        /// <returns>An empty sync tracking table result.</returns>
        public BusinessResult<SyncTrackingTableResult> CreateSyncTrackingTable(SyncContext syncContext, SyncAction syncAction)
        {
            // The result carries an empty tracking table result rather than null, so callers can
            // read Value without a null check.
            return new BusinessResult<SyncTrackingTableResult> { Value = new SyncTrackingTableResult() };
        }

        /// <summary>
        /// Does nothing for the PC format synchronization.
        /// </summary>
        /// <param name="syncId">Id of synchronization</param>
        public BusinessResult TracePeriodicallyChangeTrackingHistory(Guid syncId, OrganismMobilityMode mobilyMode)
        {
            return new BusinessResult();
        }
        #endregion

        /// <summary>
        /// Returns for each sync concept the minimal valid version.
        /// </summary>
        /// <param name="syncConcepts">Sync concepts.</param>
        /// <returns>Min valid version for each concept.</returns>
        public BusinessResult<Dictionary<SyncConcept, long>> GetCTMinValidVersion(IEnumerable<SyncConcept> syncConcepts)
        {
            var result = new BusinessResult<Dictionary<SyncConcept, long>> { Value = new Dictionary<SyncConcept, long>() };

            foreach (var syncConcept in syncConcepts)
            {
                // Every concept gets -1 as its minimal valid version, and a duplicate concept in
                // the input throws on Add.
                result.Value.Add(syncConcept, -1);
            }

            return result;
        }
    }
}
