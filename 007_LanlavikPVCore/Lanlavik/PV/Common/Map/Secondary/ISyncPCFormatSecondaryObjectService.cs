using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatSecondaryObjectService
    /// </summary>
    public interface ISyncPCFormatSecondaryObjectService : ISyncService
    {
    }
}
