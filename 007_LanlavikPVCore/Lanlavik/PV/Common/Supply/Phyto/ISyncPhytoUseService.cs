using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPhytoUseService
    /// </summary>
    public interface ISyncPhytoUseService : ISyncService
    {
    }
}
