namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Supply_SafetyPhrase, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Supply_SafetyPhrase
    {
        public const string FK_Supply_SafetyPhrase_Supply_SupplyId = "FK_Supply_SafetyPhrase_Supply_SupplyId";
    }
}
