namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table OperationPrice, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class OperationPrice
    {
        public const string FK_OperationPrice_FarmGroup_FarmGroupId = "FK_OperationPrice_FarmGroup_FarmGroupId";
    }
}
