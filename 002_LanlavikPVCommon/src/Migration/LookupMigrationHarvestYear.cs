using Lanlavik.Data;

namespace Lanlavik.PV.Common.Migration
{
    /// <summary>A harvest year offered by the customer migration, keyed by the year itself.</summary>
    public class LookupMigrationHarvestYear
    {
        [Key]
        public int HarvestYear { get; set; }
    }
}
