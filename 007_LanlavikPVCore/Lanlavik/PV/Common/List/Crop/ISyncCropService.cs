using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>
    /// Contrat du service de synchro offline SyncCropService
    /// </summary>
    public interface ISyncCropService : ISyncService
    {
    }
}
