using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A plot an action works on.</summary>
    public class ActionPlot
    {
        public Guid PlotId { get; set; }
    }
}
