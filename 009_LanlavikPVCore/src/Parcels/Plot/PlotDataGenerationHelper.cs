/*
 * Builds random plot data for load tests against InputPlotModule. The add path creates a new plot
 * view and fills its description, surface and crop fields, using lookup providers to list farms,
 * islets, soil kinds, soil analyses, crops, varieties and yield units and picking one entry at
 * random from each. The order matters: the islet and soil analysis lookups read the farm picked
 * first, and the variety lookup reads the crop picked before it. A think-time pause comes before
 * each field is set, so filling a plot is paced like a user. The other overrides change an
 * existing plot, set up the module's filter, and load the module's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UITestUtils;

using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.TestUtils;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// PlotDataGenerationHelper
    /// </summary>
    public class PlotDataGenerationHelper : DataGenerationHelper<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, PlotDataGenerationParameters>
    {
        #region Methods


        /// <summary>
        /// Initalizes the view to add.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        /// <returns></returns>
        public override PlotView InitializeAddingView(PlotDataGenerationParameters dataGenerationParameters)
        {
            // Each lookup writes its errors into coreErrors through its out parameter, so the
            // variable only ever holds the result of the latest lookup.
            BusinessResult coreErrors = new BusinessResult();
            // One Random serves every pick in this method; Next(min, max) never returns max.
            Random randomSelection = new Random();
            InputPlotModule module = dataGenerationParameters.Module; 
            PlotView entityView;            
            PlotDataGenerationHelper helper = new PlotDataGenerationHelper();

            // Adds a new item to the module's current items; BeginEdit on the description is
            // called before any of its fields are set.
            entityView = module.CurrentItems.Add();
            entityView.PlotDescription.BeginEdit();

            // Every field assignment below comes after an ApplyThinkTime call, with the flag and
            // duration taken from the parameters.
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // Iteration counts from zero, so iteration 0 names the plot "Parcelle 1".
            entityView.PlotDescription.Name = "Parcelle " + (dataGenerationParameters.Iteration + 1);

            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // The code is the two numbers written one after the other: UserNumber 7 and Iteration
            // 12 give "712".
            entityView.PlotDescription.EDICode = dataGenerationParameters.UserNumber.ToString() + dataGenerationParameters.Iteration.ToString(System.Globalization.CultureInfo.CurrentCulture);

            // Exploitation
            if (entityView.PlotDescription.FarmId == Guid.Empty)
            {
                // The farm is picked first because the islet and soil analysis blocks below read
                // FarmId.
                LookupFarmFilter lookupFilter = new LookupFarmFilter();
                lookupFilter.LoadingLevel = LoadingLevel.LowestLevel;
                List<LookupFarm> lookupFarm = new List<LookupFarm>();

                lookupFarm.AddRange(module.InstanceFor<LookupFarmDataProvider>().GetEntities(lookupFilter, out coreErrors));
                // With three farms, Next(0, 3) returns 0, 1 or 2; an empty list leaves FarmId as
                // Guid.Empty.
                Guid farmGuid = lookupFarm.Count > 0 ? lookupFarm[randomSelection.Next(0, lookupFarm.Count)].Id : Guid.Empty;

                // Called with the view after each lookup and before the picked value is assigned.
                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotDescription.FarmId = farmGuid;
            }

            // Ilot
            if (entityView.PlotDescription.IsletId == null || entityView.PlotDescription.IsletId == Guid.Empty)
            {
                LookupIsletQuery lookupIsletQuery = new LookupIsletQuery();
                // Yield wraps the single farm id in a sequence, so only islets of the farm just
                // picked, for the plot's harvest year, are listed.
                lookupIsletQuery.FarmIds = entityView.PlotDescription.FarmId.Yield().ToList();
                lookupIsletQuery.HarvestYearId = entityView.PlotDescription.HarvestYearId;

                List<LookupIslet> lookupIslet = new List<LookupIslet>();

                lookupIslet.AddRange(module.InstanceFor<LookupIsletDataProvider>().GetEntities(lookupIsletQuery, out coreErrors));
                // When no islet is found, IsletId is set to null, not Guid.Empty.
                Guid? isletID = lookupIslet.Count > 0 ? lookupIslet[randomSelection.Next(0, lookupIslet.Count)].Id : (Guid?)null;

                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotDescription.IsletId = isletID;
            }

            // Type de sol
            if (entityView.PlotDescription.SoilKindId == null || entityView.PlotDescription.SoilKindId == Guid.Empty)
            {
                LookupSoilKindFilter lookupFilter = new LookupSoilKindFilter();
                // Only soil kinds of the default data kind are listed.
                lookupFilter.DataKinds = DataKinds.Default;
                lookupFilter.LoadingLevel = LoadingLevel.LowestLevel;

                List<LookupSoilKind> lookupSoilKind = new List<LookupSoilKind>();

                lookupSoilKind.AddRange(module.InstanceFor<LookupSoilKindDataProvider>().GetEntities(lookupFilter, out coreErrors));
                Guid? soilKindGuid = lookupSoilKind.Count > 0 ? lookupSoilKind[randomSelection.Next(0, lookupSoilKind.Count)].Id : (Guid?)null;

                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotDescription.SoilKindId = soilKindGuid;
            }

            // Analyse 
            if (entityView.PlotDescription.SoilAnalysisId == null || entityView.PlotDescription.SoilAnalysisId == Guid.Empty)
            {
                // The soil analysis lookup is keyed by the farm group of the plot's farm, so it
                // relies on FarmId being set by the farm block above.
                Guid farmGroupGuid = module.InstanceFor<LookupFarmDataProvider>().GetEntity(entityView.PlotDescription.FarmId).FarmGroupId;
                Guid? soilAnalysisGuid;

                // A farm with no group (Guid.Empty) skips the lookup, and the analysis is set to
                // null.
                if (farmGroupGuid != Guid.Empty)
                {
                    LookupSoilAnalysisFilter lookupFilter = new LookupSoilAnalysisFilter();
                    lookupFilter.FarmGroupId = farmGroupGuid;
                    lookupFilter.LoadingLevel = LoadingLevel.LowestLevel;
                    List<LookupSoilAnalysis> lookupSoilAnalysis = new List<LookupSoilAnalysis>();
                    lookupSoilAnalysis.AddRange(module.InstanceFor<LookupSoilAnalysisDataProvider>().GetEntities(lookupFilter, out coreErrors));

                    soilAnalysisGuid = lookupSoilAnalysis.Count > 0 ? lookupSoilAnalysis[randomSelection.Next(0, lookupSoilAnalysis.Count)].Id : (Guid?)null;
                }
                else
                {
                    soilAnalysisGuid = null;
                }

                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotDescription.SoilAnalysisId = soilAnalysisGuid;
            }

            // Surfaces
            entityView.PlotSurfaces.BeginEdit();

            // Surface
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // The surface is a whole number from 1 to 49.
            entityView.PlotSurfaces.Surface = randomSelection.Next(1, 50);


            // Cultures
            entityView.PlotCrop.BeginEdit();

            // Espèce
            if (entityView.PlotCrop.CropId == null || entityView.PlotCrop.CropId == Guid.Empty)
            {
                LookupCropFilter lookupCropFilter = new LookupCropFilter();
                lookupCropFilter.DataKinds = DataKinds.Default;
                lookupCropFilter.LoadingLevel = LoadingLevel.LowestLevel;
                // Crops are loaded with no extra crop information, at the lowest loading level.
                lookupCropFilter.CropInfoLevels = CropInfoLevels.None;
                List<LookupCrop> lookupCrops = new List<LookupCrop>();

                lookupCrops.AddRange(module.InstanceFor<LookupCropDataProvider>().GetEntities(lookupCropFilter, out coreErrors));
                // If no crop is found, CropId is null and the variety block below is skipped.
                Guid? cropGuid = lookupCrops.Count > 0 ? lookupCrops[randomSelection.Next(0, lookupCrops.Count)].Id : (Guid?)null;

                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotCrop.CropId = cropGuid;
            }

            // Variété
            if (entityView.PlotCrop.CropId != null && (entityView.PlotCrop.VarietyId == null || entityView.PlotCrop.VarietyId == Guid.Empty))
            {
                // Varieties are filtered by the botanical species of the crop just picked, so the
                // variety belongs to that crop's species.
                int botanicalSpeciesId = module.InstanceFor<LookupCropDataProvider>().GetEntity(entityView.PlotCrop.CropId.Value).BotanicalSpeciesId;

                LookupVarietyFilter lookupVarietyFilter = new LookupVarietyFilter();
                lookupVarietyFilter.DataKinds = DataKinds.Default;
                lookupVarietyFilter.BotanicalSpeciesId = botanicalSpeciesId;
                lookupVarietyFilter.LoadingLevel = LoadingLevel.LowestLevel;
                List<LookupVariety> lookupVarieties = new List<LookupVariety>();

                lookupVarieties.AddRange(module.InstanceFor<LookupVarietyDataProvider>().GetEntities(lookupVarietyFilter, out coreErrors));
                Guid? varietyGuid = lookupVarieties.Count > 0 ? lookupVarieties[randomSelection.Next(0, lookupVarieties.Count)].Id : (Guid?)null;

                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotCrop.VarietyId = varietyGuid;
            }

            // Rendement visé
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // The objective yield is a whole number from 50 to 199.
            entityView.PlotCrop.ObjectiveYield = randomSelection.Next(50, 200);

            // Unité de rendement
            if (entityView.PlotCrop.YieldUnitId == null || entityView.PlotCrop.YieldUnitId == Guid.Empty)
            {
                LookupUnitFilter lookupFilter = new LookupUnitFilter();
                // Only mass or volume units used for production and visible in the crop practice
                // are listed; with none, YieldUnitId becomes Guid.Empty, not null.
                lookupFilter.UnitKinds = UnitKinds.OthersMass | UnitKinds.OthersVolume;
                lookupFilter.UnitUsageKinds = UnitUsageKinds.Production;
                lookupFilter.UnitVisibility = UnitVisibilityKind.OptimaCropPractice;
                lookupFilter.LoadingLevel = LoadingLevel.LowestLevel;
                List<LookupUnit> lookupUnits = new List<LookupUnit>();

                // This provider is obtained with LookupUnitDataProvider.ApplicationDescription as
                // its argument, unlike the other providers.
                lookupUnits.AddRange(module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(lookupFilter, out coreErrors));
                Guid yieldGuid = lookupUnits.Count > 0 ? lookupUnits[randomSelection.Next(0, lookupUnits.Count)].Id : Guid.Empty;

                UILoadTestHelper.AnalyzeErrors(entityView);

                helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
                entityView.PlotCrop.YieldUnitId = yieldGuid;
            }

            // Date de semis
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // The sowing and harvesting dates are not random; they are copied from the estimated
            // dates already on the crop.
            entityView.PlotCrop.SowingDate = entityView.PlotCrop.EstimatedSowingDate;

            // Date de récolte
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            entityView.PlotCrop.HarvestingDate = entityView.PlotCrop.EstimatedHarvestingDate;

            // Récolte :

            entityView.PlotCrop.BeginEdit();

            // Reliquats
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // Residues get 1 or 2.
            entityView.PlotCrop.ResiduesId = randomSelection.Next(1, 3);

            // Regain de pousse
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);
            // Regrowth gets a value from 1 to 4.
            entityView.PlotCrop.RegrowthId = randomSelection.Next(1, 5);

            // None of the BeginEdit calls above is ended here, so the view is returned with
            // description, surfaces and crop still in edit.
            return entityView;
        }

        /// <summary>
        /// Initalizes the view to update.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        /// <param name="entityView">The entity view.</param>
        /// <returns></returns>
        public override PlotView InitializeUpdatingView(PlotDataGenerationParameters dataGenerationParameters, PlotView entityView)
        {
            PlotDataGenerationHelper helper = new PlotDataGenerationHelper();


            // One pause covers both changes below.
            helper.ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);

            entityView.PlotDescription.BeginEdit();
            // "Parcelle 1" becomes "Parcelle 1_1"; each later update adds another "_1".
            entityView.PlotDescription.Name += "_1";

            entityView.PlotSurfaces.BeginEdit();
            // A surface of 12 becomes 12.5.
            entityView.PlotSurfaces.Surface += 0.5M;

            return entityView;
        }


        /// <summary>
        /// Initializes the filters.
        /// </summary>
        /// <param name="dataGenerationParameters"></param>
        public override void InitializeFilters(PlotDataGenerationParameters dataGenerationParameters)
        {
            InputPlotModule module = dataGenerationParameters.Module;

            // A new filter is built on each call, replacing whatever filter the module had.
            module.PlotFilter = new PlotFilter();
            module.PlotFilter.PlotFilterSettings = new PlotFilterSettings();
            // Date-today filtering is off, and only main plots are shown: secondary and undersown
            // plots are hidden.
            module.PlotFilter.PlotFilterSettings.DateToday = ShortBoolean.False;
            module.PlotFilter.PlotFilterSettings.IsMainPlotVisible = ShortBoolean.True;
            module.PlotFilter.PlotFilterSettings.IsSecondaryPlotVisible = ShortBoolean.False;
            module.PlotFilter.PlotFilterSettings.IsUndersownPlotVisible = ShortBoolean.False;

            // Copie des filtres génériques
            module.PlotFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
            // The filter gets its own new settings object, filled through Copy from the shared
            // PVContextManager.DefaultFilterSettings rather than pointing at that object.
            module.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            // Runs after the copy, so it works on the copied settings together with the generation
            // parameters.
            InitializeDefaultFilterSettings(module.PlotFilter.DefaultFilterSettings, dataGenerationParameters);
        }

        /// <summary>
        /// Loads the entities.
        /// </summary>
        /// <param name="dataGenerationParameters">The data generation parameters.</param>
        public override void LoadEntities(PlotDataGenerationParameters dataGenerationParameters)
        {
            // The module is initialized before its data is loaded; the trace line runs only if
            // LoadData returns.
            InitializeModule(dataGenerationParameters);
            dataGenerationParameters.Module.LoadData();

            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[LoadEntities] - Après chargement parcelles");
        }

        #endregion
    }
}
