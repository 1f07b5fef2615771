/*
 * Base of islet violations, using double dispatch: the dispatcher first hands over its islet
 * visitor, and each subclass then calls its own handler on that visitor.
 */
using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>A geometry rule broken by an islet.</summary>
    public abstract class IsletViolation : Violation
    {
        protected IsletViolation(Guid isletId)
        {
            IsletId = isletId;
        }

        public Guid IsletId { get; private set; }

        public override void Accept(ViolationDispatcher dispatcher)
        {
            Accept(dispatcher.IsletVisitor);
        }

        public abstract void Accept(IsletViolationVisitor visitor);
    }
}
