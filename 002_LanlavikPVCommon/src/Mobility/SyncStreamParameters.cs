using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Which synchronisation file of a device synchronisation is asked for: the synchronisation, its direction and the kind of file.
    /// </summary>
    public class SyncStreamParameters
    {
        /// <summary>Id of the device synchronisation (PV.SyncDeviceHistory).</summary>
        public Guid SyncId { get; set; }

        public SyncMobilityDirection Direction { get; set; }

        public SyncFileKind FileKind { get; set; }
    }
}
