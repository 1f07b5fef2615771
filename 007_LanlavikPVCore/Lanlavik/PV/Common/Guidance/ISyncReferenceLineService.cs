using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>
    /// Contrat du service de synchro offline SyncReferenceLineService
    /// </summary>
    public interface ISyncReferenceLineService : ISyncService
    {
    }
}
