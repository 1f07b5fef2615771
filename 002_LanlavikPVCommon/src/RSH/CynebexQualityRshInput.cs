using System.Collections.Generic;

namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The RSH (nitrogen remaining after harvest) request sent to the Cynebex quality API: its header and the plots.</summary>
    public class CynebexQualityRshInput
    {
        public CynebexQualityRshInputGlobal Global { get; set; }

        public List<CynebexQualityRshInputPlot> Plots { get; set; }
    }
}
