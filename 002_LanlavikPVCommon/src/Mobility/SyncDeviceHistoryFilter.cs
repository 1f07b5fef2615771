using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Which exchange data of device synchronisations to delete: the synchronisations (by id, else by task run) and the
    /// file kinds and directions concerned.
    /// </summary>
    public class SyncDeviceHistoryFilter
    {
        public List<Guid> SyncDeviceHistoryIds { get; } = new List<Guid>();

        public List<Guid> TaskPVInstanceIds { get; } = new List<Guid>();

        public List<SyncFileKind> SyncFileKinds { get; } = new List<SyncFileKind>();

        public List<SyncMobilityDirection> SyncMobilityDirections { get; } = new List<SyncMobilityDirection>();
    }
}
