namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table BurryingMode, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class BurryingMode
    {
        public const string FK_BurryingMode_BurryingMode_NationalId = "FK_BurryingMode_BurryingMode_NationalId";
    }
}
