namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ItemSupplyEntry_SupplyBatchNumber, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ItemSupplyEntry_SupplyBatchNumber
    {
        public const string FK_ItemSupplyEntry_SupplyBatchNumber_SupplyBatchNumber_SupplyBatchNumberId = "FK_ItemSupplyEntry_SupplyBatchNumber_SupplyBatchNumber_SupplyBatchNumberId";
    }
}
