using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSecondaryObjectService
    /// </summary>
    public interface ISyncSecondaryObjectService : ISyncService
    {
    }
}
