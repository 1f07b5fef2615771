namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Operation_Equipment, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Operation_Equipment
    {
        public const string FK_Operation_Equipment_Equipment_EquipmentId = "FK_Operation_Equipment_Equipment_EquipmentId";
    }
}
