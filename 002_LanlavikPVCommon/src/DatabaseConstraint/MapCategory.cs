namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table MapCategory, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class MapCategory
    {
        public const string FK_MapCategory_SheetCategory_SheetCategoryId = "FK_MapCategory_SheetCategory_SheetCategoryId";
    }
}
