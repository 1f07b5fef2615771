using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>
    /// Contrat du service de synchro offline SyncFarmLaborService
    /// </summary>
    public interface ISyncFarmLaborService : ISyncService
    {
    }
}
