namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Target, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Target
    {
        public const string FK_Target_Target_NationalId = "FK_Target_Target_NationalId";
    }
}
