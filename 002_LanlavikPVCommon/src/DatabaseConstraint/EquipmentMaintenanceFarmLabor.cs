namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentMaintenanceFarmLabor, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentMaintenanceFarmLabor
    {
        public const string FK_EquipmentMaintenanceFarmLabor_FarmLabor_FarmLaborId = "FK_EquipmentMaintenanceFarmLabor_FarmLabor_FarmLaborId";
    }
}
