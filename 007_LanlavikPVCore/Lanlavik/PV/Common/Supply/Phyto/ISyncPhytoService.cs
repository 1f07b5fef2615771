using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPhytoService
    /// </summary>
    public interface ISyncPhytoService : ISyncService
    {
    }
}
