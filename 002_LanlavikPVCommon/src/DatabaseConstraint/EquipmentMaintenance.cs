namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentMaintenance, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentMaintenance
    {
        public const string FK_EquipmentMaintenance_Equipment_EquipmentId = "FK_EquipmentMaintenance_Equipment_EquipmentId";
        public const string FK_EquipmentMaintenance_HarvestYear_HarvestYearId = "FK_EquipmentMaintenance_HarvestYear_HarvestYearId";
        public const string FK_EquipmentMaintenance_Operation_OperationId = "FK_EquipmentMaintenance_Operation_OperationId";
    }
}
