/*
 * Names the foreign keys of table Action, each constant equal to its own name, so code can compare
 * a reported constraint name exactly. Names read FK_, then the table, the referenced table and the
 * column.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Action, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Action
    {
        public const string FK_Action_BurryingDelay_BurryingDelayId = "FK_Action_BurryingDelay_BurryingDelayId";
        public const string FK_Action_BurryingMode_BurryingModeId = "FK_Action_BurryingMode_BurryingModeId";
        public const string FK_Action_FarmGroup_FarmGroupId = "FK_Action_FarmGroup_FarmGroupId";
        public const string FK_Action_Motivation_MotivationId = "FK_Action_Motivation_MotivationId";
        public const string FK_Action_Operation_OperationId = "FK_Action_Operation_OperationId";
    }
}
