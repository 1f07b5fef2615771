namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PlotResult, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PlotResult
    {
        public const string FK_PlotResult_Plot_PlotId = "FK_PlotResult_Plot_PlotId";
    }
}
