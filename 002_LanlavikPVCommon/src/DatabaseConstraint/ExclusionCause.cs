namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ExclusionCause, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ExclusionCause
    {
        public const string FK_ExclusionCause_FarmGroup_FarmGroupId = "FK_ExclusionCause_FarmGroup_FarmGroupId";
    }
}
