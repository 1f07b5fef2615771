namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PERMethanation, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PERMethanation
    {
        public const string FK_PERMethanation_Domain_DomainId = "FK_PERMethanation_Domain_DomainId";
        public const string FK_PERMethanation_Farm_FarmId = "FK_PERMethanation_Farm_FarmId";
        public const string FK_PERMethanation_HarvestYear_HarvestYearId = "FK_PERMethanation_HarvestYear_HarvestYearId";
    }
}
