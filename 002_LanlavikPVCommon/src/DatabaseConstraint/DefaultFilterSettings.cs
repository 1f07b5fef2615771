namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table DefaultFilterSettings, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class DefaultFilterSettings
    {
        public const string FK_DefaultFilterSettings_HarvestYear_HarvestYearId = "FK_DefaultFilterSettings_HarvestYear_HarvestYearId";
    }
}
