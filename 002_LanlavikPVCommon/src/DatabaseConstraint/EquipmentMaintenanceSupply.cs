namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentMaintenanceSupply, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentMaintenanceSupply
    {
        public const string FK_EquipmentMaintenanceSupply_OtherSupply_OtherSupplyId = "FK_EquipmentMaintenanceSupply_OtherSupply_OtherSupplyId";
    }
}
