/*
 * Marks one plot as lying partly outside its islet; a plot visitor that accepts it has its
 * PartiallyOutside method called with it.
 */
using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>T22: the plot lies partly outside its islet.</summary>
    public class PartiallyOutsidePlotViolation : PlotViolation
    {
        public PartiallyOutsidePlotViolation(Guid plotId)
            : base(plotId)
        {
        }

        public override void Accept(PlotViolationVisitor visitor)
        {
            visitor.PartiallyOutside(this);
        }
    }
}
