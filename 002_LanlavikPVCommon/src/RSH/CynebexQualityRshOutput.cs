using System.Collections.Generic;

namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The RSH answer: a result for each plot sent.</summary>
    public class CynebexQualityRshOutput
    {
        public List<CynebexQualityRshOutputPlot> Data { get; set; }
    }
}
