namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table SheetLabel, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class SheetLabel
    {
        public const string FK_SheetLabel_Variable_VariableId = "FK_SheetLabel_Variable_VariableId";
    }
}
