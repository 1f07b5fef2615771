using System.IO;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// A synchronisation file sent to be kept with its device synchronisation.
    /// </summary>
    public class SetSyncStreamParameters : SyncStreamParameters
    {
        /// <summary>The file kept.</summary>
        public Stream SendStream { get; set; }

        /// <summary>The file as the device sent it, when it was converted before being kept; null otherwise.</summary>
        public Stream OriginSendStream { get; set; }
    }
}
