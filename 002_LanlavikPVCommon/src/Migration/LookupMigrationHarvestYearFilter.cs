namespace Lanlavik.PV.Common.Migration
{
    /// <summary>The range of harvest years the customer migration offers, both ends included.</summary>
    public class LookupMigrationHarvestYearFilter
    {
        public int StartingHarvestYear { get; set; }

        public int EndingHarvestYear { get; set; }
    }
}
