/*
 * Prepares seed views for unit-test data generation: it sets up the module's seed filter, loads
 * the module's data plus variety lookups for a fixed set of botanical species ids, and returns a
 * seed view to add or update. The view to add is picked by indexing SeedIds with the current
 * Iteration. Adding reads the farm groups that InitializeFilters puts into the seed filter's
 * default settings, so InitializeFilters must have run on the same module first. Views come back
 * with BeginEdit already called and no EndEdit, so committing or cancelling the edit is left to
 * the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Supply.Seed.InputSeed;
using Lanlavik.PV.Core.TestUtils;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Helper for seed generation (in unit tests).
    /// </summary>
    public class SeedDataGenerationHelper : DataGenerationHelper<InputSeedModule, Common.Supply.Seed.Seed, SeedView, SeedDataGenerationParameters>
    {
        #region "InitializeAddingView method"

        /// <summary>
        /// Initializes the adding view.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        /// <returns>The initialized view.</returns>
        public override SeedView InitializeAddingView(SeedDataGenerationParameters dataGenerationParameters)
        {
            var module = dataGenerationParameters.Module;
            SeedView seed = null;

            // The current id is SeedIds[Iteration], so with three ids and Iteration 1 the second
            // id is used; an Iteration at or past the list count throws. A new view is added only
            // when no current item already has that VarietyHarvestId; otherwise the existing item
            // is returned by the same lookup below, so repeated runs don't duplicate it.
            if (module.CurrentItems.FirstOrDefault(item => item.VarietyHarvestId == dataGenerationParameters.SeedIds[dataGenerationParameters.Iteration]) == null)
            {
                // Add a view
                seed = module.CurrentItems.Add();

                // When Add gives back null, the collection's CurrentItem is returned instead and
                // is not configured here.
                if (seed != null)
                {
                    // Configure data
                    seed.BeginEdit();
                    // First() throws if the default filter settings have no farm group ids, so
                    // InitializeDefaultFilterSettings must have filled at least one.
                    seed.FarmGroupId = module.SeedFilter.DefaultFilterSettings.FarmGroupIds.First();
                    seed.VarietyHarvestId = dataGenerationParameters.SeedIds[dataGenerationParameters.Iteration];
                }
                else
                {
                    seed = module.CurrentItems.CurrentItem;
                }
            }
            else
            {
                seed = module.CurrentItems.FirstOrDefault(item => item.VarietyHarvestId == dataGenerationParameters.SeedIds[dataGenerationParameters.Iteration]);
            }

            return seed;
        }
        #endregion

        #region "InitializeUpdatingView method"

        /// <summary>
        /// Initializes the updating view.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        /// <param name="entityView">The entity view.</param>
        /// <returns>The initialized view.</returns>
        public override SeedView InitializeUpdatingView(SeedDataGenerationParameters dataGenerationParameters, SeedView entityView)
        {
            // Both the view and its SupplyDescription are put into edit mode before the comment is
            // changed.
            entityView.BeginEdit();
            entityView.SupplyDescription.BeginEdit();
            entityView.SupplyDescription.Comment = "Seed Modifiée";

            return entityView;
        }
        #endregion

        #region "InitializeFilters method"

        /// <summary>
        /// Initializes the filters.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        public override void InitializeFilters(SeedDataGenerationParameters dataGenerationParameters)
        {
            // Each call replaces the whole seed filter and its default settings, so anything set
            // on the previous filter is lost.
            dataGenerationParameters.Module.SeedFilter = new SeedFilter();
            dataGenerationParameters.Module.SeedFilter.DefaultFilterSettings = new DefaultFilterSettings();
            InitializeDefaultFilterSettings(dataGenerationParameters.Module.SeedFilter.DefaultFilterSettings, dataGenerationParameters);
            dataGenerationParameters.Module.SeedFilter.FilterInfoLevels = FilterInfoLevels.FilterSettings;
            // This clears the farm groups of the module's DefaultFilter, which is a separate
            // property from SeedFilter.DefaultFilterSettings filled just above.
            dataGenerationParameters.Module.DefaultFilter.FarmGroupIds.Clear();
            dataGenerationParameters.Module.SeedFilter.SeedFilterSettings = new SeedFilterSettings();

            dataGenerationParameters.UnitTestBase.WriteTraceInUnitTestCode("[InitializeDefaultFilterSettings] - Initialisation des filtres OK");
        }
        #endregion

        #region "LoadEntities method"
        /// <summary>
        /// Loads the entities.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        public override void LoadEntities(SeedDataGenerationParameters dataGenerationParameters)
        {
            // A missing module is created through the base helper before it is used.
            if (dataGenerationParameters.Module == null)
            {
                InitializeModule(dataGenerationParameters);
            }

            // The module's own data is loaded before the variety lookups below.
            dataGenerationParameters.Module.LoadData();

            // Chargement des variétés de seed
            List<int> varietyKinds = new List<int>();
            // Each number is used as a BotanicalSpeciesId, and lookups run in list order.
            varietyKinds.Add(30);
            varietyKinds.Add(37);
            varietyKinds.Add(49);
            varietyKinds.Add(52);
            varietyKinds.Add(53);
            varietyKinds.Add(90);
            varietyKinds.Add(126);
            varietyKinds.Add(127);
            varietyKinds.Add(151);
            varietyKinds.Add(169);
            varietyKinds.Add(201);
            varietyKinds.Add(202);
            varietyKinds.Add(221);
            varietyKinds.Add(232);
            varietyKinds.Add(234);
            varietyKinds.Add(265);
            varietyKinds.Add(287);
            varietyKinds.Add(328);
            varietyKinds.Add(330);
            varietyKinds.Add(334);
            varietyKinds.Add(375);
            varietyKinds.Add(384);
            varietyKinds.Add(405);

            LookupVarietyFilter lookupVarietyFilter = new LookupVarietyFilter();
            lookupVarietyFilter.DataKinds = Common.DataKinds.Realized;
            lookupVarietyFilter.LoadingLevel = Common.LoadingLevel.Basic;

            // One filter object is reused, and only its species id changes between lookups; data
            // kind and loading level stay as set above.
            foreach (int id in varietyKinds)
            {
                lookupVarietyFilter.BotanicalSpeciesId = id;
                // The entities returned by each lookup are not kept in this method.
                dataGenerationParameters.Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(lookupVarietyFilter);
            }

            dataGenerationParameters.UnitTestBase.WriteTraceInUnitTestCode("[LoadEntities] - Après chargement des seed");
        }
        #endregion
    }
}
