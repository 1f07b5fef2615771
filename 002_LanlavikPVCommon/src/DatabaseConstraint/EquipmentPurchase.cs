namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentPurchase, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentPurchase
    {
        public const string FK_EquipmentPurchase_Equipment_EquipmentId = "FK_EquipmentPurchase_Equipment_EquipmentId";
        public const string FK_EquipmentPurchase_HarvestYear_HarvestYearId = "FK_EquipmentPurchase_HarvestYear_HarvestYearId";
    }
}
