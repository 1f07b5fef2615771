namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Sheet_Domain, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Sheet_Domain
    {
        public const string FK_Sheet_Domain_SheetDataSource_User_SheetDataSourceUserId = "FK_Sheet_Domain_SheetDataSource_User_SheetDataSourceUserId";
    }
}
