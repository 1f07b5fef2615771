using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Contrat du service de synchro offline SyncAdviceModeAspectService
    /// </summary>
    public interface ISyncAdviceModeAspectService : ISyncService
    {
    }
}
