using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>A soil analysis with its map object (a secondary object copied into soil analyses).</summary>
    public class SoilAnalysisMapObject
    {
        public SoilAnalysis SoilAnalysis { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
