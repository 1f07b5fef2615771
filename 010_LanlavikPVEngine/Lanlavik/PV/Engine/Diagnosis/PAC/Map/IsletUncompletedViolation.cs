using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>T30: the islet's plots do not cover it.</summary>
    public class IsletUncompletedViolation : IsletViolation
    {
        public IsletUncompletedViolation(Guid isletId)
            : base(isletId)
        {
        }

        public override void Accept(IsletViolationVisitor visitor)
        {
            visitor.Uncompleted(this);
        }
    }
}
