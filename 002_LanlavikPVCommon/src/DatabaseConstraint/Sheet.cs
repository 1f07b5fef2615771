namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Sheet, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Sheet
    {
        public const string FK_Sheet_SheetBusinessKind_SheetBusinessKindId = "FK_Sheet_SheetBusinessKind_SheetBusinessKindId";
    }
}
