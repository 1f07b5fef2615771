namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupport_Third, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupport_Third
    {
        public const string FK_ActionSupport_Third_ActionSupport_SupportId_ActionId_DomainId = "FK_ActionSupport_Third_ActionSupport_SupportId_ActionId_DomainId";
        public const string FK_ActionSupport_Third_Third_ThirdId = "FK_ActionSupport_Third_Third_ThirdId";
    }
}
