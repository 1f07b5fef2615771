/*
 * Names the foreign keys of table Operation, each value equal to its constant's name, for exact
 * matching with a reported constraint name.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Operation, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Operation
    {
        public const string FK_Operation_BurryingDelay_BurryingDelayId = "FK_Operation_BurryingDelay_BurryingDelayId";
        public const string FK_Operation_BurryingMode_BurryingModeId = "FK_Operation_BurryingMode_BurryingModeId";
        public const string FK_Operation_Motivation_MotivationId = "FK_Operation_Motivation_MotivationId";
        /// <summary>
        /// This key points back at Operation itself, through NationalId.
        /// </summary>
        public const string FK_Operation_Operation_NationalId = "FK_Operation_Operation_NationalId";
        public const string FK_Operation_ZNTKind_ZNTKindId = "FK_Operation_ZNTKind_ZNTKindId";
    }
}
