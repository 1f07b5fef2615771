using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Contrat du service SyncPCFormatReferenceLineService
    /// </summary>
    public interface ISyncPCFormatReferenceLineService : ISyncService
    {
    }
}
