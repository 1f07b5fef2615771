using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Contrat du service SyncPCFormatCropService
    /// </summary>
    public interface ISyncPCFormatCropService : ISyncService
    {
    }
}
