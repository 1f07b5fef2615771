using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// One synchronisation of a device with a folder (PV.SyncDeviceHistory): who and what synchronised, when, the task
    /// run it belongs to, its current step and progress, and which exchange files it holds.
    /// </summary>
    public class SyncDeviceHistory
    {
        public Guid Id { get; set; }

        public Guid ThirdId { get; set; }

        /// <summary>The folder (farm group) synchronised.</summary>
        public Guid FolderId { get; set; }

        public Guid? TaskPVLogId { get; set; }

        public Guid? TaskPVInstanceId { get; set; }

        public DateTime SyncDate { get; set; }

        public DateTime EndingDate { get; set; }

        public string DeviceName { get; set; }

        public DeviceSyncKind DeviceSyncKind { get; set; }

        public string CurrentSyncLabel { get; set; }

        /// <summary>Progress of the current step, 0 to 100.</summary>
        public int CurrentSyncStatePercent { get; set; }

        /// <summary>Current status id of the synchronisation (0 when none is recorded).</summary>
        public int SyncState { get; set; }

        public bool HasJSONFileIn { get; set; }

        public bool HasXMLFileIn { get; set; }

        public bool HasJSONFileOut { get; set; }

        public bool HasXMLFileOut { get; set; }

        public bool HasOriginFileIn { get; set; }

        public Guid? ContextId { get; set; }

        public Guid? OriginId { get; set; }
    }
}
