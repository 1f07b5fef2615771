using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>G18: the geometry of the plot's islet is not valid.</summary>
    public class PlotIsletRobustnessViolation : PlotViolation
    {
        public PlotIsletRobustnessViolation(Guid plotId)
            : base(plotId)
        {
        }

        public override void Accept(PlotViolationVisitor visitor)
        {
            visitor.IsletRobustness(this);
        }
    }
}
