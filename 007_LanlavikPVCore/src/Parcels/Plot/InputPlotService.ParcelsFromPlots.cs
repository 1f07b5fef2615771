/*
 * Copies a farm's plots from a source harvest year into a destination harvest year.
 * GenerateParcelsFromPlots refuses to run if the destination already holds plots. Otherwise it
 * loads the source plots, with detail groups chosen from the user's function rights, and attaches
 * their specifications. UpdatePlotsDestination then builds the new plots in memory, and AddPlots
 * saves them. Reference lines, SPE and ZNT exclusion areas and planted grapes are copied through
 * the id map in parameters.CreatePlotsDictionnary, then the source plots and the generation
 * settings are updated. Every step reports into one shared BusinessResult, and the method stops at
 * the first violation.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using System.Diagnostics;
using Lanlavik.Rights;
using Lanlavik.Resources;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.SIE;
#endregion

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotService
    {
        #region Generate  Plot  Public

        /// <summary>
        /// Génération des parcelles sur l'exercice de destination en partant de l'exercice source.
        /// Tout d'abord on vérifie que les parcelles n'ont pas déjà été générées sur l'exercice de destination.
        /// Ensuite les parcelles sources sont récupérées puis clonées sur l'exercice de destination.
        /// Enfin les références des parcelles sources sont copiées sur les nouvelles parcelles.
        /// </summary>
        /// <returns>les parcelles crée</returns>
        public BusinessResult<Dictionary<PlotKey, PlotKey>> GenerateParcelsFromPlots(Guid farmId, Guid harvestYearSourceId, Guid harvestYearDestinationId, ParcelsGenerationSettings parcelsGenerationSettings, Dictionary<Guid, Guid> isletsDic)
        {
            // br gathers violations from every sub-call. Its Value is only set after the
            // destination plots are built, so any earlier return carries no value.
            BusinessResult<Dictionary<PlotKey, PlotKey>> br = new BusinessResult<Dictionary<PlotKey, PlotKey>>();

            // Counts the Plot-kind plots already present for the farm in the destination year. Any
            // count above zero means generation has already run, possibly from another session, so
            // the method blocks rather than create duplicates.
            int  nbRecords =PlotDalService.CountFarmPlots(
               new List<Guid> { farmId },
               harvestYearDestinationId,
               null,
                PVPlotKinds.Plot,
               false,
               br
               );
            if (nbRecords > 0)
            {
                br.Violations.Add(BusinessErrorKindsPV.EntityRef.MultiUserPotentialError, BusinessViolationLevel.BlockingError, "Core.Parcels.Plot.%Activity%.Message.ParcelsGenerationUnicityError");
            }
            // Also catches violations raised by the count itself, since br was passed into it.
            if (br.HasViolations())
                return br;

            // The rights fetched here decide which optional detail groups are loaded on the source
            // plots. They also decide which rights-dependent steps run in UpdatePlotsDestination.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, br, false);
            PlotInfoLevels infoLevels = GetPlotInfoLevels(functionManager);
            BusinessResult<PlotCollection> plotsSourceResult = GetPlotsSource(
                new DefaultFilterSettings { FarmIds = new List<Guid> { farmId }, HarvestYearId = harvestYearSourceId },
                infoLevels);
            br.Merge(plotsSourceResult);
            // An empty source year is not treated as an error: the method returns with no
            // violation and a null value.
            if (br.HasViolations() || !plotsSourceResult.Value.Any())
                return br;

            // Sorting by PVPlotKindId ascending fixes the order in which the source plots are
            // handed to the generation step.
            PlotCollection plotsSource = new PlotCollection(plotsSourceResult.Value.OrderBy(plot => plot.PlotCrop.PVPlotKindId));
            ImageCollection imagesCollection = new ImageLibraryService().LoadImagesByConcept(Concept.CompanyProductionLocation, out BusinessResult brImages);
            br.Merge(brImages);
            if (br.HasViolations()) return br;

            // Specifications for all source plots are loaded in one batch keyed by plot id, with
            // IsCropsKept passed through.
            BusinessResult<Dictionary<Guid, List<PlotSpecification>>> result = SpecificationDalService.LoadPlotSpecificationFromGenerateParcels(plotsSource.Select(x => x.Id).ToList(), parcelsGenerationSettings.IsCropsKept);
            br.Merge(result);
            if (br.HasViolations()) return br;


            foreach (var plot in plotsSource)
            {
                // The indexer throws KeyNotFoundException if the loader returned no entry for a
                // source plot id. The yield history is replaced with a new empty one before the
                // plots go to the generation step.
                plot.PlotSpecifications = result.Value[plot.Id];
                plot.PlotCrop.YieldHistory = new PlotYieldHistory();
            }

            // Préparation des paramètres.
            // Récupérer les paramètres de génération des parcelles.
            Dictionary<Guid, Guid> newPlotMapObjectIdAssociations = new Dictionary<Guid, Guid>();

            // Both years are loaded in one call. The dictionary lookups below throw if either id
            // is missing from the result.
            HarvestYearCollection harvestYearCollection = new HarvestYearDalService().LoadHarvestYears(
                new List<Guid> { harvestYearSourceId, harvestYearDestinationId },
                new HarvestYearFilter { LoadingLevel = LoadingLevel.All },
                br);
            if (!br.IsSuccess) return br;

            Dictionary<Guid, HarvestYear> dicHarvestYear = harvestYearCollection.ToDictionary(item => item.Id);
            HarvestYear harvestYearSource = dicHarvestYear[harvestYearSourceId];
            HarvestYear harvestYearDestination = dicHarvestYear[harvestYearDestinationId];
            // For a source year 2022 and a destination year 2023, deltaYear is 1.
            // UpdatePlotsDestination only carries crop objectives forward when the delta is
            // exactly 1 and crops are not kept.
            int deltaYear = harvestYearDestination.YearId - harvestYearSource.YearId;
            ParcelsGenerationParameters parameters = new ParcelsGenerationParameters();
            parameters.CreatePlotsDictionnary = new Dictionary<Guid, Guid>();
            parameters.PlotsSource = plotsSource;
            parameters.HarvestYearDestination = harvestYearDestination;
            parameters.SourceYearId = harvestYearSource.YearId;
            parameters.Images = imagesCollection;
            parameters.IsletsDictionnary = isletsDic;
            parameters.ParcelsGenerationSettings = parcelsGenerationSettings;
            parameters.YearDelta = deltaYear;


            // Builds the new plots in memory only; nothing is saved yet. It also fills
            // newPlotMapObjectIdAssociations, which GetMapObjectsToCopy reads next.
            BusinessResult<PlotCollection> updatePlotsResult = UpdatePlotsDestination(farmId, parameters, newPlotMapObjectIdAssociations, functionManager, out Dictionary<PlotKey, PlotKey> matchedPlots);

            PlotCollection updatedPlotsDestination = updatePlotsResult.Value;

            br.Merge(updatePlotsResult);
            if (br.HasViolations()) return br;

            // The value is set before saving, so a later violation still returns the matched plot
            // map.
            br.Value = matchedPlots;

            // createPlotRate1 starts empty and is passed by ref, so GetMapObjectsToCopy can set it
            // before AddPlots uses it.
            Guid createPlotRate1 = Guid.Empty;
            List<PVMapObject> copyMapObjects = GetMapObjectsToCopy(newPlotMapObjectIdAssociations, SheetBusinessKindKind.Plot, br, ref createPlotRate1);

            // Cette méthode gère la création des parcelles.
            PlotDalService.AddPlots(updatedPlotsDestination, copyMapObjects, createPlotRate1, UnitConversionMode.Export, null, br, false);
            // AddPlots reports into br instead of returning a result, so violations are only
            // checked afterwards.
            if (br.HasViolations()) return br;

            // Efface le successeur en cas de modification sur l'historique des cultures
            if (parcelsGenerationSettings.IsCropsKept == 1)
            {
                // Runs only when IsCropsKept is 1, over the ids of every newly created plot.
                PlotDalService.ClearInvalidCropDestination(updatedPlotsDestination.Select(item=>item.Id).ToList(), null, br);
            }

            // Mise à jour des conditions de copie utilisée.
            if (parameters.CreatePlotsDictionnary != null)
            {
                // copie les lignes de zoom.
                br.Merge(CopyReferenceLines(parameters.CreatePlotsDictionnary, new PlotFilter() { DefaultFilterSettings = new DefaultFilterSettings { FarmIds = new List<Guid> { farmId }, HarvestYearId = harvestYearSourceId } }, null));
                // Reference lines are looked up through a filter on the source farm and year, then
                // copied onto the new plots through the id map.
                if (br.HasViolations()) return br;

                // Copier les zones d'exclusion SPE.
                CopyExcludedSpeAreas(parameters.CreatePlotsDictionnary, null, br);
                // Each copy writes into br, so it is checked after every call and later copies are
                // skipped on failure.
                if (br.HasViolations()) return br;
                // Copier les zones d'exclusion ZNT.
                CopyExcludedZntAreas(parameters.CreatePlotsDictionnary, null, br);
                if (br.HasViolations()) return br;

                // Copier les cépages plantés.
                CopyPlantedGrapes(parameters.CreatePlotsDictionnary, null, br);
                if (br.HasViolations()) return br;
            }

            // Runs after the destination plots and all their copied data are in place.
            UpdatePlotsSource(parameters, br);
            if (br.HasViolations()) return br;

            // Settings are saved at farm-year level. Their violations are merged, but the method
            // returns either way.
            new Settings.SettingsService().SaveParcelsGeneration(parcelsGenerationSettings, PVContextLevel.FarmYear, out BusinessResult brSettings);
            br.Merge(brSettings);

            return br;
        }

        /// <summary>
        /// Récuperer les informations à charger sur une parcelle.
        /// </summary>
        /// <returns>retourne les informations à charger sur une parcelle en fonctions des droits.</returns>
        private static PlotInfoLevels GetPlotInfoLevels(FunctionManager functionManager)
        {
            // These four detail groups are always loaded. The ones below are added only when the
            // matching function right is not None.
            PlotInfoLevels infoLevels = PlotInfoLevels.SumUp |
                                        PlotInfoLevels.Description |
                                        PlotInfoLevels.Contrats |
                                        PlotInfoLevels.Cloning;
            if (functionManager.GetFunction("275").RightType != RightType.None)
                infoLevels |= PlotInfoLevels.Spe;
            if (!functionManager.IsRightTypeNone("304"))
                infoLevels |= PlotInfoLevels.Znt;
            if (!functionManager.IsRightTypeNone("312"))
                infoLevels |= PlotInfoLevels.Organic;
            if (!functionManager.IsRightTypeNone("238"))
                infoLevels |= PlotInfoLevels.CatchVentilation;
            // PAC details are loaded only when the solution country code equals the string form of
            // CountryCode.FR.
            if (FunctionManagerServerHelper.GetSolutionCountryCode() == CountryCode.FR.ToString())
                infoLevels |= PlotInfoLevels.Pac;

            return infoLevels;
        }
        /// <summary>
        /// récuperer les parcelles source pour la génération.
        /// </summary>
        /// <returns>retourne les parcelles source.</returns>
        private static BusinessResult<PlotCollection> GetPlotsSource(DefaultFilterSettings sourceDefaultFilterSettings, PlotInfoLevels infoLevels)
        {
            #region parcelsSource
            // Summaries are left out by LoadingLevel.AllWithoutSummaries, RespectThreshold is
            // turned off and map traces are not loaded.
            PlotFilter filter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.AllWithoutSummaries,
                RespectThreshold = false,
                DefaultFilterSettings = sourceDefaultFilterSettings,
                MapFilter = new MapFilter
                {
                    LoadTrace = false
                }
            };

            // The DAL reports into a plain BusinessResult that is merged into the typed result.
            // Value is set even when violations exist, so callers must check them first.
            BusinessResult<PlotCollection> result = new BusinessResult<PlotCollection>();
            BusinessResult br = new BusinessResult();
            PlotCollection parcelsSource = new PlotDalService().LoadPlots(filter, infoLevels, br);
            result.Merge(br);
            result.Value = parcelsSource;
            #endregion
            return result;
        }
        /// <summary>
        /// Mise à jour les parcelles en destination pour recevoir les info venant des parcelles en source( héritage).
        /// </summary>
        /// <returns>retourne la collection de parcelles mit à jour</returns>
        BusinessResult<PlotCollection> UpdatePlotsDestination(Guid farmId, ParcelsGenerationParameters parameters, Dictionary<Guid, Guid> plotMapObjectIdAssociations, FunctionManager functionManager, out Dictionary<PlotKey, PlotKey> matchedPlots)
        {
            // Returns early with a null Value on failure. matchedPlots is still assigned an empty
            // dictionary, since an out parameter must be set before any return.
            BusinessResult<PlotCollection> br = new BusinessResult<PlotCollection>();
            // mise à récuperer pour gérer le jumelage.
            matchedPlots = new Dictionary<PlotKey, PlotKey>();
            // Holds (source plot, new plot) pairs. The list is only passed to CreateNewPlot before
            // being read, so every pair comes from there; each later step reads the new plots from
            // it.
            var newIsletAssociations = new List<Tuple<Common.Parcels.Plot.Plot, Common.Parcels.Plot.Plot>>();

           // Shared between CreateNewPlot and UpdatePlotPAC, so the preset values gathered during
           // creation are available to the PAC update.
           Dictionary<Guid?, Guid?> presetCropPVPlotKindIds = new Dictionary<Guid?, Guid?>();
            bool hasVolFrigoRight = functionManager.GetFunction("241").RightType != RightType.None;
            bool hasPACRight = functionManager.GetFunction("275").RightType != RightType.None;

            // The cadastral plots still available in the destination year are given to each
            // CreateNewPlot call.
            BusinessResult<List<Guid>> plotQuotasResult = new CadastralPlotDalService().GetAvailableCadastralPlots(farmId: farmId, harvestYearId: parameters.HarvestYearDestination.Id);
            List<Guid> cadastralPlotquotas = plotQuotasResult.Value;
            br.Merge(plotQuotasResult);
            if (!br.IsSuccess)
            {
                return br;
            }

            // LoadPlotUnit returns false on failure, and br already holds the reason.
            if (!LoadPlotUnit(parameters, br, out Unit plotUnit))
                return br;

            foreach (Common.Parcels.Plot.Plot sourcePlot in parameters.PlotsSource)
            {
                CreateNewPlot(sourcePlot, newIsletAssociations, parameters, hasPACRight, presetCropPVPlotKindIds, plotUnit, plotMapObjectIdAssociations, cadastralPlotquotas);
            }

            // report des objectifs
            Dictionary<Guid, Crop> dicTemp = new Dictionary<Guid, Crop>();

            // Objectives are carried forward only when crops are not kept and the destination is
            // the next year. They apply to new Plot-kind plots that have a crop and whose source
            // plot had a NextCropId. dicTemp caches crops for the yield steps below.
            if (parameters.ParcelsGenerationSettings.IsCropsKept == 0 && parameters.YearDelta == 1)
            {
                SetCropFromCrop(newIsletAssociations.Where(item => item.Item1.PlotCrop.NextCropId.HasValue)
                                                    .Select(item => item.Item2)
                                                    .Where(item => item.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Plot)
                                                    .Where(item => item.PlotCrop.CropId.HasValue).ToList(),
                parameters.HarvestYearDestination.YearId, FunctionManagerServerHelper.GetSolutionCountryCode(), dicTemp, null, br);
            }

            // report des rendements
            IEnumerable<Common.Parcels.Plot.Plot> listplot = newIsletAssociations
                                                                             .Select(item => item.Item2)
                                                                             .Where(item => item.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Plot || item.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Clot)
                                                                             .Where(item => item.PlotCrop.CropId.HasValue && item.PlotCrop.IsCropPerennial == (int)ZeroOneWithUnknown.No);
            // Only yields that are null or zero get filled, so values already set are kept. For
            // example, a null ObjectiveYield reads as 0 through GetValueOrDefault and is filled
            // from the crop, while 45 is left as is. listplot is lazy and is evaluated separately
            // by each call.
            SetObjectiveYieldFromCrop(listplot
                .Where(item => item.PlotCrop.ObjectiveYield.GetValueOrDefault() == decimal.Zero), dicTemp, null, br);
            SetResidueYieldFromCrop(listplot
                .Where(item => item.PlotCrop.ResidueYield.GetValueOrDefault() == decimal.Zero), dicTemp, null, br);

            #region traitement de la mise à vide des info Vol Frigo par Culture
            // Runs only when right 241 is granted. The PAC update, crop substitution and hidden
            // IAE clearing apply to Plot-kind plots only.
            if (hasVolFrigoRight)
            {
                PlotCollection testPlot = new PlotCollection(newIsletAssociations.Select(item => item.Item2)
                    .Where(p => p.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Plot));
                foreach (Common.Parcels.Plot.Plot p in testPlot)
                {
                    UpdatePlotPAC(p, presetCropPVPlotKindIds, parameters.HarvestYearDestination.YearId);
                }

                br.Merge(PACCropSubstition(new PlotCollection(testPlot), false));

                // Loads the IAE kinds for the plot sheet. ToDictionary throws if two of them share
                // an id.
                var iaeKinds = new SIEDalService { Br = br }
                                        .LoadIAEKinds(new LookupIAEKindFilter { SIEKindSheet = SIEKindSheet.Plot });
                // supprime les type d'IAE masqué.
                {
                    var iaeKindDic = iaeKinds.ToDictionary(item => item.Id);
                    PlotRule.ClearHiddenIaeKind(testPlot, iaeKindDic);
                }
            }
            #endregion

            // Replaces the empty map with pairs whose crop is unchanged. Equals on the nullable
            // ids also counts two null crops as a match. ToDictionary throws if two pairs yield
            // the same source key.
            matchedPlots = newIsletAssociations
                .Where(item => Equals(item.Item1.PlotCrop.CropId, item.Item2.PlotCrop.CropId))
                .ToDictionary(
                src =>
                    new PlotKey { PlotId = src.Item1.Id, SupportId = src.Item1.PlotDescription.SupportId },
                dest =>
                    new PlotKey { PlotId = dest.Item2.Id, SupportId = dest.Item2.PlotDescription.SupportId });

            // compute fertilizing method
            PlotFertiEngineHelperService fertiEngineHelperService = new PlotFertiEngineHelperService();

            // The fertilizing method is computed only for Plot and Clot kinds.
            var plots = new PlotCollection(newIsletAssociations.Select(item => item.Item2)
                .Where(p => p.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Plot || p.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Clot));
            fertiEngineHelperService.ComputePlotsFertiMethod(plots, null);

            // The returned collection holds every new plot, of all kinds, in the order they were
            // created.
            br.Value = new PlotCollection(newIsletAssociations.Select(item => item.Item2));
            
            return br;
        }
        #endregion
    }
}
