namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupport, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupport
    {
        public const string FK_ActionSupport_Action_ActionId = "FK_ActionSupport_Action_ActionId";
        public const string FK_ActionSupport_GrowthStage_GrowthStageId = "FK_ActionSupport_GrowthStage_GrowthStageId";
        public const string FK_ActionSupport_Support_SupportId = "FK_ActionSupport_Support_SupportId";
    }
}
