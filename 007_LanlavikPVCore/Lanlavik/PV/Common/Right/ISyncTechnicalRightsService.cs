using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Contrat du service de synchro offline SyncTechnicalRightsService
    /// </summary>
    public interface ISyncTechnicalRightsService : ISyncService
    {
    }
}
