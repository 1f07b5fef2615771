using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>A method of analysis (PV_System.AnalysisMethod) in a lookup, with the analysed data it applies to.</summary>
    public class LookupAnalysisDataMethod
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>Ids of the analysis data (<see cref="Lanlavik.PV.Common.Analysis.AnalysisData"/>) measured by this
        /// method.</summary>
        public List<int> AnalysisDataIds { get; set; } = new List<int>();
    }
}
