namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table AsyncPrintingSettings, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class AsyncPrintingSettings
    {
        public const string FK_AsyncPrintingSettings_DocumentCategory_DocumentCategoryId = "FK_AsyncPrintingSettings_DocumentCategory_DocumentCategoryId";
    }
}
