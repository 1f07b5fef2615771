using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Sync message parameters specific to soil analysis
    /// </summary>
    public class SyncSoilAnalysisMessageParameters : SyncMessageParameters
    {
    }
}
