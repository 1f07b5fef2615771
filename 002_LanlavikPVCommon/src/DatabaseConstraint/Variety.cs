namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Variety, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Variety
    {
        public const string FK_Variety_Variety_NationalVarietyId = "FK_Variety_Variety_NationalVarietyId";
    }
}
