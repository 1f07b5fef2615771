namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>Visitor of the plot violations: one method a kind of violation.</summary>
    public abstract class PlotViolationVisitor
    {
        /// <summary>G16: the plot geometry is not valid.</summary>
        public abstract void Robustness(PlotRobustnessViolation v);

        /// <summary>G18: the geometry of the plot's islet is not valid.</summary>
        public abstract void IsletRobustness(PlotIsletRobustnessViolation v);

        /// <summary>T117: the plot overlaps another plot of its islet.</summary>
        public abstract void Overlap(PlotOverlapViolation v);

        /// <summary>T21: the plot lies outside its islet.</summary>
        public abstract void Outside(OutsidePlotViolation v);

        /// <summary>T22: the plot lies partly outside its islet.</summary>
        public abstract void PartiallyOutside(PartiallyOutsidePlotViolation v);
    }
}
