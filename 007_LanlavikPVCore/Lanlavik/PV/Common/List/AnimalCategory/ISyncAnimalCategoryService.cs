using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>
    /// Contrat du service de synchro offline SyncAnimalCategoryService
    /// </summary>
    public interface ISyncAnimalCategoryService : ISyncService
    {
    }
}
