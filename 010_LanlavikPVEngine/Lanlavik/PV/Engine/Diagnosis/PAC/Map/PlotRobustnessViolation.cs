/*
 * Marks a plot whose geometry failed the robustness check and routes it to the plot visitor's
 * Robustness handler.
 */
using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>G16: the plot geometry is not valid.</summary>
    public class PlotRobustnessViolation : PlotViolation
    {
        public PlotRobustnessViolation(Guid plotId)
            : base(plotId)
        {
        }

        public override void Accept(PlotViolationVisitor visitor)
        {
            visitor.Robustness(this);
        }
    }
}
