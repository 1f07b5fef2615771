namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PlotPAC, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PlotPAC
    {
        public const string FK_PlotPAC_Plot_AssociatedSpecificationPlotPACId = "FK_PlotPAC_Plot_AssociatedSpecificationPlotPACId";
    }
}
