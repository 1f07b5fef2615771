using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// The last synchronised versions (client and server) of one concept in one domain, copied into a new domain.
    /// </summary>
    public class SyncVersionsInitializationInfo
    {
        public int DomainId { get; set; }

        public SyncConcept Concept { get; set; }

        public long LastClientSyncVersion { get; set; }

        public long LastServerSyncVersion { get; set; }
    }
}
