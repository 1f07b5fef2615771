using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.UsedConcept
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatUsedConceptService
    /// </summary>
    public interface ISyncPCFormatUsedConceptService : ISyncService
    {
    }
}
