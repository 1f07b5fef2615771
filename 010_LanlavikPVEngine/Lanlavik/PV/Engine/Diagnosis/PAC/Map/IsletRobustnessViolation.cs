/*
 * Marks an islet whose geometry failed the robustness check and routes it to the islet visitor's
 * Robustness handler.
 */
using System;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>G17: the islet geometry is not valid.</summary>
    public class IsletRobustnessViolation : IsletViolation
    {
        public IsletRobustnessViolation(Guid isletId)
            : base(isletId)
        {
        }

        public override void Accept(IsletViolationVisitor visitor)
        {
            visitor.Robustness(this);
        }
    }
}
