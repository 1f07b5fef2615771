using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>
    /// Contrat du service de synchro offline SyncDocumentService
    /// </summary>
    public interface ISyncDocumentService : ISyncService
    {
    }
}
