namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentMaintenanceSupplier, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentMaintenanceSupplier
    {
        public const string FK_EquipmentMaintenanceSupplier_Third_ThirdId = "FK_EquipmentMaintenanceSupplier_Third_ThirdId";
    }
}
