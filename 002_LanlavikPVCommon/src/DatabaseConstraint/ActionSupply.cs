namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionSupply, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionSupply
    {
        public const string FK_ActionSupply_Supply_SupplyId = "FK_ActionSupply_Supply_SupplyId";
        public const string FK_ActionSupply_Target_TargetId = "FK_ActionSupply_Target_TargetId";
        public const string FK_ActionSupply_TreatmentKind_TreatmentKindId = "FK_ActionSupply_TreatmentKind_TreatmentKindId";
    }
}
