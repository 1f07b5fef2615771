namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table AnimalCategory, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class AnimalCategory
    {
        public const string FK_AnimalCategory_AnimalCategory_NationalId = "FK_AnimalCategory_AnimalCategory_NationalId";
    }
}
