namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentRepartition, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentRepartition
    {
        public const string FK_EquipmentRepartition_Equipment_EquipmentId = "FK_EquipmentRepartition_Equipment_EquipmentId";
        public const string FK_EquipmentRepartition_Farm_FarmId = "FK_EquipmentRepartition_Farm_FarmId";
        public const string FK_EquipmentRepartition_HarvestYear_HarvestYearId = "FK_EquipmentRepartition_HarvestYear_HarvestYearId";
    }
}
