/*
 * Named list of SoilAnalysis items, built empty or as a copy of a given sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>A list of soil analyses.</summary>
    public class SoilAnalysisCollection : List<SoilAnalysis>
    {
        public SoilAnalysisCollection()
        {
        }

        /// <summary>
        /// The items are copied in, so later changes to the source sequence are not seen here.
        /// </summary>
        public SoilAnalysisCollection(IEnumerable<SoilAnalysis> soilAnalyses)
            : base(soilAnalyses)
        {
        }
    }
}
