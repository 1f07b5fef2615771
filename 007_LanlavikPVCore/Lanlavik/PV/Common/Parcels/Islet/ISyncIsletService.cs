using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>
    /// Contrat du service de synchro offline SyncIsletService
    /// </summary>
    public interface ISyncIsletService : ISyncService
    {
    }
}
