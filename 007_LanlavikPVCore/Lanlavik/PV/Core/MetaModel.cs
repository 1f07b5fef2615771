namespace Lanlavik.PV.Core
{
    /// <summary>Names of entity properties, as the business results key their violations (PropertiesRef).</summary>
    public static class MetaModel
    {
        public static class DefaultFilterSettings
        {
            public const string HarvestYearId = "HarvestYearId";
            public const string CompanyIds = "CompanyIds";
            public const string FarmIds = "FarmIds";
        }
    }
}
