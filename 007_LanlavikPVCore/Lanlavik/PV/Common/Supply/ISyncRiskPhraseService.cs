using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncRiskPhraseService
    /// </summary>
    public interface ISyncRiskPhraseService : ISyncService
    {
    }
}
