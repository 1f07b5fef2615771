namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Farm, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Farm
    {
        public const string FK_Farm_Farm_PurchaseFarmId = "FK_Farm_Farm_PurchaseFarmId";
    }
}
