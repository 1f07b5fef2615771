namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Document_Report, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Document_Report
    {
        public const string FK_Document_Report_Report_ReportId = "FK_Document_Report_Report_ReportId";
    }
}
