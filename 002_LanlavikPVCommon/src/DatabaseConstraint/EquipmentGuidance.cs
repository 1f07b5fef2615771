namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table EquipmentGuidance, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class EquipmentGuidance
    {
        public const string FK_EquipmentGuidance_Equipment_EquipmentId = "FK_EquipmentGuidance_Equipment_EquipmentId";
    }
}
