namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>
    /// Pair of visitors a <see cref="Violation"/> is sent to: islet violations go to the islet visitor, plot violations
    /// to the plot visitor.
    /// </summary>
    public class ViolationDispatcher
    {
        public ViolationDispatcher(IsletViolationVisitor isletVisitor, PlotViolationVisitor plotVisitor)
        {
            IsletVisitor = isletVisitor;
            PlotVisitor = plotVisitor;
        }

        public IsletViolationVisitor IsletVisitor { get; private set; }

        public PlotViolationVisitor PlotVisitor { get; private set; }
    }
}
