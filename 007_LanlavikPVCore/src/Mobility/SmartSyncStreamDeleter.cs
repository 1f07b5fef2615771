/*
 * Deletes one task instance's Smart sync-history rows when a sync ends. Deletion is skipped when
 * the current configuration is a test configuration or the TRACE_DEVICESYNC debug parameter is
 * "1". Each step merges its result into the shared BR, so callers read BR after Delete to see
 * whether the reads and the deletion succeeded.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using System;
using System.Data.Common;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Supprime les flux de synchronisation Smart en fin de synchronisation
    /// </summary>
    public class SmartSyncStreamDeleter
    {
        private readonly SettingsService _settingsService = new SettingsService();
        private readonly SyncDeviceHistoryService _syncDeviceHistoryService = new SyncDeviceHistoryService();
        private Guid _taskPVInstanceId;

        /// <summary>
        /// Collects the results of the settings read, the first-sync query and the deletion. It is
        /// never reset, so a failure in an earlier step also makes any later check on BR.IsSuccess
        /// return false.
        /// </summary>
        public BusinessResult BR { get; } = new BusinessResult();

        public SmartSyncStreamDeleter(Guid taskPVInstanceId)
        {
            _taskPVInstanceId = taskPVInstanceId;
        }

        private static bool IsCurrentConfigTest() => Common.ContextHelper.IsCurrentConfigTest();

        private bool IsDebugTraceDeviceSyncEnable()
        {
            BusinessResult br = null;
            string debugParam = _settingsService.GetDebugParamsSettingsValue("TRACE_DEVICESYNC", PVContextLevel.GroupSetter, out br);
            BR.Merge(br);
            // If the settings read failed, tracing counts as disabled, so Delete still goes ahead.
            return BR.IsSuccess && debugParam == "1";
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so in a test configuration the debug setting is never
        /// read.
        /// </summary>
        private bool IsDeleteNeeded() => IsCurrentConfigTest() == false && IsDebugTraceDeviceSyncEnable() == false;

        private bool IsFirstSmartSync()
        {
            var br = SyncDeviceHistoryService.IsFirstSmartSync(_taskPVInstanceId);
            BR.Merge(br);
            // Tests the merged BR rather than br alone, so any earlier failure makes this false
            // and Merged rows are then kept.
            return  BR.IsSuccess && br.Value;
        }

        private void DeleteData()
        {
            SyncDeviceHistoryFilter filter = new SyncDeviceHistoryFilter();

            filter.TaskPVInstanceIds.Add(_taskPVInstanceId);
            filter.SyncMobilityDirections.Add(SyncMobilityDirection.Export);
            filter.SyncMobilityDirections.Add(SyncMobilityDirection.Import);
            filter.SyncMobilityDirections.Add(SyncMobilityDirection.Bidirectional);
            filter.SyncFileKinds.Add(SyncFileKind.Smart);
            // On the first Smart sync, Merged rows are deleted as well as Smart rows; otherwise
            // only Smart rows are deleted.
            if(IsFirstSmartSync())
            {
                filter.SyncFileKinds.Add(SyncFileKind.Merged);
            }

            // Suppression des lignes correspondantes
            BR.Merge(_syncDeviceHistoryService.DeleteData(filter));
        }

        public void Delete()
        {
            if(IsDeleteNeeded()) { DeleteData(); }
        }
    }
}
