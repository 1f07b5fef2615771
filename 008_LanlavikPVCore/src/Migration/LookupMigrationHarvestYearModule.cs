/*
 * Builds a lookup list of harvest years in memory from the start and end years in the module's
 * filter parameters, instead of reading them from a data store. LoadEntities creates one entity
 * per year and ViewToText shows each as a plain number. The cache description is static and
 * type-scoped, and every instance passes it to the base constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Lanlavik.ComponentModel;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Migration;
using Lanlavik.PV.Core.Action.SelectedAction;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Migration
{
    public class LookupMigrationHarvestYearModule : UILookupModuleOnePass<LookupMigrationHarvestYearModule, LookupMigrationHarvestYear, int, LookupMigrationHarvestYearFilter>
    {
        #region Method(s)

        protected override string ViewToText(EntityViewBase<LookupMigrationHarvestYear> view) 
        {
            // The invariant culture makes the year's text the same whatever the user's locale
            // settings are.
            return view.Entity.HarvestYear.ToString(CultureInfo.InvariantCulture);
        }

        #endregion


        #region Overrides of UILookupModuleOnePass

        /// <summary>
        /// Cache Description of <see cref="LookupMigrationHarvestYear" /> entity.
        /// </summary>
        public static readonly CacheDescription<int, LookupMigrationHarvestYear> LookupMigrationHarvestYearCacheDescription = new CacheDescription<int, LookupMigrationHarvestYear>(ObjectScope.Type);

        /// <summary>
        /// Initializes a new instance of the Module with the default cache management policy.
        /// </summary>
        public LookupMigrationHarvestYearModule()
            : base(LookupMigrationHarvestYearCacheDescription)
        {
        }

        protected override IEnumerable<LookupMigrationHarvestYear> LoadEntities()
        {
            var eHarvestYears = new LookupMigrationHarvestYearCollection();

            // Both bounds are inclusive, so a start of 2018 and an end of 2020 give 2018, 2019 and
            // 2020. A start after the end gives an empty collection.
            for (int harvestYear = Params.Entity.StartingHarvestYear; harvestYear <= Params.Entity.EndingHarvestYear; harvestYear++)
            {
                eHarvestYears.Add(new LookupMigrationHarvestYear() { HarvestYear = harvestYear });
            }
            
            return eHarvestYears;
        }
        #endregion
    }

}
