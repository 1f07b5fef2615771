using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>T116: the islet overlaps another islet of its farm and harvest year.</summary>
    public class IsletOverlapViolation : IsletViolation
    {
        public IsletOverlapViolation(Guid isletId)
            : base(isletId)
        {
        }

        public override void Accept(IsletViolationVisitor visitor)
        {
            visitor.Overlap(this);
        }
    }
}
