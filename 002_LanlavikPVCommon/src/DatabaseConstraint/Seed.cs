namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Seed, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Seed
    {
        public const string FK_Seed_FarmGroup_FarmGroupId = "FK_Seed_FarmGroup_FarmGroupId";
        public const string FK_Seed_Variety_VarietyId = "FK_Seed_Variety_VarietyId";
    }
}
