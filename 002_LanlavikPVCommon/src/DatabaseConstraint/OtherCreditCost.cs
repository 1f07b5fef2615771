namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table OtherCreditCost, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class OtherCreditCost
    {
        public const string FK_OtherCreditCost_Farm_FarmId = "FK_OtherCreditCost_Farm_FarmId";
        public const string FK_OtherCreditCost_HarvestYear_HarvestYearId = "FK_OtherCreditCost_HarvestYear_HarvestYearId";
        public const string FK_OtherCreditCost_OtherCreditCostKind_EconomicItemId = "FK_OtherCreditCost_OtherCreditCostKind_EconomicItemId";
        public const string FK_OtherCreditCost_Third_ThirdId = "FK_OtherCreditCost_Third_ThirdId";
    }
}
