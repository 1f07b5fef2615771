using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSoilAnalysisService
    /// </summary>
    public interface ISyncSoilAnalysisService : ISyncService
    {
    }
}
