namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table OtherCreditCostSupport, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class OtherCreditCostSupport
    {
        public const string FK_OtherCreditCostSupport_OtherCreditCost_OtherCreditCostId = "FK_OtherCreditCostSupport_OtherCreditCost_OtherCreditCostId";
    }
}
