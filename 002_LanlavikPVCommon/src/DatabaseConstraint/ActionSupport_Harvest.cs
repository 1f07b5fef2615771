namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupport_Harvest, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupport_Harvest
    {
        public const string FK_ActionSupport_Harvest_ActionSupport_SupportId_ActionId_DomainId = "FK_ActionSupport_Harvest_ActionSupport_SupportId_ActionId_DomainId";
        public const string FK_ActionSupport_Harvest_Harvest_HarvestId = "FK_ActionSupport_Harvest_Harvest_HarvestId";
    }
}
