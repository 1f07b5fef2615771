namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupport_Supply, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupport_Supply
    {
        public const string FK_ActionSupport_Supply_ActionSupport_SupportId_ActionId_DomainId = "FK_ActionSupport_Supply_ActionSupport_SupportId_ActionId_DomainId";
        public const string FK_ActionSupport_Supply_Supply_SupplyId = "FK_ActionSupport_Supply_Supply_SupplyId";
    }
}
