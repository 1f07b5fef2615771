using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.City
{
    /// <summary>
    /// Contrat du service de synchro offline SyncCityPVService
    /// </summary>
    public interface ISyncCityPVService : ISyncService
    {
    }
}
