/*
 * Declares the sync device history contract, with most calls keyed by a sync device history id and
 * some by a task PV instance id or third ids. It covers loading histories and updating their
 * identity, state and status. It also covers reading and writing the sync state on the server, and
 * deleting histories, tasks, files and temporary streams.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Contrat du service SyncDeviceHistoryService
    /// </summary>
    public interface ISyncDeviceHistoryService
    {
        BusinessResult<SyncDeviceHistoryCollection> LoadSyncParameters(Guid taskPVInstanceId, Guid syncDeviceHistoryId);

        /// <summary>
        /// Reports its outcome through an out BusinessResult, as DeleteHistory and DeleteSyncTask
        /// do.
        /// </summary>
        void UpdateHasBeenDisplay(Guid syncId, out BusinessResult businessResult);

        BusinessResult<List<SyncDeviceHistory>> LoadHistories(List<Guid> sdhIds, List<Guid> thirdIds);

        BusinessResult<List<SyncDeviceHistory>> LoadHistoriesFromThirdIds(List<Guid> thirdIds);

        BusinessResult<SyncDeviceHistory> AddHistory(SyncDeviceHistory deviceHistory);

        BusinessResult UpdateHistory(Guid syncDeviceHistoryId, Guid taskPVInstanceId, Guid? contextId, Guid? originId);

        BusinessResult UpdateIdentityHistory(Guid syncDeviceHistoryId, Guid? contextId, Guid? originId);

        /// <summary>
        /// Two overloads name the state either as a SyncConcept or as a string, each with a
        /// percent.
        /// </summary>
        BusinessResult UpdateSyncStateOnServer(Guid syncDeviceHistoryId, SyncConcept syncStateName, int syncStatePercent);

        BusinessResult UpdateSyncStateOnServer(Guid syncDeviceHistoryId, string syncStateName, int syncStatePercent);

        /// <summary>
        /// Returns the state name, percent and status id through out parameters beside the
        /// BusinessResult.
        /// </summary>
        BusinessResult GetSyncStateOnServer(Guid syncDeviceHistoryId, out string syncStateName, out int syncStatePercent, out string statusId);

        void DeleteHistory(SyncDeleteMode syncDeleteMode, bool keepComplete, List<Guid> idsToDelete, out BusinessResult businessResult);

        void DeleteSyncTask(SyncDeleteMode syncDeleteMode, bool keepComplete, List<Guid> idsToDelete, out BusinessResult businessResult);

        BusinessResult<bool> IsTaskPVBusinessLogEmpty(Guid taskPVLogId);

        /// <summary>
        /// Both ids are nullable, so a caller may pass either one.
        /// </summary>
        BusinessResult UpdateCurrentStatusId(Guid? syncDeviceHistoryId, Guid? taskPVInstanceId, int currentStatusId);

        BusinessResult DeleteFile(List<Guid> syncDeviceHistoryIds, SyncFileKind syncFileKind, SyncMobilityDirection syncMobilityDirection);

        BusinessResult CleanHistory();

        /// <summary>
        /// Returns a HashSet, so each history id appears once.
        /// </summary>
        BusinessResult<HashSet<Guid>> LoadSyncDeviceHistoryIdsFromTaskPVInstanceIds(IEnumerable<Guid> taskPVInstanceIds);

        BusinessResult DeleteData(SyncDeviceHistoryFilter syncDeviceHistoryFilter);

        BusinessResult<bool> HasLastSyncServerVersionsInXmlFileIn(Guid syncDeviceHistoryId);

        BusinessResult<Dictionary<string, List<int>>> GetJsonOutPartionning(Guid sdhId);

        BusinessResult DeleteSmartSyncStream(Guid taskPVInstanceId);

        BusinessResult DeleteSyncDeviceSwitchedIds(HashSet<Guid> syncDeviceHistoryIds);
    }
}
