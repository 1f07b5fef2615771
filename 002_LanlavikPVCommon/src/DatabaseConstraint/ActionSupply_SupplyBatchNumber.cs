namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupply_SupplyBatchNumber, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupply_SupplyBatchNumber
    {
        public const string FK_ActionSupply_SupplyBatchNumber_SupplyBatchNumber_SupplyBatchNumberId = "FK_ActionSupply_SupplyBatchNumber_SupplyBatchNumber_SupplyBatchNumberId";
    }
}
