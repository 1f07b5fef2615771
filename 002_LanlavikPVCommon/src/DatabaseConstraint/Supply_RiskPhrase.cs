namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Supply_RiskPhrase, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Supply_RiskPhrase
    {
        public const string FK_Supply_RiskPhrase_Supply_SupplyId = "FK_Supply_RiskPhrase_Supply_SupplyId";
    }
}
