/*
 * Marks a plot lying outside its islet and routes it, through PlotViolation's dispatch, to the
 * plot visitor's Outside handler.
 */
using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>T21: the plot lies outside its islet.</summary>
    public class OutsidePlotViolation : PlotViolation
    {
        public OutsidePlotViolation(Guid plotId)
            : base(plotId)
        {
        }

        public override void Accept(PlotViolationVisitor visitor)
        {
            visitor.Outside(this);
        }
    }
}
