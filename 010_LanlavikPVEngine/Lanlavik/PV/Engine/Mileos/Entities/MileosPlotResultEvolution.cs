using System;

namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>How the advice of a plot changed when Mileos indices were saved (the advice before and after, and where the result came from).</summary>
    public class MileosPlotResultEvolution
    {
        public Guid PlotId { get; set; }

        public string OldAdvice { get; set; }

        public string NewAdvice { get; set; }

        public int OriginId { get; set; }
    }
}
