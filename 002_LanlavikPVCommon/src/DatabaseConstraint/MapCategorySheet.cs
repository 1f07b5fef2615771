namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table MapCategorySheet, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class MapCategorySheet
    {
        public const string FK_MapCategorySheet_MapCategory_MapCategoryId = "FK_MapCategorySheet_MapCategory_MapCategoryId";
        public const string FK_MapCategorySheet_Sheet_SheetId = "FK_MapCategorySheet_Sheet_SheetId";
    }
}
