/*
 * Gathers, then loads in batches, the reference data that a fertilization conversion or save
 * needs. Callers first run the PrepareToLoad methods for each action, FertiPlot or Plot. These
 * pass the objects to a shared helper that collects the ids to fetch. One of LoadForActions,
 * LoadForFertiPlots or LoadForPlots then reads those ids from the helper and queries the services.
 * Each load step merges its outcome into a shared current result, and the sequence stops at the
 * first step that leaves it failed. Some collections grow across batches and skip ids they already
 * hold, while others are replaced by each load; callers read the properties afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Fertilizing.Converter
{
    /// <summary>
    /// Helper pour le chargement des entités avant une conversion ou une sauvegarde.
    /// </summary>
    public class FEDConverterLoader
    {
        /// <summary>
        /// Résultat courant
        /// </summary>
        private BusinessResult _currentBusinessResult;

        /// <summary>
        /// Helper
        /// </summary>
        private readonly FEDConverterLoaderHelper _fedConverterLoaderHelper = new FEDConverterLoaderHelper();

        /// <summary>
        /// Collection des modes d'enfouissement chargés
        /// </summary>
        public LookupBurryingModeCollection BurryingModes { get; set; } = new LookupBurryingModeCollection();

        /// <summary>
        /// Collection des délais d'enfouissement chargés
        /// </summary>
        public LookupBurryingDelayCollection BurryingDelays { get; set; } = new LookupBurryingDelayCollection();

        /// <summary>
        /// Collection des stades végétatif chargés
        /// </summary>
        public LookupGrowthStageCollection GrowthStages { get; set; } = new LookupGrowthStageCollection();

        /// <summary>
        /// Collection des listes bilan azoté chargées
        /// </summary>
        public Dictionary<FertiListDataKind, LookupFertiListDataCollection> FertiLists { get; private set; }

        /// <summary>
        /// Collection des groupes chargés
        /// </summary>
        public Dictionary<FertiGroupKind, LookupFertiGroupCollection> FertiGroups { get; private set; }

        /// <summary>
        /// Identifiants des principales cultures des exploitations
        /// </summary>
        public Dictionary<Guid, Guid> MainCropIds { get; private set; }

        /// <summary>
        /// Collection des années de campagne
        /// </summary>
        public HarvestYearCollection HarvestYears { get; private set; }

        /// <summary>
        /// Collection des résidus
        /// </summary>
        public LookupResiduesCollection Residues { get; private set; }

        /// <summary>
        /// Collection des communes chargés
        /// </summary>
        public CityPVCollection Cities { get; private set; }

        /// <summary>
        /// Collection des cultures chargées
        /// </summary>
        public LookupCropCollection Crops { get; private set; }

        /// <summary>
        /// Collection des variétés chargées
        /// </summary>
        public LookupVarietyCollection Varieties { get; private set; }

        /// <summary>
        /// Collection des sols chargés
        /// </summary>
        public LookupSoilKindCollection SoilKinds { get; private set; }

        /// <summary>
        /// Collection des engrais
        /// </summary>
        public FertilizerCollection Fertilizers { get; set; } = new FertilizerCollection();

        /// <summary>
        /// Collection des engrais chargés
        /// </summary>
        public LookupFertiFertilizerCollection FertiFertilizers { get; set; } = new LookupFertiFertilizerCollection();

        /// <summary>
        /// Collection des analyses de sol
        /// </summary>
        public SoilAnalysisCollection SoilAnalysis { get; set; } = new SoilAnalysisCollection();

        /// <summary>
        /// Effectue la préparation du chargement pour une action.
        /// </summary>
        /// <param name="action">action</param>
        public void PrepareToLoadForAction(Common.Action.Action action) {
            // Only registers ids with the helper; nothing is queried until LoadForActions runs, so
            // several actions can be prepared first and then loaded in one batch per kind.
            _fedConverterLoaderHelper.PrepareToLoadBurryingModes(action);
            _fedConverterLoaderHelper.PrepareToLoadBurryingDelays(action);
            _fedConverterLoaderHelper.PrepareToLoadGrowthStages(action);
            _fedConverterLoaderHelper.PrepareToLoadFertilizers(action);
        }

        /// <summary>
        /// Effectue le chargement pour des actions.
        /// </summary>
        public BusinessResult LoadForActions() {
            // A fresh result is created for each batch, so the result returned covers only the
            // steps run by this call.
            _currentBusinessResult = new BusinessResult();

            // Each step merges its outcome into _currentBusinessResult; checking IsSuccess after
            // each one stops the chain at the first failure and returns that result.
            LoadBurryingModes();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadBurryingDelays();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadGrowthStages();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            // Fertilizers must be loaded before LoadFertiFertilizers, which takes its ids from the
            // Fertilizers collection rather than from the helper.
            LoadFertilizers();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            // Last step, so its outcome is not checked here; any failure it merges is still
            // carried by the returned result.
            LoadFertiFertilizers();

            return _currentBusinessResult;
        }

        /// <summary>
        /// Permet de préparer le chargement des cultures principales portées par les exploitations
        /// </summary>
        internal void PrepareToLoadMainPlotCrops(FertiPlotCollection fertiPlots) {
            // cropIds gathers every crop id to hand to the helper, while MainCropIds maps each
            // secondary FertiPlot id to the crop id of its main plot; MainCropIds is rebuilt from
            // scratch on each call.
            var cropIds = new HashSet<Guid>();
            MainCropIds = new Dictionary<Guid, Guid>();

            // On ajoute les Ids des cultures appartenant à des exploitations déjà chargées dans la session
            var existingMainPlotCrops = GetExistingMainPlotCrops(fertiPlots);
            // Pairs come from FertiDalService.GetMainPlotCropIds, keyed by secondary FertiPlot id
            // with the crop id as value.
            foreach (KeyValuePair<Guid, Guid> existingMainPlotCrop in existingMainPlotCrops) {
                MainCropIds.Add(existingMainPlotCrop.Key, existingMainPlotCrop.Value);
                cropIds.Add(existingMainPlotCrop.Value);
            }

            // On récupère les FertiPlots présents en session et en cours de création mais dont la FertiPlotDescription.MainPlotId correspond aux informations de l'exploitation à créer/modifier (utile lors d'une conversion de planning)
            var addingMainPlotCrops = GetAddingMainPlotCrops(fertiPlots);
            foreach (KeyValuePair<Guid, Guid> addingMainPlotCrop in addingMainPlotCrops) {
                // Session entries take precedence. Example: if the data layer maps secondary plot
                // S to crop A and the collection holds S's main plot with crop B, MainCropIds[S]
                // ends as B, yet cropIds keeps both A and B because the set is never pruned.
                if (MainCropIds.ContainsKey(addingMainPlotCrop.Key)) {
                    // Si on a déjà un Id pour le même FertiPlot, on le remplace
                    MainCropIds.Remove(addingMainPlotCrop.Key);
                }

                MainCropIds.Add(addingMainPlotCrop.Key, addingMainPlotCrop.Value);
                cropIds.Add(addingMainPlotCrop.Value);
            }

            // Hands the collected crop ids to the helper; MainCropIds itself stays on this loader
            // for callers to read.
            _fedConverterLoaderHelper.PrepareToLoadMainPlotCrops(cropIds);
        }

        /// <summary>
        /// Récupère les dictionnaires des cultures principales, de l'Id de l'exploitation rattachée, des exploitations déjà chargées
        /// </summary>
        private Dictionary<Guid, Guid> GetExistingMainPlotCrops(FertiPlotCollection fertiPlots) {
            // Preparation may run before any LoadFor method has created a result, so one is
            // created here to receive the data layer's outcome.
            if (_currentBusinessResult == null) {
                _currentBusinessResult = new BusinessResult();
            }

            var plotIds = new Dictionary<Guid, Guid>();
            foreach (FertiPlot fertiPlot in fertiPlots) {
                // Only secondary plots point to a main plot through MainPlotId; all other plot
                // kinds are skipped.
                if (fertiPlot.FertiPlotDescription.PVPlotKind != PVPlotKinds.SecondaryPlot) {
                    continue;
                }

                // A FertiPlot id seen twice keeps its first main plot id; the repeat is only
                // reported through a trace event carrying the id and the call stack, and does not
                // fail the result.
                if (plotIds.ContainsKey(fertiPlot.Id)) {
                    // FAE_0642 : Tentative d'ajout d'un id de FertiPlot déjà ajouté dans le dictionnaire des Ids de l'exploitation principale correspondante
                    var traceEventParameters = new TraceEventParameters();
                    traceEventParameters.SetProperty("SecondaryFertiPlotId", fertiPlot.Id.ToString());
                    traceEventParameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                    Trace.TrackEvent("PV.FEDConverterLoader.GetExistingMainPlotCrops", traceEventParameters);
                } else {
                    plotIds.Add(fertiPlot.Id, fertiPlot.FertiPlotDescription.MainPlotId);
                }
            }

            // The dictionary sent maps secondary FertiPlot id to main plot id; the outcome is
            // merged into the current result before its Value is returned.
            var result = FertiDalService.GetMainPlotCropIds(plotIds);
            _currentBusinessResult.Merge(result);
            return result.Value;
        }

        /// <summary>
        /// Récupère les dictionnaires des cultures principales, de l'Id de l'exploitation rattachée des FertiPlots présents dans la session et en cours de création
        /// </summary>
        private static Dictionary<Guid, Guid> GetAddingMainPlotCrops(FertiPlotCollection fertiPlots) {
            // Works only on the given collection and does no data access.
            var result = new Dictionary<Guid, Guid>();
            foreach (FertiPlot fertiPlot in fertiPlots) {
                if (fertiPlot.FertiPlotDescription.PVPlotKind == PVPlotKinds.SecondaryPlot) {
                    // The main plot is found by matching its PlotId against the secondary plot's
                    // MainPlotId; if several match, FirstOrDefault takes the first in collection
                    // order.
                    var mainFertiPlot = fertiPlots.FirstOrDefault(item => item.FertiPlotDescription.PlotId == fertiPlot.FertiPlotDescription.MainPlotId);
                    if (mainFertiPlot != null) {
                        // A secondary plot is left out when its main plot is not in the collection
                        // or has no crop, so any value from the data layer stays in MainCropIds
                        // for it.
                        if (mainFertiPlot.FertiPlotDescription.CropId != null) {
                            result.Add(fertiPlot.Id, mainFertiPlot.FertiPlotDescription.CropId.Value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Effectue la préparation du chargement pour un FertiPlot.
        /// </summary>
        /// <param name="fertiPlot">Planning de fertilisation</param>
        public void PrepareToLoadForFertiPlot(FertiPlot fertiPlot) {
            // Registers the ids a FertiPlot refers to for the later LoadForFertiPlots; fertilizers
            // are taken from its PreviousInputDescription.
            _fedConverterLoaderHelper.PrepareToLoadCrops(fertiPlot);
            _fedConverterLoaderHelper.PrepareToLoadVarieties(fertiPlot);
            _fedConverterLoaderHelper.PrepareToLoadSoilKinds(fertiPlot);
            _fedConverterLoaderHelper.PrepareToLoadCities(fertiPlot);
            _fedConverterLoaderHelper.PrepareToLoadCropSystems(fertiPlot);
            _fedConverterLoaderHelper.PrepareToLoadFertilizers(fertiPlot.PreviousInputDescription);
        }

        /// <summary>
        /// Effectue la préparation du chargement des listes et des groupes pour un FertiPlot.
        /// </summary>
        public void PrepareToLoadFertiListsAndFertiGroups(FertiPlot fertiPlot) {
            // Kept apart from PrepareToLoadForFertiPlot so callers choose whether lists and groups
            // are gathered; LoadForFertiPlots skips both when no ids were registered.
            _fedConverterLoaderHelper.PrepareToLoadFertiLists(fertiPlot);
            _fedConverterLoaderHelper.PrepareToLoadFertiGroups(fertiPlot);
        }

        /// <summary>
        /// Effectue le chargement pour un FertiPlot.
        /// </summary>
        public BusinessResult LoadForFertiPlots() {
            // Harvest years and residues come first and need no prepared ids; the later steps
            // depend on what the PrepareToLoad calls registered.
            _currentBusinessResult = new BusinessResult();

            LoadHarvestYears();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadResidues();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            // FertiLists and FertiGroups are replaced, not merged, by each load, so a batch with
            // new ids drops the entries an earlier batch loaded.
            LoadFertiLists();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadFertiGroups();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadCities();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadCrops();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadVarieties();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadSoilKinds();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadFertilizers();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            // Runs after LoadFertilizers so it sees the fertilizers just appended.
            LoadFertiFertilizers();

            return _currentBusinessResult;
        }

        /// <summary>
        /// Effectue le chargement pour une Plot.
        /// </summary>
        public BusinessResult LoadForPlots() {
            // Loads a smaller set than LoadForFertiPlots: no residues, lists, groups, varieties or
            // fertilizers, but it adds the soil analyses registered by PrepareToLoadForPlot.
            _currentBusinessResult = new BusinessResult();

            LoadHarvestYears();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadCities();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadCrops();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            LoadSoilKinds();
            if (!_currentBusinessResult.IsSuccess) {
                return _currentBusinessResult;
            }

            // Last step; its outcome is merged but not checked before returning.
            LoadSoilAnalysis();

            return _currentBusinessResult;
        }

        private void LoadBurryingDelays() {
            // A null set means nothing was prepared, and the method returns without touching the
            // result.
            if (_fedConverterLoaderHelper.BurryingDelayIds == null) { return; }

            // Removes the ids already in BurryingDelays from the helper's set, so only missing
            // delays are queried; the set is changed in place, so those ids stay removed for later
            // batches.
            _fedConverterLoaderHelper.BurryingDelayIds.ExceptWith(BurryingDelays.Select(i => i.Id));
            if (_fedConverterLoaderHelper.BurryingDelayIds.Count > 0) {
                var filter = new LookupBurryingDelayFilter {
                    DataKinds = DataKinds.Original,
                    LoadingLevel = LoadingLevel.Specific,
                    IdsToLoad = _fedConverterLoaderHelper.BurryingDelayIds,
                };
                var loadListService = new LoadListService();
                // Loaded delays are appended, so BurryingDelays grows across batches; the outcome
                // is merged whether or not it succeeded.
                BurryingDelays.AddRange(loadListService.LoadBurryingDelays(filter, out var result));
                _currentBusinessResult.Merge(result);
            }
        }

        private void LoadBurryingModes() {
            if (_fedConverterLoaderHelper.BurryingModeIds == null) { return; }

            // Same pattern as LoadBurryingDelays: modes already held are removed from the helper's
            // set, and only the rest are loaded and appended.
            _fedConverterLoaderHelper.BurryingModeIds.ExceptWith(BurryingModes.Select(i => i.Id));
            if (_fedConverterLoaderHelper.BurryingModeIds.Count > 0) {
                var filter = new LookupBurryingModeFilter {
                    DataKinds = DataKinds.Original,
                    LoadingLevel = LoadingLevel.Specific,
                    IdsToLoad = _fedConverterLoaderHelper.BurryingModeIds,
                };
                var loadListService = new LoadListService();
                BurryingModes.AddRange(loadListService.LoadBurryingModes(filter, out var result));
                _currentBusinessResult.Merge(result);
            }
        }

        private void LoadGrowthStages() {
            if (_fedConverterLoaderHelper.GrowthStageIds == null) { return; }

            // Same incremental pattern, so growth stages loaded by an earlier batch are not
            // queried again.
            _fedConverterLoaderHelper.GrowthStageIds.ExceptWith(GrowthStages.Select(i => i.Id));
            if (_fedConverterLoaderHelper.GrowthStageIds.Count > 0) {
                BusinessResult result = null;
                var filter = new LookupGrowthStageFilter {
                    DataKinds = DataKinds.Original,
                    LoadingLevel = LoadingLevel.Specific,
                    IdsToLoad = _fedConverterLoaderHelper.GrowthStageIds,
                };
                var loadListService = new LoadListService();
                GrowthStages.AddRange(loadListService.LoadGrowthStages(filter, out result));
                _currentBusinessResult.Merge(result);
            }
        }

        private void LoadCrops() {
            // Unlike the burying and growth stage loads, crops are not filtered against those
            // already held; Crops is replaced by whatever this query returns.
            if (_fedConverterLoaderHelper.CropIds == null || !_fedConverterLoaderHelper.CropIds.Any()) { return; }

            BusinessResult result = null;
            var loadListService = new LoadListService();
            var lookupCropFilter = new LookupCropFilter {
                IdsToLoad = _fedConverterLoaderHelper.CropIds,
                LoadingLevel = LoadingLevel.Specific,
                DataKinds = DataKinds.Original,
                CropInfoLevels = LookupCropInfoLevels.CropKind,
            };
            // CropInfoLevels.CropKind sets how much detail each crop carries, and only original
            // data kinds are requested.
            Crops = loadListService.LoadCrops(lookupCropFilter, null, out result);
            _currentBusinessResult.Merge(result);
        }

        private void LoadFertiGroups() {
            // Both a null and an empty set skip the load, which leaves FertiGroups as it was, or
            // null if it was never loaded.
            if (_fedConverterLoaderHelper.FertiGroupIds == null || !_fedConverterLoaderHelper.FertiGroupIds.Any()) { return; }

            BusinessResult result = null;
            var loadFertilizingService = new LoadFertilizingService();
            var lookupFertiGroupFilter = new LookupFertiGroupFilter {
                LoadingLevel = LoadingLevel.Specific,
                IdsToLoad = _fedConverterLoaderHelper.FertiGroupIds,
                FertiGroupKinds = new List<FertiGroupKind>(_fedConverterLoaderHelper.FertiGroupKinds),
            };
            // The service returns a dictionary keyed by group kind, which replaces FertiGroups.
            FertiGroups = loadFertilizingService.LoadFertiGroups(lookupFertiGroupFilter, out result);
            _currentBusinessResult.Merge(result);
        }

        private void LoadFertiLists() {
            if (_fedConverterLoaderHelper.FertiListIds == null || !_fedConverterLoaderHelper.FertiListIds.Any()) { return; }

            BusinessResult result = null;
            var loadFertilizingService = new LoadFertilizingService();
            var lookupFertiListFilter = new LookupFertiListDataFilter {
                FertiListDataKinds = new List<FertiListDataKind>(_fedConverterLoaderHelper.FertiListDataKinds),
                IdsToLoad = _fedConverterLoaderHelper.FertiListIds,
                LoadingLevel = LoadingLevel.Specific,
                FertiListInfoLevel = FertiListInfoLevels.CropInfoList,
            };
            // Lists come back keyed by FertiListDataKind with crop info attached, and they replace
            // FertiLists.
            FertiLists = loadFertilizingService.LoadFertiListDatas(lookupFertiListFilter, out result);
            _currentBusinessResult.Merge(result);
        }

        private void LoadResidues() {
            // Residues take no ids and have no guard, so they are reloaded on every
            // LoadForFertiPlots call and Residues is replaced.
            BusinessResult result = null;
            var loadPvPlotService = new LoadParcelsService();
            Residues = loadPvPlotService.LoadResidues(out result);
            _currentBusinessResult.Merge(result);
        }

        private void LoadSoilKinds() {
            if (_fedConverterLoaderHelper.SoilKindIds == null || !_fedConverterLoaderHelper.SoilKindIds.Any()) { return; }

            BusinessResult result = null;
            var loadListService = new LoadListService();
            // Soil kinds are the only lookup here queried with DataKinds.Personal alone instead of
            // Original.
            var lookupSoilKindFilter = new LookupSoilKindFilter {
                IdsToLoad = _fedConverterLoaderHelper.SoilKindIds,
                LoadingLevel = LoadingLevel.Specific,
                DataKinds = DataKinds.Personal,
                SoilKindInfoLevel = SoilKindInfoLevels.FertilizerKind,
            };
            SoilKinds = loadListService.LoadSoilKinds(lookupSoilKindFilter, out result);
            _currentBusinessResult.Merge(result);
        }

        private void LoadVarieties() {
            if (_fedConverterLoaderHelper.VarietyIds == null || !_fedConverterLoaderHelper.VarietyIds.Any()) { return; }

            BusinessResult result = null;
            var loadListService = new LoadListService();
            var lookupVarietyFilter = new LookupVarietyFilter {
                IdsToLoad = _fedConverterLoaderHelper.VarietyIds,
                LoadingLevel = LoadingLevel.Specific,
                DataKinds = DataKinds.Original,
                VarietyInfoLevel = VarietyInfoLevels.CatalogDatasSpeciesLink,
            };
            // Varieties are loaded with catalog and species link detail and replace the previous
            // collection.
            Varieties = loadListService.LoadVarieties(lookupVarietyFilter, out result);
            _currentBusinessResult.Merge(result);
        }

        private void LoadHarvestYears() {
            // The result object is created before the guard but is merged only when a load
            // actually happens.
            var result = new BusinessResult();
            // Harvest years are loaded once and then reused; a non-empty collection skips the
            // query on later calls.
            if (HarvestYears == null || HarvestYears.Count == 0) {
                var harvestYearDalService = new HarvestYearDalService();
                // The filter carries no ids, so all harvest years are loaded at full level with
                // default filter settings.
                var harvestYearFilter = new HarvestYearFilter {
                    DefaultFilterSettings = new DefaultFilterSettings(),
                    LoadingLevel = LoadingLevel.Full,
                };
                HarvestYears = harvestYearDalService.LoadHarvestYears(null, harvestYearFilter, result);
                _currentBusinessResult.Merge(result);
            }
        }

        private void LoadCities() {
            if (_fedConverterLoaderHelper.CityIds == null || !_fedConverterLoaderHelper.CityIds.Any()) { return; }

            var result = new BusinessResult();
            // Only the prepared city ids are requested, with LoadFromReferential and
            // RespectThreshold both set to false.
            var cityPVFilter = new CityPVFilter {
                LoadFromReferential = false,
                RespectThreshold = false,
                LoadingLevel = LoadingLevel.Specific,
                Ids = _fedConverterLoaderHelper.CityIds,
            };
            // The loaded cities are wrapped in a new CityPVCollection that replaces Cities.
            Cities = new CityPVCollection(CityPVDalService.LoadNoSync(cityPVFilter, null, result));
            _currentBusinessResult.Merge(result);
        }

        private void LoadSoilAnalysis() {
            // A null or empty set skips the load, and SoilAnalysis keeps its current content.
            if (_fedConverterLoaderHelper.SoilAnalysisIds == null || _fedConverterLoaderHelper.SoilAnalysisIds.Count <= 0) { return; }

            var loadSoilAnalysisService = new InputSoilAnalysisService();
            var filter = new SoilAnalysisFilter {
                LoadingLevel = LoadingLevel.Specific,
                Ids = _fedConverterLoaderHelper.SoilAnalysisIds,
                RespectThreshold = false,
                SoilAnalysisInfoLevels = SoilAnalysisInfoLevels.CropInfo,
            };

            // This service returns its data in the result's Value instead of through an out
            // parameter; Value is assigned after the merge.
            var businessResult = loadSoilAnalysisService.LoadSoilAnalyses(filter);
            _currentBusinessResult.Merge(businessResult);
            SoilAnalysis = businessResult.Value;
        }

        // no-sync : OK. Seulement des lecture des fertilisants existants par l'auteur
        private void LoadFertiFertilizers() {
            // Ids come from the Fertilizers collection, not from the helper, so this must run
            // after LoadFertilizers; with no fertilizers nothing is loaded.
            if (Fertilizers == null || !Fertilizers.Any()) { return; }

            // Fertilizers whose FertiFertilizerId is null or empty are skipped, and the HashSet
            // keeps one copy of an id shared by several fertilizers.
            var idsToLoad = new HashSet<Guid>(Fertilizers.Where(f => !f.Description.FertiFertilizerId.IsNullOrEmpty()).Select(f => f.Description.FertiFertilizerId.Value));
            // Entries already loaded are removed, so FertiFertilizers grows only by the missing
            // ones.
            idsToLoad.ExceptWith(FertiFertilizers.Select(i => i.Id));
            if (idsToLoad.Count > 0) {
                BusinessResult result = null;
                var loadSupplyService = new LoadSupplyService();
                var fertilizerFertiFilter = new LookupFertiFertilizerFilter {
                    DataKinds = DataKinds.Original | DataKinds.Personal, LoadingLevel = LoadingLevel.Specific, IdsToLoad = idsToLoad
                };
                FertiFertilizers.AddRange(loadSupplyService.LoadFertiFertilizers(fertilizerFertiFilter, out result));
                _currentBusinessResult.Merge(result);
            }
        }

        // no-sync : OK. Pas de modification / suppression de la base
        // exception : le LG_Supply_Fertilizer est peut-être créé, si non existant local, par le CC (élément de la campagne)
        private void LoadFertilizers() {
            if (_fedConverterLoaderHelper.SupplyIds == null || !_fedConverterLoaderHelper.SupplyIds.Any()) { return; }

            // Ids of fertilizers already held are removed from the helper's set, which is changed
            // in place.
            _fedConverterLoaderHelper.SupplyIds.ExceptWith(Fertilizers.Select(i => i.Id));
            if (_fedConverterLoaderHelper.SupplyIds.Count > 0) {
                var fertilizerFilter = new FertilizerFilter {
                    DataKinds = DataKinds.Original,
                    FertilizerInfoLevels = FertilizerInfoLevels.BurryingInfo | FertilizerInfoLevels.FertilizerInfo | FertilizerInfoLevels.FertiFertilizerInfo,
                    LoadingLevel = LoadingLevel.Specific,
                    Ids = _fedConverterLoaderHelper.SupplyIds,
                    FertilizerDataKinds = SupplyDataKinds.InputOrOutput,
                    DefaultFilterSettings = new DefaultFilterSettings(),
                };
                var loadFertilizerResult = new FertilizerDalService().LoadFertilizers(fertilizerFilter);
                // Fertilizers are appended only on success, but the outcome is merged either way,
                // so a failure stops the calling sequence.
                if (loadFertilizerResult.IsSuccess) {
                    Fertilizers.AddRange(loadFertilizerResult.Value);
                }
                _currentBusinessResult.Merge(loadFertilizerResult);
            }
        }

        /// <summary>
        /// Effectue la préparation du chargement pour un plot.
        /// </summary>
        /// <param name="plot">Plot</param>
        public void PrepareToLoadForPlot(Common.Parcels.Plot.Plot plot) {
            // Registers the crops, soil kinds, cities and soil analyses of a Plot, which are the
            // lookups LoadForPlots reads.
            _fedConverterLoaderHelper.PrepareToLoadCrops(plot);
            _fedConverterLoaderHelper.PrepareToLoadSoilKinds(plot);
            _fedConverterLoaderHelper.PrepareToLoadCities(plot);
            _fedConverterLoaderHelper.PrepareToLoadSoilAnalysis(plot);
        }

    }
}
