/*
 * A named List of LookupAnalysisDataMethod items that adds nothing to List.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    public class LookupAnalysisDataMethodCollection : List<LookupAnalysisDataMethod>
    {
    }
}
