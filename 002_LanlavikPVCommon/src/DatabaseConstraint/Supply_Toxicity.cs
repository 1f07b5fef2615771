namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Supply_Toxicity, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Supply_Toxicity
    {
        public const string FK_Supply_Toxicity_Supply_SupplyId = "FK_Supply_Toxicity_Supply_SupplyId";
    }
}
