namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Third_FarmGroup, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Third_FarmGroup
    {
        public const string FK_Third_FarmGroup_FarmGroup_FarmGroupId = "FK_Third_FarmGroup_FarmGroup_FarmGroupId";
        public const string FK_Third_FarmGroup_Third_ThirdId = "FK_Third_FarmGroup_Third_ThirdId";
    }
}
