using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatPhytoService
    /// </summary>
    public interface ISyncPCFormatPhytoService : ISyncService
    {
    }
}
