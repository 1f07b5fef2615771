namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table City, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class City
    {
        public const string FK_City_City_NationalCityId = "FK_City_City_NationalCityId";
        public const string FK_City_RegionLevel2_RegionLevel2LocationId = "FK_City_RegionLevel2_RegionLevel2LocationId";
    }
}
