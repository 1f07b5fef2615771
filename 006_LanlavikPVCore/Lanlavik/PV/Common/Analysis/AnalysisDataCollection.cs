using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>The analysis data (reference ranges and default units) of the domain.</summary>
    public class AnalysisDataCollection : List<AnalysisData>
    {
    }
}
