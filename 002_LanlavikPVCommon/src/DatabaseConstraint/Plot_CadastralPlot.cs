namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Plot_CadastralPlot, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Plot_CadastralPlot
    {
        public const string FK_Plot_CadastralPlot_CadastralPlot_CadastralPlotId = "FK_Plot_CadastralPlot_CadastralPlot_CadastralPlotId";
    }
}
