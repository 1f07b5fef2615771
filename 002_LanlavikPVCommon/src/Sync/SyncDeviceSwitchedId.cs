using System;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// During a device synchronisation, an id of a concept that was swept and replaced by the one kept
    /// (PV.SyncDeviceSwitchedIds).
    /// </summary>
    public class SyncDeviceSwitchedId
    {
        public Guid Id { get; set; }

        public Guid SyncDeviceHistoryId { get; set; }

        public string SwitchedId { get; set; }

        public string KeptId { get; set; }

        public Concept Concept { get; set; }
    }
}
