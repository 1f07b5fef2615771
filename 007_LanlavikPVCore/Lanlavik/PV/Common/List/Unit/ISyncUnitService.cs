using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Contrat du service de synchro offline SyncUnitService
    /// </summary>
    public interface ISyncUnitService : ISyncService
    {
    }
}
