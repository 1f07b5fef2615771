using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatRiskPhraseService
    /// </summary>
    public interface ISyncPCFormatRiskPhraseService : ISyncService
    {
    }
}
