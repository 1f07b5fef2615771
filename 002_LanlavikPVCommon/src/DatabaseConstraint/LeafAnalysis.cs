namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table LeafAnalysis, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class LeafAnalysis
    {
        public const string FK_LeafAnalysis_FarmGroup_FarmGroupId = "FK_LeafAnalysis_FarmGroup_FarmGroupId";
        public const string FK_LeafAnalysis_Third_LaboratoryId = "FK_LeafAnalysis_Third_LaboratoryId";
    }
}
