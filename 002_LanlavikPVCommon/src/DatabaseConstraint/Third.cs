/*
 * Names the foreign keys of table Third, each value equal to its constant's name, for exact
 * comparison with a reported constraint name.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table Third, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class Third
    {
        /// <summary>
        /// Four keys reference City, through CityId, PostOfficeCityId, PostOfficePostalCodeCityId
        /// and PostalCodeCityId.
        /// </summary>
        public const string FK_Third_City_CityId = "FK_Third_City_CityId";
        public const string FK_Third_City_PostOfficeCityId = "FK_Third_City_PostOfficeCityId";
        public const string FK_Third_City_PostOfficePostalCodeCityId = "FK_Third_City_PostOfficePostalCodeCityId";
        public const string FK_Third_City_PostalCodeCityId = "FK_Third_City_PostalCodeCityId";
        public const string FK_Third_Image_ImageId = "FK_Third_Image_ImageId";
        public const string FK_Third_RegionLevel2_RegionLevel2LocationId = "FK_Third_RegionLevel2_RegionLevel2LocationId";
    }
}
