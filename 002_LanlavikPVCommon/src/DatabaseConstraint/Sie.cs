namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Sie, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Sie
    {
        public const string FK_Sie_Farm_FarmId = "FK_Sie_Farm_FarmId";
        public const string FK_Sie_Islet_IsletId = "FK_Sie_Islet_IsletId";
    }
}
