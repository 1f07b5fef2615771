namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table BurryingDelay, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class BurryingDelay
    {
        public const string FK_BurryingDelay_BurryingDelay_NationalId = "FK_BurryingDelay_BurryingDelay_NationalId";
    }
}
