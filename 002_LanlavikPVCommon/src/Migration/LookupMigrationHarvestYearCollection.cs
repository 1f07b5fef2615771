/*
 * A named List of LookupMigrationHarvestYear with no added behaviour; the second constructor
 * copies the given items in order and throws on a null sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Migration
{
    /// <summary>A list of LookupMigrationHarvestYear.</summary>
    public class LookupMigrationHarvestYearCollection : List<LookupMigrationHarvestYear>
    {
        public LookupMigrationHarvestYearCollection()
        {
        }

        public LookupMigrationHarvestYearCollection(IEnumerable<LookupMigrationHarvestYear> items)
            : base(items)
        {
        }
    }
}
