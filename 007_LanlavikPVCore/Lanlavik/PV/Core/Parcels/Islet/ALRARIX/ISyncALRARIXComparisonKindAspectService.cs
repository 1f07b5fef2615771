using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Islet.ALRARIX
{
    /// <summary>
    /// Contrat du service de synchro offline SyncALRARIXComparisonKindAspectService
    /// </summary>
    public interface ISyncALRARIXComparisonKindAspectService : ISyncService
    {
    }
}
