/*
 * Base of plot violations, using double dispatch: the dispatcher hands over its plot visitor, and
 * each subclass then calls its own handler, keeping the broken plot's id.
 */
using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>A geometry rule broken by a plot.</summary>
    public abstract class PlotViolation : Violation
    {
        protected PlotViolation(Guid plotId)
        {
            PlotId = plotId;
        }

        public Guid PlotId { get; private set; }

        public override void Accept(ViolationDispatcher dispatcher)
        {
            Accept(dispatcher.PlotVisitor);
        }

        public abstract void Accept(PlotViolationVisitor visitor);
    }
}
