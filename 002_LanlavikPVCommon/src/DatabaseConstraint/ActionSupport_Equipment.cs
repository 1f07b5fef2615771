namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupport_Equipment, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupport_Equipment
    {
        public const string FK_ActionSupport_Equipment_ActionSupport_SupportId_ActionId_DomainId = "FK_ActionSupport_Equipment_ActionSupport_SupportId_ActionId_DomainId";
        public const string FK_ActionSupport_Equipment_Equipment_EquipmentId = "FK_ActionSupport_Equipment_Equipment_EquipmentId";
    }
}
