using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Contrat du service de synchro offline SyncReferentialService
    /// </summary>
    public interface ISyncReferentialService : ISyncService
    {
    }
}
