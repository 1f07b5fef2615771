namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table WanakaOrder_Plot, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class WanakaOrder_Plot
    {
        public const string FK_WanakaOrder_Plot_Plot_PlotId = "FK_WanakaOrder_Plot_Plot_PlotId";
        public const string FK_WanakaOrder_Plot_WanakaOrder_WanakaOrderId = "FK_WanakaOrder_Plot_WanakaOrder_WanakaOrderId";
    }
}
