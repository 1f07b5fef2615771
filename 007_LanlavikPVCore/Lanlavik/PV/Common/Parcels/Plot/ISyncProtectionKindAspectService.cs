using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Contrat du service de synchro offline SyncProtectionKindAspectService
    /// </summary>
    public interface ISyncProtectionKindAspectService : ISyncService
    {
    }
}
