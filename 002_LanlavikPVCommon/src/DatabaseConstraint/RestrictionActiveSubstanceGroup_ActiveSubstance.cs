namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table RestrictionActiveSubstanceGroup_ActiveSubstance, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class RestrictionActiveSubstanceGroup_ActiveSubstance
    {
        public const string FK_RestrictionActiveSubstanceGroup_ActiveSubstance_ActiveSubstance_ActiveSubstanceId = "FK_RestrictionActiveSubstanceGroup_ActiveSubstance_ActiveSubstance_ActiveSubstanceId";
    }
}
