using System;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>A plot of a Wanaka order.</summary>
    public class WanakaOrderPlot
    {
        public Guid PlotId { get; set; }
    }
}
