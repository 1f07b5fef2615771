namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>Visitor of the islet violations: one method a kind of violation.</summary>
    public abstract class IsletViolationVisitor
    {
        /// <summary>G17: the islet geometry is not valid.</summary>
        public abstract void Robustness(IsletRobustnessViolation v);

        /// <summary>T116: the islet overlaps another islet of its farm and harvest year.</summary>
        public abstract void Overlap(IsletOverlapViolation v);

        /// <summary>T30: the islet's plots do not cover it.</summary>
        public abstract void Uncompleted(IsletUncompletedViolation v);
    }
}
