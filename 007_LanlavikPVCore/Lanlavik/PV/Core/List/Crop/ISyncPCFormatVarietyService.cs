using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Contrat du service SyncPCFormatVarietyService
    /// </summary>
    public interface ISyncPCFormatVarietyService : ISyncService
    {
    }
}
