using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>T117: the plot overlaps another plot of its islet.</summary>
    public class PlotOverlapViolation : PlotViolation
    {
        public PlotOverlapViolation(Guid plotId)
            : base(plotId)
        {
        }

        public override void Accept(PlotViolationVisitor visitor)
        {
            visitor.Overlap(this);
        }
    }
}
