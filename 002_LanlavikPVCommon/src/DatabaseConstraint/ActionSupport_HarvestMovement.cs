namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupport_HarvestMovement, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupport_HarvestMovement
    {
        public const string FK_ActionSupport_HarvestMovement_ActionSupport_Harvest_ActionId_SupportId_HarvestId_DomainId = "FK_ActionSupport_HarvestMovement_ActionSupport_Harvest_ActionId_SupportId_HarvestId_DomainId";
        public const string FK_ActionSupport_HarvestMovement_Third_ThirdId = "FK_ActionSupport_HarvestMovement_Third_ThirdId";
    }
}
