namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table SecondaryObject, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class SecondaryObject
    {
        public const string FK_SecondaryObject_FarmGroup_FarmGroupId = "FK_SecondaryObject_FarmGroup_FarmGroupId";
    }
}
