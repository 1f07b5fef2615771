using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Synchronisation settings of a device user (PV.SyncSettings): which harvest years and action dates are sent,
    /// how many farm groups at most, the days and cancellations left, the last checks, and the farm groups of the sync
    /// basket (the basket before the change is kept to send the difference). The execution mode comes from the sync task.
    /// </summary>
    public class SyncSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public short IsSyncPreviousHarvestYear { get; set; }

        public short IsSyncCurrentHarvestYear { get; set; }

        public short IsSyncNextHarvestYear { get; set; }

        public short EnableActionDateFilter { get; set; }

        public DateTime? StartingActionFilterDate { get; set; }

        public DateTime? EndingActionFilterDate { get; set; }

        public short FarmGroupThreshold { get; set; }

        public short SyncDaysLeft { get; set; }

        public short CancelCountLeft { get; set; }

        public short SyncOnOrganismMobilityModeChanged { get; set; }

        public bool IsRealizedActionReadonly { get; set; }

        public DateTime? LastCheckedDate { get; set; }

        public DateTime? LastFinishedDate { get; set; }

        public TaskPVExecutionMode ExecutionMode { get; set; }

        public HashSet<Guid> SyncBasketFarmGroupIds { get; set; }

        public HashSet<Guid> OldSyncBasketFarmGroupIds { get; set; }
    }
}
