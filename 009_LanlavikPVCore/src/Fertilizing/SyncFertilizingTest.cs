/*
 * Builds the data for a fertilizing synchronization test and then runs that synchronization.
 * PrepareSyncFertilizingData hands a fresh BusinessResult to the inherited PrepareData. The two
 * overrides fill the central and local sides with the same counts of plots and fertilizers. The
 * central side uses harvest year id 2011 and the local side uses 2012. The central side also
 * queries the supplies used in actions through the load-supply service. LaunchSyncFertilizingTest
 * then calls the inherited LaunchSynchro, either limited to five fixed fertilizer ids or, when
 * unfiltered, with a null id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Classe de test de synchro des fertilisations
    /// </summary>
    [TestClass]
    public class SyncFertilizingTest : Synchro.SyncUnitTestPVBase
    {
        #region fields

        /// <summary>
        /// fertiliser number
        /// </summary>
        private int _fertiliserNumber = 10;        

        /// <summary>
        /// plot number
        /// </summary>
        private int _plotNumber = 10;

        #endregion

        #region constructors

        /// <summary>
        /// Contructeur
        /// </summary>
        public SyncFertilizingTest()
        {
            // tracer les etapes
            LoadTestHelper.UseTraceMode = true;
        }

        #endregion

        #region methods

        /// <summary>
        /// creer objets centraux
        /// </summary>
        /// <param name="businessResult">Business result</param>
        protected override void PrepareCentralData(BusinessResult businessResult)
        {
            // Each prepare method creates its own helpers and parameter objects, so the only
            // values shared by the central and local sides are the two count fields.
            FertilizerDataGenerationHelper fertilizerDataGenerationHelper = new FertilizerDataGenerationHelper();
            FertilizerDataGenerationParameters fertilizerDataGenerationParameters = new FertilizerDataGenerationParameters();

            PlotDataGenerationHelper plotDataGenerationHelper = new PlotDataGenerationHelper();
            PlotDataGenerationParameters plotDataGenerationParameters = new PlotDataGenerationParameters();
            
            // création des parcelles
            plotDataGenerationParameters.UnitTestBase = this;
            // With _plotNumber at 10, ten plots are generated for the central side.
            plotDataGenerationParameters.EntitiesCount = this._plotNumber;
            plotDataGenerationParameters.AreEntitiesLoading = true;
            // Think time is switched off so entity generation runs without the helper's pauses.
            plotDataGenerationParameters.IsThinkTimeApplying = false;
            plotDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
            // Central plots are generated for harvest year id 2011, while PrepareLocalData uses
            // 2012, so the two sides hold different years.
            plotDataGenerationParameters.HarvestYearId = 2011;
            // UpdateEntities reads the parameters set above, so every property must be assigned
            // before this call.
            plotDataGenerationHelper.UpdateEntities(plotDataGenerationParameters);

            // filtre
            List<Guid> usedActionFertilizerIds = GetUsedActionFertilizerIds(plotDataGenerationHelper, plotDataGenerationParameters);

            // The fertilizer parameters follow the same settings as the plots: this test as base,
            // ten entities, loading on, think time off, default filter settings and harvest year
            // id 2011.
            fertilizerDataGenerationParameters.UnitTestBase = this;
            fertilizerDataGenerationParameters.EntitiesCount = this._fertiliserNumber;
            fertilizerDataGenerationParameters.AreEntitiesLoading = true;
            fertilizerDataGenerationParameters.IsThinkTimeApplying = false;
            fertilizerDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
            fertilizerDataGenerationParameters.HarvestYearId = 2011;
            // Default supply data kinds are requested for the generated fertilizers.
            fertilizerDataGenerationParameters.SupplyDataKinds = SupplyDataKinds.Default;
            fertilizerDataGenerationHelper.UpdateEntities(fertilizerDataGenerationParameters);

            // Runs after entity generation, using the Module held by the same parameters object
            // that UpdateEntities just consumed.
            fertilizerDataGenerationParameters.Module.UpdateFertiData();
        }

        /// <summary>
        /// récupérer objets locaux
        /// </summary>
        /// <param name="businessResult">Business result</param>
        protected override void PrepareLocalData(BusinessResult businessResult)
        {
            // Mirrors PrepareCentralData with harvest year id 2012 and without the lookup of
            // fertilizers used in actions.
            FertilizerDataGenerationHelper fertilizerDataGenerationHelper = new FertilizerDataGenerationHelper();
            FertilizerDataGenerationParameters fertilizerDataGenerationParameters = new FertilizerDataGenerationParameters();

            PlotDataGenerationHelper plotDataGenerationHelper = new PlotDataGenerationHelper();
            PlotDataGenerationParameters plotDataGenerationParameters = new PlotDataGenerationParameters();
            
            // création des parcelles
            plotDataGenerationParameters.UnitTestBase = this;
            plotDataGenerationParameters.EntitiesCount = this._plotNumber;
            plotDataGenerationParameters.AreEntitiesLoading = true;
            plotDataGenerationParameters.IsThinkTimeApplying = false;
            plotDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
            // The local side uses year 2012, unlike the central side's 2011.
            plotDataGenerationParameters.HarvestYearId = 2012;
            plotDataGenerationHelper.UpdateEntities(plotDataGenerationParameters);

            fertilizerDataGenerationParameters.UnitTestBase = this;
            fertilizerDataGenerationParameters.EntitiesCount = this._fertiliserNumber;
            fertilizerDataGenerationParameters.AreEntitiesLoading = true;
            fertilizerDataGenerationParameters.IsThinkTimeApplying = false;
            fertilizerDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
            fertilizerDataGenerationParameters.HarvestYearId = 2012;
            fertilizerDataGenerationParameters.SupplyDataKinds = SupplyDataKinds.Default;
            fertilizerDataGenerationHelper.UpdateEntities(fertilizerDataGenerationParameters);

            // As on the central side, fertilizer data is updated only after the fertilizer
            // entities are generated.
            fertilizerDataGenerationParameters.Module.UpdateFertiData();
        }

        /// <summary>
        /// Récupérer les id des fertilisants actions
        /// </summary>
        /// <param name="plotDataGenerationHelper">helper parcelle</param>
        /// <param name="plotDataGenerationParameters">parameter parcelle</param>
        /// <returns>filtre</returns>
        private List<Guid> GetUsedActionFertilizerIds(PlotDataGenerationHelper plotDataGenerationHelper, PlotDataGenerationParameters plotDataGenerationParameters)
        {
            // Stays null when loading fails, so callers receive null rather than an empty list.
            List<Guid> usedActionFertilizerIds = null;

            // rechercher les fertilisant utilisés en action
            LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter()
            {
                DataKinds = DataKinds.Reference,
                LoadingLevel = LoadingLevel.Minimal,
                SupplyCategoriesToDisplay = SupplyCategories.Input,
                SupplyCategories = SupplyCategories.Input,
                FarmGroupIds = plotDataGenerationHelper.GetUserFarmGroupIds(plotDataGenerationParameters),
                CurrentHarvestYearId = plotDataGenerationHelper.GetUserHarvestYearId(plotDataGenerationParameters),
                AllowDisplayUnapprovedPhytos = false,
                DisplayUnapprovedPhytos = true,
                UsedActionOnly = true
            };
            // The filter asks for Input-category reference supplies at minimal loading level, used
            // in actions only, for the user's farm groups and harvest year as resolved by the plot
            // helper.
            BusinessResult<LookupSupplyCollection> businessResult = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadSupplies(lookupSupplyFilter);

            // A null value or any violation counts as failure; only a trace line is written and
            // null is returned.
            if (businessResult.Value == null || businessResult.HasViolations())
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Erreur dans le chargement des fertilisants utilisés en intervention");
            }
            else
            {
                // Projects each loaded supply to its Id; an empty collection yields an empty list,
                // not null.
                usedActionFertilizerIds = businessResult.Value.Select(item => { return item.Id; }).ToList();
                // Traces the number of supplies found, prefixed with the current time.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : " + businessResult.Value.Count.ToString() + " fertilisant(s) utilisé(s) en intervention");
            }

            return usedActionFertilizerIds;
        }

        /// <summary>
        /// Prepation
        /// </summary>
        [TestMethod]
        public void PrepareSyncFertilizingData()
        {
            // A new BusinessResult collects the outcome of the preparation; this test does not
            // assert on it afterwards.
            BusinessResult businessResult = new BusinessResult();

            // preparation des données
            this.PrepareData(businessResult);
        }

        /// <summary>
        /// Test uniquement sur les fertilisations créees
        /// </summary>
        [TestMethod]
        public void LaunchSyncFertilizingTest()
        {
            // lancer la synchro
            this.LaunchSynchroFertilizingInternalTest(true);
        }

        /// <summary>
        /// Test uniquement sur les fertilisations créees
        /// </summary>
        /// <param name="isFiltered">filtrage</param>
        public void LaunchSynchroFertilizingInternalTest(bool isFiltered)
        {
            // The BusinessResult passed to LaunchSynchro is fresh for each run.
            BusinessResult businessResult = new BusinessResult();

            List<Guid> fertilizerIds = null;
            // When filtering is requested, the sync is limited to the fixed ids below; otherwise
            // fertilizerIds stays null when passed to LaunchSynchro.
            if (isFiltered == true)
            {
                fertilizerIds = new List<Guid>();
                // Five fixed fertilizer ids restrict the synchronization when isFiltered is true.
                fertilizerIds.Add(new Guid("170D90DE-6022-4B59-A5D1-205FD6BEA3EC"));
                fertilizerIds.Add(new Guid("94050230-37E2-49F9-9201-16C196A394EE"));
                fertilizerIds.Add(new Guid("4B4BB293-C9AA-4A3B-A63A-4C43D5BAA6C1"));
                fertilizerIds.Add(new Guid("A77450E7-2343-4BC4-ABC5-F28D0D48158D"));
                fertilizerIds.Add(new Guid("289E1663-A138-4AB9-A1DF-6F51A975E16D"));
            }

            // lancer la synchro
            this.LaunchSynchro(fertilizerIds, businessResult);
        }

        #endregion
    }
}
