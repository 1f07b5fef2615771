namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table GrowthStage, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class GrowthStage
    {
        public const string FK_GrowthStage_GrowthStage_NationalId = "FK_GrowthStage_GrowthStage_NationalId";
    }
}
