namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    /// <summary>Names of the properties of a PER methanation the SQL errors are put on.</summary>
    public static class PERMethanationProperties
    {
        public const string FarmId = nameof(PERMethanation.FarmId);

        public const string HarvestYearId = nameof(PERMethanation.HarvestYearId);
    }
}
