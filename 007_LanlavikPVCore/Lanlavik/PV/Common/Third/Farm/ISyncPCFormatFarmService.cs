using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatFarmService
    /// </summary>
    public interface ISyncPCFormatFarmService : ISyncService
    {
    }
}
