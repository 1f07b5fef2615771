/*
 * Gathers, from a set of plots, the ids of the items they reference, then asks a
 * LoadingListManager to load those items for the plot module's lookups. Initialize works in two
 * phases. First, CollectData walks each plot and appends ids to per-kind lists or raises per-kind
 * flags. Then PrepareLoadingManager turns those lists and flags into lookup filters queued on a
 * new manager. Lists reach filters as HashSets, so an id shared by several plots is requested
 * once, while a raised flag requests a whole list at Minimum level. Some lookups are queued
 * whatever the plots hold, scoped by the module's default farm and harvest-year settings, and one
 * LoadEntities call yields the BusinessResult exposed as Br.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Parcels.Islet;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Collecte les informations nécessaires aux lookups de la recherche.
    /// </summary>
    public sealed class InputPlotModuleLookupsInitializer
    {
        /// <summary>
        /// Result of the LoadEntities call made by Initialize. It stays null until Initialize has
        /// run and is replaced on each later call.
        /// </summary>
        public BusinessResult Br { get; private set; }

        private readonly InputPlotModule _inputPlotModule;
        private readonly FunctionManager _functionManager;
        private readonly List<Common.Parcels.Plot.Plot> _plots;
        /// <summary>
        /// Per-kind id accumulators, filled by the Collect methods and read by the
        /// PrepareLoadingManager methods. Nothing clears them, so a second Initialize call sees the
        /// ids from the first call as well as the new ones. Duplicates are allowed here; they are
        /// removed when a list is copied into a HashSet for IdsToLoad.
        /// </summary>
        private readonly List<int> _cropDestinationIds = new List<int>();
        private readonly List<int> _sIEKindIds = new List<int>();
        private readonly List<int> _botanicalSpeciesIds = new List<int>();
        private readonly List<int> _sowingKindIds = new List<int>();
        private readonly List<Guid> _soilKindIds = new List<Guid>();
        private readonly List<Guid> _soilanalysisIds = new List<Guid>();
        private readonly List<Guid> _isletIds = new List<Guid>();
        private readonly List<Guid> _previousPlotIds = new List<Guid>();
        private readonly List<Guid> _cropIds = new List<Guid>();
        private readonly List<Guid> _varietyIds = new List<Guid>();
        private readonly List<Guid> _pacCropIds = new List<Guid>();
        private readonly List<Guid> _oFAGCropIds = new List<Guid>();
        private readonly List<Guid> _normCropIds = new List<Guid>();
        private readonly List<Guid> _pACSpecificationIds = new List<Guid>();
        private readonly List<Guid> _pACAssociatedPlotSpecificationIds = new List<Guid>();
        private readonly List<Guid> _sIECropIds = new List<Guid>();
        private readonly List<Guid> _cityIds = new List<Guid>();
        private readonly List<Guid> _farmIds = new List<Guid>();
        private readonly List<Guid> _aspectIds = new List<Guid>();
        private readonly List<Guid> _cadastralPlotIds = new List<Guid>();
        private readonly List<Guid> _oADFertilizingIds = new List<Guid>();
        private readonly List<Guid> _plotSpecificationIds = new List<Guid>();
        private readonly List<Guid> _mileosTechnicianIds = new List<Guid>();
        /// <summary>
        /// Flags for lists that are loaded whole rather than by id. Each becomes true as soon as
        /// one plot carries a value of that kind, and nothing sets it back to false.
        /// </summary>
        private bool _hasProtectionKindIds;
        private bool _hasIrrigationKindIds;
        private bool _hasAdviceModeIds;
        private bool _hasProductionKindIds;
        private bool _hasCoverKindsIds;

        /// <summary>
        /// Initialise une nouvelle instance de la classe
        /// <see cref="InputPlotModuleLookupsInitializer"/>.
        /// </summary>
        /// <param name="inputPlotModule">Module de gestion des parcelles.
        /// </param>
        /// <param name="functionManager">Gestionnaire des fonctions de droit.
        /// </param>
        /// <param name="plots">Parcelles dont il faut récupérer les
        /// informations.
        /// </param>
        public InputPlotModuleLookupsInitializer(
            InputPlotModule inputPlotModule,
            FunctionManager functionManager,
            List<Common.Parcels.Plot.Plot> plots)
        {
            _inputPlotModule = inputPlotModule;
            _functionManager = functionManager;
            // The list is stored as given, not copied. Initialize enumerates it with foreach, so
            // it must not be changed while Initialize runs, or List enumeration throws
            // InvalidOperationException.
            _plots = plots;
        }

        /// <summary>
        /// Runs the collectors against one plot. PlotDescription, PlotCrop and PlotHistory are read
        /// without null checks, so each plot must carry them. The PAC, PER and Mileos parts are
        /// optional, and their collectors run only when that part is present.
        /// </summary>
        private void CollectData(Common.Parcels.Plot.Plot plot)
        {
            CollectSoilKindIds(plot);
            CollectSoilAnalysisIds(plot);
            CollectIsletIdsAndFarmIds(plot);
            CollectPreviousPlotIds(plot);
            CollectCropIds(plot);
            CollectVarietyIds(plot);
            CollectBotanicalSpeciesIds(plot);
            CollectCityIds(plot);
            CollectAspectIds(plot);
            CollectCropDestinationIds(plot);
            CollectCadastralPlotIds(plot);
            CollectOadFertilizingIds(plot);
            CollectPlotSpecificationIds(plot);
            if (plot.PlotPAC != null)
            {
                CollectPacCropIds(plot);
                CollectPacSpecificationIds(plot);
                CollectPacAssociatedPlotSpecificationIds(plot);
            }
            if (plot.PlotPER != null)
            {
                CollectOfagCropIds(plot);
                CollectSowingKindIds(plot);
                CollectNormCropIds(plot);
            }
            if (plot.PlotMileos != null)
            {
                CollectMileosTechnicianIds(plot);
            }
            // The flag collectors can run in any order, since each one only ever sets its own flag
            // to true.
            CollectHasProtectionKindIds(plot);
            CollectHasIrrigationKindIds(plot);
            CollectHasAdviceModeIds(plot);
            CollectHasProductionKindIds(plot);
            CollectHasCoverKindIds(plot);
        }

        private void CollectIsletIdsAndFarmIds(Common.Parcels.Plot.Plot plot)
        {
            // The farm id is recorded only alongside an islet id. Plots without an islet therefore
            // add nothing to the farm list that scopes the islet lookup in
            // PrepareLoadingManagerForIslets.
            if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.IsletId))
            {
                _isletIds.Add((Guid)plot.PlotDescription.IsletId);
                _farmIds.Add(plot.PlotDescription.FarmId);
            }
        }

        private void CollectHasProductionKindIds(Common.Parcels.Plot.Plot plot)
        {
            // A null or non-positive id leaves the flag unchanged. Example: three plots with null,
            // 0 and 4 set the flag only on the third plot, and it then stays true for the rest of
            // the loop.
            if (plot.PlotDescription.ProductionKindId != null && plot.PlotDescription.ProductionKindId > 0)
            {
                _hasProductionKindIds = true;
            }
        }

        private void CollectHasAdviceModeIds(Common.Parcels.Plot.Plot plot)
        {
            // Same rule as for production kinds: only a positive advice mode id raises the flag.
            if (plot.PlotDescription.AdviceModeId != null && plot.PlotDescription.AdviceModeId > 0)
            {
                _hasAdviceModeIds = true;
            }
        }

        private void CollectHasIrrigationKindIds(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotDescription.IrrigationKindId != null && plot.PlotDescription.IrrigationKindId > 0)
            {
                _hasIrrigationKindIds = true;
            }
        }

        private void CollectHasProtectionKindIds(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotDescription.ProtectionKindId != null && plot.PlotDescription.ProtectionKindId > 0)
            {
                _hasProtectionKindIds = true;
            }
        }

        private void CollectHasCoverKindIds(Common.Parcels.Plot.Plot plot)
        {
            // Each null-conditional step yields null when CuadernoPlot or CoverKindIds is missing,
            // and null > 0 is false, so such plots leave the flag unset. An empty list leaves it
            // unset too.
            if (plot.CuadernoPlot?.CoverKindIds?.Count > 0)
            {
                _hasCoverKindsIds = true;
            }
        }

        private void CollectPlotSpecificationIds(Common.Parcels.Plot.Plot plot)
        {
            // Every specification of the plot contributes its SpecificationId, so a plot with
            // three specifications adds three entries.
            if (plot.PlotSpecifications.IsNotNullOrEmpty())
            {
                _plotSpecificationIds.AddRange(plot.PlotSpecifications.Select(plotSpecification => plotSpecification.SpecificationId));
            }
        }

        private void CollectOadFertilizingIds(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotDescription.OADFertilizingId.HasValue)
            {
                _oADFertilizingIds.Add(plot.PlotDescription.OADFertilizingId.Value);
            }
        }

        private void CollectCadastralPlotIds(Common.Parcels.Plot.Plot plot)
        {
            // Each entry's CadastralPlot is dereferenced, so every entry must carry one. A null
            // collection adds nothing.
            if (plot.PlotCadastralPlots != null)
            {
                _cadastralPlotIds.AddRange(plot.PlotCadastralPlots.Select(item => item.CadastralPlot.Id));
            }
        }

        private void CollectCropDestinationIds(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotCrop.CropDestinationId.HasValue)
            {
                _cropDestinationIds.Add(plot.PlotCrop.CropDestinationId.Value);
            }
        }

        private void CollectAspectIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.AspectId))
            {
                // Ids already held by the module's AspectDataProvider are skipped, so the aspect
                // filter asks only for aspects it does not yet hold. Two plots with the same
                // missing aspect still add it twice; the HashSet drops the repeat.
                if (!_inputPlotModule.AspectDataProvider.ContainsKey(plot.PlotCrop.AspectId.Value))
                {
                    _aspectIds.Add(plot.PlotCrop.AspectId.Value);
                }
            }
        }

        private void CollectCityIds(Common.Parcels.Plot.Plot plot)
        {
            // CityId is a string. new Guid parses it and throws FormatException when a non-empty
            // value is not in a recognised GUID format.
            if (!String.IsNullOrEmpty(plot.PlotDescription.CityId))
            {
                _cityIds.Add(new Guid(plot.PlotDescription.CityId));
            }
        }

        private void CollectBotanicalSpeciesIds(Common.Parcels.Plot.Plot plot)
        {
            // On a nullable int, > 0 is false when the value is null. Value below is therefore
            // read only for a positive id, and null and zero are both skipped.
            if (plot.PlotCrop.BotanicalSpeciesId > 0)
            {
                _botanicalSpeciesIds.Add(plot.PlotCrop.BotanicalSpeciesId.Value);
            }
        }

        private void CollectNormCropIds(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotPER.NormCropId.HasValue)
            {
                _normCropIds.Add(plot.PlotPER.NormCropId.Value);
            }
        }

        private void CollectSowingKindIds(Common.Parcels.Plot.Plot plot)
        {
            // One plot can add two sowing kinds: one for the OFAG crop and one for the previous or
            // undersown crop.
            if (plot.PlotPER.OFAGCropSowingKindId.HasValue)
            {
                _sowingKindIds.Add(plot.PlotPER.OFAGCropSowingKindId.Value);
            }
            if (plot.PlotPER.PreviousOrUndersownCropSowingKindId.HasValue)
            {
                _sowingKindIds.Add(plot.PlotPER.PreviousOrUndersownCropSowingKindId.Value);
            }
        }

        private void CollectOfagCropIds(Common.Parcels.Plot.Plot plot)
        {
            // The OFAG crop and the previous or undersown crop feed the same list, so one
            // LookupOFAGCropFilter resolves both.
            if (plot.PlotPER.OFAGCropId.HasValue)
            {
                _oFAGCropIds.Add(plot.PlotPER.OFAGCropId.Value);
            }
            if (plot.PlotPER.PreviousOrUndersownCropId.HasValue)
            {
                _oFAGCropIds.Add(plot.PlotPER.PreviousOrUndersownCropId.Value);
            }
        }

        private void CollectPacAssociatedPlotSpecificationIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotPAC.PACAssociatedPlotSpecificationId))
            {
                _pACAssociatedPlotSpecificationIds.Add((Guid)plot.PlotPAC.PACAssociatedPlotSpecificationId);
            }
        }

        private void CollectPacSpecificationIds(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotPAC.PACSpecificationId.HasValue)
            {
                _pACSpecificationIds.Add(plot.PlotPAC.PACSpecificationId.Value);
            }
        }

        private void CollectPacCropIds(Common.Parcels.Plot.Plot plot)
        {
            // One plot can add up to five PAC crop ids: the main crop, the secondary crop and
            // three interplanting crops. They all go into one list and one filter.
            if (!GuidHelper.IsNullOrEmpty(plot.PlotPAC.PACCropId))
            {
                _pacCropIds.Add((Guid)plot.PlotPAC.PACCropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotPAC.SecondaryPACCropId))
            {
                _pacCropIds.Add((Guid)plot.PlotPAC.SecondaryPACCropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotPAC.InterplantingPACCrop1Id))
            {
                _pacCropIds.Add((Guid)plot.PlotPAC.InterplantingPACCrop1Id);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotPAC.InterplantingPACCrop2Id))
            {
                _pacCropIds.Add((Guid)plot.PlotPAC.InterplantingPACCrop2Id);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotPAC.InterplantingPACCrop3Id))
            {
                _pacCropIds.Add((Guid)plot.PlotPAC.InterplantingPACCrop3Id);
            }
        }

        private void CollectVarietyIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.VarietyId))
            {
                _varietyIds.Add((Guid)plot.PlotCrop.VarietyId);
            }
        }

        private void CollectCropIds(Common.Parcels.Plot.Plot plot)
        {
            // Crop ids come from the current and next crop and from eight history slots,
            // PreviousCropId back to N8CropId. One plot therefore adds between zero and ten ids to
            // the shared list that LookupCropFilter loads.
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.CropId))
            {
                _cropIds.Add((Guid)plot.PlotCrop.CropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.NextCropId))
            {
                _cropIds.Add((Guid)plot.PlotCrop.NextCropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.PreviousCropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.PreviousCropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.PenultimateCropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.PenultimateCropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.PrePenultimateCropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.PrePenultimateCropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.N4CropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.N4CropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.N5CropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.N5CropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.N6CropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.N6CropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.N7CropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.N7CropId);
            }
            if (!GuidHelper.IsNullOrEmpty(plot.PlotHistory.N8CropId))
            {
                _cropIds.Add((Guid)plot.PlotHistory.N8CropId);
            }
        }

        private void CollectPreviousPlotIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.PreviousPlotId))
            {
                _previousPlotIds.Add((Guid)plot.PlotDescription.PreviousPlotId);
            }
        }

        private void CollectSoilAnalysisIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.SoilAnalysisId))
            {
                _soilanalysisIds.Add((Guid)plot.PlotDescription.SoilAnalysisId);
            }
        }

        private void CollectSoilKindIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.SoilKindId))
            {
                _soilKindIds.Add((Guid)plot.PlotDescription.SoilKindId);
            }
        }

        private void CollectMileosTechnicianIds(Common.Parcels.Plot.Plot plot)
        {
            if (!GuidHelper.IsNullOrEmpty(plot.PlotMileos.MileosTechnicianId))
            {
                _mileosTechnicianIds.Add((Guid)plot.PlotMileos.MileosTechnicianId);
            }
        }

        /// <summary>
        /// Queues one filter per lookup on the manager through GetEntities, before Initialize calls
        /// LoadEntities. It reads the collected lists and flags, so CollectData must have run for
        /// every plot first. Id-based filters are queued only when their list is non-empty, while
        /// the catalogue filters below are queued on every call.
        /// </summary>
        private void PrepareLoadingManager(LoadingListManager loadingManager)
        {
            PrepareLoadingManagerForSoilKinds(loadingManager);
            PrepareLoadingManagerForSoilanalysis(loadingManager);
            PrepareLoadingManagerForIslets(loadingManager);
            PrepareLoadingManagerForCadastralPlots(loadingManager);
            PrepareLoadingManagerForPreviousPlots(loadingManager);
            PrepareLoadingManagerForCrops(loadingManager);
            PrepareLoadingManagerForVarieties(loadingManager);
            PrepareLoadingManagerForPacCrops(loadingManager);
            PrepareLoadingManagerForPacSpecifications(loadingManager);
            PrepareLoadingManagerForPacAssociatedPlotSpecifications(loadingManager);
            PrepareLoadingManagerForOfagCrops(loadingManager);
            PrepareLoadingManagerForNormCrops(loadingManager);
            PrepareLoadingManagerForSieCrops(loadingManager);
            PrepareLoadingManagerForSieKinds(loadingManager);
            PrepareLoadingManagerForBotanicalSpecies(loadingManager);
            PrepareLoadingManagerForCities(loadingManager);
            PrepareLoadingManagerForUnits(loadingManager);
            // Harvest years are requested for the farms in the module's default filter settings,
            // not for the farms gathered from the plots.
            loadingManager.GetEntities(new AvailableLookupHarvestYearFilter()
            {
                LoadingLevel = LoadingLevel.Minimum,
                FarmIds = _inputPlotModule.PlotFilter.DefaultFilterSettings.FarmIds,
                HarvestYearUsage = HarvestYearUsage.PartialCampaign
            });
            // These catalogue lookups do not depend on the plots and are requested whole at
            // Minimum level on every call.
            loadingManager.GetEntities(new LookupResiduesFilter() { LoadingLevel = LoadingLevel.Minimum });
            loadingManager.GetEntities(new LookupRegrowthFilter() { LoadingLevel = LoadingLevel.Minimum });
            loadingManager.GetEntities(new LookupSowingKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            loadingManager.GetEntities(new LookupPVPlotKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            loadingManager.GetEntities(new LookupObjectKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            loadingManager.GetEntities(new LookupThemeFilter() { LoadingLevel = LoadingLevel.Minimum });
            // Unlike the other id-based lookups, aspects are queued even when no aspect is
            // missing. In that case IdsToLoad is an empty set.
            loadingManager.GetEntities(new LookupAspectFilter() { LoadingLevel = LoadingLevel.Description, IdsToLoad = new HashSet<Guid>(_aspectIds) });
            PrepareLoadingManagerForOadFertilizings(loadingManager);
            PrepareLoadingManagerForProtectionKinds(loadingManager);
            PrepareLoadingManagerForIrrigationKinds(loadingManager);
            PrepareLoadingManagerForAdviceModes(loadingManager);
            PrepareLoadingManagerForSpecificAreaKinds(loadingManager);
            PrepapreLoadingManagerForSpecifications(loadingManager);
            PrepareLoadingManagerForProductionKinds(loadingManager);
            loadingManager.GetEntities(new LookupIAEKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            // These four lookups are scoped by the default harvest year of the module's plot
            // filter, not by plot data.
            loadingManager.GetEntities(new LookupOrchardPlantingDateFilter() { HarvestYearId = _inputPlotModule.PlotFilter.DefaultFilterSettings.HarvestYearId });
            loadingManager.GetEntities(new LookupHempCultivationDestinationFilter() { HarvestYearId = _inputPlotModule.PlotFilter.DefaultFilterSettings.HarvestYearId });
            loadingManager.GetEntities(new LookupPloughingPeriodFilter() { HarvestYearId = _inputPlotModule.PlotFilter.DefaultFilterSettings.HarvestYearId });
            loadingManager.GetEntities(new LookupInterplantingCoverFilter() { HarvestYearId = _inputPlotModule.PlotFilter.DefaultFilterSettings.HarvestYearId });
            loadingManager.GetEntities(new LookupAgriculturalActivityDetailFilter());
            PrepareLoadingManagerForMileosTechnician(loadingManager);
            PrepareLoadingManagerForCoverKinds(loadingManager);
        }

        private void PrepareLoadingManagerForProductionKinds(LoadingListManager loadingManager)
        {
            // Production kinds are requested whole at Minimum level, not by id, as soon as any
            // plot has a positive production kind id.
            if (_hasProductionKindIds)
            {
                loadingManager.GetEntities(new LookupProductionKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            }
        }

        private void PrepapreLoadingManagerForSpecifications(LoadingListManager loadingManager)
        {
            // Only the specifications referenced through the plots' PlotSpecifications are
            // requested, and only when there is at least one.
            if (_plotSpecificationIds.Any())
            {
                loadingManager.GetEntities(new LookupSpecificationFilter { IdsToLoad = new HashSet<Guid>(_plotSpecificationIds) });
            }
        }

        private void PrepareLoadingManagerForProtectionKinds(LoadingListManager loadingManager)
        {
            // Same pattern as production kinds: the full protection kind list is loaded when any
            // plot uses one.
            if (_hasProtectionKindIds)
            {
                loadingManager.GetEntities(new LookupProtectionKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            }
        }

        private void PrepareLoadingManagerForIrrigationKinds(LoadingListManager loadingManager)
        {
            if (_hasIrrigationKindIds)
            {
                loadingManager.GetEntities(new LookupIrrigationKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            }
        }

        private void PrepareLoadingManagerForAdviceModes(LoadingListManager loadingManager)
        {
            if (_hasAdviceModeIds)
            {
                loadingManager.GetEntities(new LookupAdviceModeFilter() { LoadingLevel = LoadingLevel.Minimum });
            }
        }

        private void PrepareLoadingManagerForSpecificAreaKinds(LoadingListManager loadingManager)
        {
            // The right is looked up by the code string shown. Specific area kinds are queued only
            // when that function exists and its RightType is not None. A missing function or no
            // right skips them.
            var function = _functionManager.GetFunction("183");
            if (function != null && function.RightType != RightType.None)
            {
                loadingManager.GetEntities(new LookupSpecificAreaKindFilter() { LoadingLevel = LoadingLevel.Minimum });
            }
        }

        private void PrepareLoadingManagerForOadFertilizings(LoadingListManager loadingManager)
        {
            if (_oADFertilizingIds.Any())
            {
                // Only fertilizing ids taken from plot descriptions are requested, at Description
                // level.
                loadingManager.GetEntities(new LookupOADFertilizingFilter()
                {
                    LoadingLevel = LoadingLevel.Description,
                    IdsToLoad = new HashSet<Guid>(_oADFertilizingIds)
                });
            }
        }

        /// <summary>
        /// Static because it uses no instance state. The unit lookup is queued on every call with
        /// the same fixed settings.
        /// </summary>
        private static void PrepareLoadingManagerForUnits(LoadingListManager loadingManager)
        {
            loadingManager.GetEntities(new LookupUnitFilter
            {
                UnitUsageKinds = UnitUsageKinds.None,
                UnitVisibility = UnitVisibilityKind.ApplicativeAndTechnical,
                UnitKinds = UnitKinds.Calculation,
                LoadingLevel = LoadingLevel.Minimum
            });
        }

        private void PrepareLoadingManagerForCities(LoadingListManager loadingManager)
        {
            // City ids come from parsed strings, and only current city data is requested.
            if (_cityIds.Any())
            {
                loadingManager.GetEntities(new CityFilter
                {
                    IdsToLoad = new HashSet<Guid>(_cityIds),
                    DataKinds = DataKinds.Current,
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForBotanicalSpecies(LoadingListManager loadingManager)
        {
            if (_botanicalSpeciesIds.Any())
            {
                loadingManager.GetEntities(new LookupBotanicalSpeciesFilter
                {
                    IdsToLoad = new HashSet<int>(_botanicalSpeciesIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForSieKinds(LoadingListManager loadingManager)
        {
            if (_sIEKindIds.Any())
            {
                loadingManager.GetEntities(new LookupSIEKindFilter
                {
                    IdsToLoad = new HashSet<int>(_sIEKindIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForSieCrops(LoadingListManager loadingManager)
        {
            if (_sIECropIds.Any())
            {
                loadingManager.GetEntities(new LookupSIECropFilter
                {
                    IdsToLoad = new HashSet<Guid>(_sIECropIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForNormCrops(LoadingListManager loadingManager)
        {
            if (_normCropIds.Any())
            {
                loadingManager.GetEntities(new LookupNormCropFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_normCropIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForOfagCrops(LoadingListManager loadingManager)
        {
            if (_oFAGCropIds.Any())
            {
                // The OFAG crop filter takes a year value, not a harvest-year id. The id from the
                // module's DefaultFilter is resolved through LookupHarvestYearDataProvider, and
                // its YearId is passed as HarvestYear. The returned entity is dereferenced
                // directly, so that harvest year must be resolvable there.
                int? year =
                    _inputPlotModule.InstanceFor<LookupHarvestYearDataProvider>(
                        LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(
                            _inputPlotModule.DefaultFilter.HarvestYearId).YearId;

                loadingManager.GetEntities(new LookupOFAGCropFilter
                {
                    IdsToLoad = new HashSet<Guid>(_oFAGCropIds),
                    LoadingLevel = LoadingLevel.Description,
                    HarvestYear = year
                });
            }
        }

        private void PrepareLoadingManagerForPacAssociatedPlotSpecifications(LoadingListManager loadingManager)
        {
            if (_pACAssociatedPlotSpecificationIds.Any())
            {
                loadingManager.GetEntities(new LookupPACAssociatedPlotSpecificationFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_pACAssociatedPlotSpecificationIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForPacSpecifications(LoadingListManager loadingManager)
        {
            if (_pACSpecificationIds.Any())
            {
                loadingManager.GetEntities(new LookupPACSpecificationFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_pACSpecificationIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForPacCrops(LoadingListManager loadingManager)
        {
            if (_pacCropIds.Any())
            {
                // All five PAC crop slots gathered per plot are resolved by this single request.
                loadingManager.GetEntities(new LookupPACCropFilter
                {
                    IdsToLoad = new HashSet<Guid>(_pacCropIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForVarieties(LoadingListManager loadingManager)
        {
            if (_varietyIds.Any())
            {
                // Varieties are limited to current data, like crops and cities.
                loadingManager.GetEntities(new LookupVarietyFilter
                {
                    IdsToLoad = new HashSet<Guid>(_varietyIds),
                    LoadingLevel = LoadingLevel.Description,
                    DataKinds = DataKinds.Current,
                });
            }
        }

        private void PrepareLoadingManagerForCrops(LoadingListManager loadingManager)
        {
            if (_cropIds.Any())
            {
                // Crops are requested at Enterprise info level with current data only. Current,
                // next and history crop ids share this single request.
                loadingManager.GetEntities(new LookupCropFilter
                {
                    IdsToLoad = new HashSet<Guid>(_cropIds),
                    DataKinds = DataKinds.Current,
                    LoadingLevel = LoadingLevel.Description,
                    CropInfoLevels = LookupCropInfoLevels.Enterprise
                });
            }
        }

        private void PrepareLoadingManagerForPreviousPlots(LoadingListManager loadingManager)
        {
            if (_previousPlotIds.Any())
            {
                // The plot lookup provider is cleared only when previous plots are to be
                // requested. With no previous plot ids, its earlier content is left as it was.
                // RespectThreshold is turned off for this request.
                _inputPlotModule.LookupPlotDataProvider.Clear();

                loadingManager.GetEntities(new LookupPlotFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_previousPlotIds),
                    LoadingLevel = LoadingLevel.Description,
                    RespectThreshold = false
                });
            }
        }

        private void PrepareLoadingManagerForCadastralPlots(LoadingListManager loadingManager)
        {
            // The cadastral plot provider is cleared on every call, before the id check. It is
            // therefore emptied even when no plot has cadastral plots.
            _inputPlotModule.LookupCadastralPlotDataProvider.Clear();
            if ((_cadastralPlotIds != null) &&
                (_cadastralPlotIds.Any()))
            {
                loadingManager.GetEntities(new LookupCadastralPlotFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_cadastralPlotIds),
                    LoadingLevel = LoadingLevel.Description
                });
            }
        }

        private void PrepareLoadingManagerForIslets(LoadingListManager loadingManager)
        {
            // The islet provider is cleared and an islet lookup is queued on every call, for the
            // default harvest year. FarmIds receives a copy of the collected farm ids, which can
            // repeat a farm once for each plot on it.
            _inputPlotModule.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).Clear();
            loadingManager.GetEntities(
                new LookupIsletFilter()
                {
                    HarvestYearId = _inputPlotModule.PlotFilter.DefaultFilterSettings.HarvestYearId,
                    FarmIds = _farmIds.ToList()
                });
        }

        private void PrepareLoadingManagerForSoilanalysis(LoadingListManager loadingManager)
        {
            if (_soilanalysisIds.Any())
            {
                // Only the soil analyses referenced by plot descriptions are requested.
                loadingManager.GetEntities(new LookupSoilAnalysisFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_soilanalysisIds),
                    LoadingLevel = LoadingLevel.Description,
                });
            }
        }

        private void PrepareLoadingManagerForSoilKinds(LoadingListManager loadingManager)
        {
            if (_soilKindIds.Any())
            {
                // Archived soil kinds are requested alongside current ones, so archived entries
                // referenced by plots are included in the request.
                loadingManager.GetEntities(new LookupSoilKindFilter()
                {
                    IdsToLoad = new HashSet<Guid>(_soilKindIds),
                    LoadingLevel = LoadingLevel.Description,
                    DataKinds = DataKinds.Current | DataKinds.Archive,
                });
            }
        }

        private void PrepareLoadingManagerForMileosTechnician(LoadingListManager loadingManager)
        {
            if (_mileosTechnicianIds.Any())
            {
                // Technicians are collected only from plots that have a Mileos part.
                loadingManager.GetEntities(
                    new LookupMileosTechnicianFilter()
                    {
                        IdsToLoad = new HashSet<Guid>(_mileosTechnicianIds),
                        LoadingLevel = LoadingLevel.Description,
                    });
            }
        }

        private void PrepareLoadingManagerForCoverKinds(LoadingListManager loadingManager)
        {
            if (_hasCoverKindsIds)
            {
                // Queued with a filter left at its default settings, and no ids, when any plot has
                // cover kinds.
                loadingManager.GetEntities(
                    new LookupCoverKindFilter()
                    {
                    });
            }
        }

        /// <summary>
        /// Réalise l'initialisation.
        /// </summary>
        public void Initialize()
        {
            // Collection must finish for all plots before preparation, because the prepare methods
            // read the accumulated lists and flags.
            foreach (Common.Parcels.Plot.Plot plot in _plots)
            {
                CollectData(plot);
            }

            // A new manager is built on the module for each call, so filters queued by an earlier
            // Initialize are not carried over, although the id lists are.
            var loadingManager = new LoadingListManager(_inputPlotModule);
            PrepareLoadingManager(loadingManager);
            // The queued entities are loaded for the module, and the out BusinessResult is copied
            // to Br.
            loadingManager.LoadEntities(_inputPlotModule, out var br);
            Br = br;
        }
    }
}
