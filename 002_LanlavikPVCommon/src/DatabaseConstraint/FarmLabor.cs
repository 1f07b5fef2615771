namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table FarmLabor, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class FarmLabor
    {
        public const string FK_FarmLabor_FarmGroup_FarmGroupId = "FK_FarmLabor_FarmGroup_FarmGroupId";
    }
}
