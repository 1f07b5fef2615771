using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Contrat du service SyncPCFormatReferencePointService
    /// </summary>
    public interface ISyncPCFormatReferencePointService : ISyncService
    {
    }
}
