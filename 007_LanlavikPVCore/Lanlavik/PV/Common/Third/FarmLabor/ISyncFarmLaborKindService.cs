using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>
    /// Contrat du service de synchro offline SyncFarmLaborKindService
    /// </summary>
    public interface ISyncFarmLaborKindService : ISyncService
    {
    }
}
