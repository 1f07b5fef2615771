using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Contrat du service SyncPCFormatSoilKindService
    /// </summary>
    public interface ISyncPCFormatSoilKindService : ISyncService
    {
    }
}
