using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// What a device synchronisation works on: its history row, the kind of device, the farm groups (of the
    /// sync filter) and the harvest years to send. The three IsSync*HarvestYear flags are 1 when that harvest
    /// year (current, previous, next) is sent, as the device's sync settings store them.
    /// </summary>
    public class DeviceSyncFilter : SyncMessageParameters
    {
        public Guid SyncDeviceHistoryId { get; set; }

        public DeviceSyncKind DeviceSyncKind { get; set; }

        public List<Guid> HarvestYearIds { get; set; } = new List<Guid>();

        /// <summary>The device works alone, with no desktop: every harvest year it holds is kept.</summary>
        public bool IsMobileOnlyMode { get; set; }

        public short? IsSyncCurrentHarvestYear { get; set; }

        public short? IsSyncPreviousHarvestYear { get; set; }

        public short? IsSyncNextHarvestYear { get; set; }

        public bool SyncReferentialUnit { get; set; }

        /// <summary>Parts of the advices the device reads.</summary>
        public Advice.AdviceInfoLevel AdviceInfoLevel { get; set; }

        /// <summary>The used concepts the device asks for.</summary>
        public UsedConcept.SyncUsedConcept UsedConceptToSync { get; set; }
    }
}
