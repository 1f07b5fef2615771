using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.UsedConcept
{
    /// <summary>
    /// Contrat du service de synchro offline SyncUsedConceptService
    /// </summary>
    public interface ISyncUsedConceptService : ISyncService
    {
    }
}
