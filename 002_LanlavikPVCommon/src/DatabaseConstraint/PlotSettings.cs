namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PlotSettings, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PlotSettings
    {
        public const string FK_PlotSettings_Third_ThirdId = "FK_PlotSettings_Third_ThirdId";
    }
}
