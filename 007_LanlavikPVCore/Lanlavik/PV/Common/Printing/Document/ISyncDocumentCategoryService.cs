using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>
    /// Contrat du service de synchro offline SyncDocumentCategoryService
    /// </summary>
    public interface ISyncDocumentCategoryService : ISyncService
    {
    }
}
