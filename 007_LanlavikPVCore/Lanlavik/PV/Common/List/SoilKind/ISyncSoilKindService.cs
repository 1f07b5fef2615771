using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.SoilKind
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSoilKindService
    /// </summary>
    public interface ISyncSoilKindService : ISyncService
    {
    }
}
