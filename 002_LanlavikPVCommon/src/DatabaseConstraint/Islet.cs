namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Islet, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Islet
    {
        public const string FK_Islet_City_CityId = "FK_Islet_City_CityId";
        public const string FK_Islet_Farm_FarmId = "FK_Islet_Farm_FarmId";
    }
}
