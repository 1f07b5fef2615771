namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table OtherSupply, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class OtherSupply
    {
        public const string FK_OtherSupply_FarmGroup_FarmGroupId = "FK_OtherSupply_FarmGroup_FarmGroupId";
        public const string FK_OtherSupply_Supply_SupplyId = "FK_OtherSupply_Supply_SupplyId";
    }
}
