/*
 * Resets and recalculates the plot data that depends on a plot's PAC crop when that crop changes,
 * and holds helpers for copying plots between years. The batch PACCropIdChanged loads every PAC
 * crop involved in a single query and passes each changed plot to the single-plot overload. That
 * overload clears the PAC specifications, resets the fields tied to a change of surface category,
 * and then runs one Reset helper per option the new crop may not allow. Other members recalculate
 * fertilizing plots, link source plots to their copies, build copies of map objects and count
 * islets through the data-access services.
 */
using NetTopologySuite.Geometries;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot;

public partial class InputPlotService : ServiceBase, IInputPlotService
{
    /// <summary>
    /// Each tuple pairs a plot, which already holds its current PACCropId, with the PACCropId it
    /// had before the edit.
    /// </summary>
    public static void PACCropIdChanged(IList<Tuple<Common.Parcels.Plot.Plot, Guid?>> plotsOldPacCropIds)
    {
        // If no plot's crop id differs from its previous id, the method returns before any crop
        // lookup is loaded.
        if (plotsOldPacCropIds.All(item => item.Item1.PlotPAC.PACCropId == item.Item2))
        {
            return;
        }

        // Current and previous ids are merged into one set, with null mapped to Guid.Empty and
        // then dropped. For example, plots (A, old B) and (A, old null) give the set {A, B}.
        LookupPACCropFilter lookupPACCropFilter = new LookupPACCropFilter
        {
            LoadingLevel = LoadingLevel.Minimal,
            IdsToLoad = new HashSet<Guid>(plotsOldPacCropIds.Select(item => item.Item1.PlotPAC.PACCropId ?? Guid.Empty).Concat(plotsOldPacCropIds.Select(item => item.Item2 ?? Guid.Empty)).Where(id => id != Guid.Empty))
        };

        LoadListService listService = new LoadListService();
        // Every non-empty id read from this dictionary later must be among the loaded crops,
        // because the indexer throws KeyNotFoundException for a missing key.
        Dictionary<Guid, LookupPACCrop> lookupPACCropsDictionary = listService.LoadPACCrops(lookupPACCropFilter, out _).ToDictionary(item => item.Id);
        // Crops are looked up once for all plots, including unchanged ones, so that each changed
        // plot can find its crop in memory.
        LookupCropCollection lookupCrops = GetCropsFromPlots(new Common.Parcels.Plot.PlotCollection(plotsOldPacCropIds.Select(item => item.Item1)));

        foreach (Tuple<Common.Parcels.Plot.Plot, Guid?> originalPlot in plotsOldPacCropIds)
        {
            Common.Parcels.Plot.Plot updatingPlot = originalPlot.Item1;
            if (updatingPlot.PlotPAC.PACCropId == originalPlot.Item2)
            {
                continue;
            }

            // The local oldLookupPACCrop holds the crop for the plot's current id, and
            // newLookupPACCrop holds the crop for the previous id. The call below passes them in
            // reverse order, so the overload's newPACCrop is the current crop and its oldPACCrop
            // is the previous one.
            LookupPACCrop? oldLookupPACCrop = null;
            if (updatingPlot.PlotPAC.PACCropId.GetValueOrDefault() != Guid.Empty)
            {
                oldLookupPACCrop = lookupPACCropsDictionary[updatingPlot.PlotPAC.PACCropId.Value];
            }

            LookupPACCrop? newLookupPACCrop = null;
            if (originalPlot.Item2.GetValueOrDefault() != Guid.Empty)
            {
                newLookupPACCrop = lookupPACCropsDictionary[originalPlot.Item2.Value];
            }

            // The overload runs only when the plot's current id is set. A plot whose crop was
            // cleared to null or Guid.Empty is skipped and keeps all of its PAC data.
            if (oldLookupPACCrop != null)
            {
                PACCropIdChanged(
                    updatingPlot, 
                    newLookupPACCrop, 
                    oldLookupPACCrop,
                    lookupCrops.Find(x => x.Id.IsEqual(updatingPlot.PlotCrop.CropId)));
            }
        }
    }

    /// <summary>
    /// Specifications are cleared first and always. When newPACCrop is null, nothing else changes,
    /// so every option reset depends on the new crop being known.
    /// </summary>
    public static void PACCropIdChanged(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop? oldPACCrop, LookupPACCrop? newPACCrop, LookupCrop lookupCrop)
    {
        ResetPACSpecifications(updatingPlot);

        // Runs only when both crops are known and their surface categories differ. Moving between
        // two crops of the same category keeps the border length and the grassland and plowing
        // flags.
        if (oldPACCrop != null && (newPACCrop != null && (newPACCrop.AgriculturalSurfaceCategory != oldPACCrop.AgriculturalSurfaceCategory)))
        {
            updatingPlot.PlotPAC.SIEBorderLength = null;

            // Leaving for a category other than GrassSystem clears the grassland target-area flag.
            if (newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrassSystem)
            {
                updatingPlot.PlotPAC.IsGrassSystemMeasureTargetArea = false;
            }
            // PPConversion is set to false here, whereas ResetPACData sets it to null.
            if (newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrassSystem)
            {
                updatingPlot.PlotPAC.PPConversion = false;
            }
            // PPPlowing is kept only when the new category is Annual or MarketGardening.
            if (newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.Annual && newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.MarketGardening)
            {
                updatingPlot.PlotPAC.PPPlowing = null;
            }
        }

        if (newPACCrop != null)
        {
            // Each Reset helper clears a single field or a small group, and only when PAC.PACRules
            // says the new crop code (and, for some helpers, its category) does not allow that
            // option. Allowed values stay as they are.
            ResetIsFarmerSeed(updatingPlot, newPACCrop);
            ResetIsCertifiedSeed(updatingPlot, newPACCrop);

            ResetCultivatedUnderCover(updatingPlot, newPACCrop);
            ResetIsCropForDehydratation(updatingPlot, newPACCrop);
            ResetPloughingPeriodId(updatingPlot, newPACCrop);
            ResetSecondaryPACCropId(updatingPlot, newPACCrop);
            ResetSeedDestination(updatingPlot, newPACCrop);
            ResetDOMOnlyData(updatingPlot, newPACCrop);
            // Unlike the helpers around it, this reset does not depend on the new crop. The
            // exemption flag is cleared on every change whose new crop is known.
            ResetIsUkraineExemption(updatingPlot);
            ResetInterplantingCoverId(updatingPlot, newPACCrop);
            ResetOrchardPlantingDateId(updatingPlot, newPACCrop);
            ResetIsDeclaredAsIAE(updatingPlot, newPACCrop);
            ResetNonUseOfPhyto(updatingPlot, newPACCrop);

            //If specification ID missing with SAU, fill automatically
            if (newPACCrop.AgriculturalSurfaceCategory == AgriculturalSurfaceCategory.Annual)
            {
                // This refill can happen because ResetPACSpecifications at the start of the method
                // cleared PACSpecificationId.
                SetPACSpecificationId(updatingPlot, lookupCrop, newPACCrop);
            }

            // This check comes after the specification refill, so for a crop of kind NoData,
            // ResetPACData clears the specification again together with all other PAC data. An
            // Annual crop of kind NoData therefore ends up with no specification.
            if (newPACCrop.NeedAdditionalData == NeedAdditionalDataKind.NoData)
            {
                ResetPACData(updatingPlot);
            }
        }
    }

    /// <summary>
    /// Both the all-year and the part-year under-cover flags are cleared together when the crop
    /// code does not allow cultivation under cover.
    /// </summary>
    private static void ResetCultivatedUnderCover(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.CultivatedUnderCoverAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.IsUnderCoverAllYearCultivated = false;
            updatingPlot.PlotPAC.IsUnderCoverPartYearCultivated = false;
        }
    }

    private static void ResetIsCertifiedSeed(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsCertifiedSeedAllowed(newPACCrop.AgriculturalSurfaceCategory, newPACCrop.Code))
        {
            updatingPlot.PlotPAC.IsCertifiedSeed = false;
        }
    }

    private static void ResetIsFarmerSeed(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsFarmerSeedAllowed(newPACCrop.AgriculturalSurfaceCategory, newPACCrop.Code))
        {
            updatingPlot.PlotPAC.IsFarmerSeed = false;
        }
    }

    /// <summary>
    /// The planting date is kept when either the overseas (DOM) rule or the metropolitan rule
    /// allows it. It is cleared only when both rules refuse it.
    /// </summary>
    private static void ResetOrchardPlantingDateId(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsDomOrchardPlantingDateAllowed(newPACCrop.Code)
            && !PAC.PACRules.IsMetroOrchardPlantingDateAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.OrchardPlantingDateId = null;
        }
    }

    private static void ResetInterplantingCoverId(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsInterplantingCoverAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.InterplantingCoverId = null;
        }
    }
    private static void ResetIsUkraineExemption(Common.Parcels.Plot.Plot updatingPlot)
    {
        updatingPlot.PlotPAC.IsUkraineExemption = false;
    }

    /// <summary>
    /// Only IsUnderForestCover is cleared when the crop code fails the DOM-only check.
    /// </summary>
    private static void ResetDOMOnlyData(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsDOMOnlyAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.IsUnderForestCover = false;
        }
    }

    /// <summary>
    /// SeedDestination is reset to the None enum value rather than to null.
    /// </summary>
    private static void ResetSeedDestination(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.SeedDestinationAllowed(newPACCrop.AgriculturalSurfaceCategory, newPACCrop.Code))
        {
            updatingPlot.PlotPAC.SeedDestination = Common.Parcels.SeedDestination.None;
        }
    }

    /// <summary>
    /// The secondary crop is cleared when the rule rejects the category and code pair of the new
    /// crop.
    /// </summary>
    private static void ResetSecondaryPACCropId(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.SecondaryPACCropAllowed(newPACCrop.AgriculturalSurfaceCategory, newPACCrop.Code))
        {
            updatingPlot.PlotPAC.SecondaryPACCropId = null;
        }
    }

    /// <summary>
    /// The null-forgiving operator assigns null without a nullable warning on this property.
    /// </summary>
    private static void ResetPloughingPeriodId(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.PloughingPeriodAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.PloughingPeriodId = null!;
        }
    }

    private static void ResetIsCropForDehydratation(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsCropForDehydratationAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.IsCropForDehydratation = false;
        }
    }

    private static void ResetIsDeclaredAsIAE(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsDeclaredAsIAEAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.IsDeclaredAsIAE = false;
        }
    }

    private static void ResetNonUseOfPhyto(Common.Parcels.Plot.Plot updatingPlot, LookupPACCrop newPACCrop)
    {
        if (!PAC.PACRules.IsNonUseOfPhytoAllowed(newPACCrop.Code))
        {
            updatingPlot.PlotPAC.NonUseOfPhyto = false;
        }
    }

    /// <summary>
    /// Clears the main and associated-plot specification ids and the three interplanting crop
    /// slots. The single-plot overload calls this on every crop change, and ResetPACData calls it
    /// as its first step.
    /// </summary>
    public static void ResetPACSpecifications(Common.Parcels.Plot.Plot updatingPlot)
    {
        updatingPlot.PlotPAC.PACSpecificationId = null;
        updatingPlot.PlotPAC.PACAssociatedPlotSpecificationId = null;
        updatingPlot.PlotPAC.InterplantingPACCrop1Id = null;
        updatingPlot.PlotPAC.InterplantingPACCrop2Id = null;
        updatingPlot.PlotPAC.InterplantingPACCrop3Id = null;
    }

    /// <summary>
    /// Clears every PAC declaration field back to its default: flags to false, ids and the plowing
    /// and conversion values to null, MAEC and PRV strings to empty, and the enums to None. It is
    /// used when the new crop needs no additional data.
    /// </summary>
    public static void ResetPACData(Common.Parcels.Plot.Plot updatingPlot)
    {
        ResetPACSpecifications(updatingPlot);
        updatingPlot.PlotPAC.IsSeedDestination = false;
        updatingPlot.PlotPAC.IsOrganicFarmingManaged = false;
        updatingPlot.PlotPAC.OrganicFarmingInvolve = Common.Parcels.OrganicFarmingInvolve.None;
        updatingPlot.PlotPAC.IsOrganicMarketManaged = false;
        updatingPlot.PlotPAC.IsAnnualCropsManaged = false;
        updatingPlot.PlotPAC.MAEC1 = String.Empty;
        updatingPlot.PlotPAC.MAECTarget1 = false;
        updatingPlot.PlotPAC.MAEC2 = String.Empty;
        updatingPlot.PlotPAC.MAECTarget2 = false;
        updatingPlot.PlotPAC.MAEC3 = String.Empty;
        updatingPlot.PlotPAC.MAECTarget3 = false;
        updatingPlot.PlotPAC.Agroforestry = Common.Parcels.Agroforestry.None;
        updatingPlot.PlotPAC.IAEKindId = null;
        updatingPlot.PlotPAC.SeedDestination = Common.Parcels.SeedDestination.None;
        updatingPlot.PlotPAC.IsGrassSystemMeasureTargetArea = false;
        updatingPlot.PlotPAC.PRVCommitment = String.Empty;
        updatingPlot.PlotPAC.PPConversion = null;
        updatingPlot.PlotPAC.PPPlowing = null;
        updatingPlot.PlotPAC.IsUnderCoverAllYearCultivated = false;
        updatingPlot.PlotPAC.IsUnderCoverPartYearCultivated = false;
        updatingPlot.PlotPAC.IsCertifiedSeed = false;
        updatingPlot.PlotPAC.IsFarmerSeed = false;
        updatingPlot.PlotPAC.IsUnderForestCover = false;
        updatingPlot.PlotPAC.IsCropForDehydratation = false;
        updatingPlot.PlotPAC.IsUnderForestCover = false;
        updatingPlot.PlotPAC.PloughingPeriodId = null;
        updatingPlot.PlotPAC.InterplantingCoverId = null;
        updatingPlot.PlotPAC.SecondaryPACCropId = null;
        updatingPlot.PlotPAC.OrchardPlantingDateId = null;
        updatingPlot.PlotPAC.HempCultivationDestinationId = null;
        updatingPlot.PlotPAC.IsDeclaredAsIAE = false;
        updatingPlot.PlotPAC.NonUseOfPhyto = false;
    }

    /// <summary>
    /// Does nothing when businessResult has already failed, when the list is empty, or when
    /// function "125" is missing or has RightType.None. Errors from loading and calculation are
    /// merged into the caller's businessResult.
    /// </summary>
    static void UpdateFertiPlots(IList<Common.Parcels.Plot.Plot> plots, FunctionManager functionManager, BusinessResult businessResult)
    {
        if (!businessResult.IsSuccess)
        {
            return;
        }

        if (plots.Count == 0)
        {
            return;
        }

        Function? functionFertilizing = functionManager.GetFunction("125");
        if (functionFertilizing == null || functionFertilizing.RightType == RightType.None)
        {
            return;
        }

        // Plots are handled in one group per distinct harvest year, because the filter used for
        // both the advice check and the fertilizing load is built for one year.
        foreach (Guid harvestyearId in plots.Select(item => item.PlotDescription.HarvestYearId).Distinct())
        {
            IEnumerable<Common.Parcels.Plot.Plot> plotsWithHarvestYear = plots.Where(item => item.PlotDescription.HarvestYearId == harvestyearId);
            // Farm ids are taken from every plot in the list, not only from the plots of this
            // harvest year.
            List<Guid> farmIds = plots.Select(item => item.PlotDescription.FarmId).Distinct().ToList();
            DefaultFilterSettings filterFertilizing = new DefaultFilterSettings
            {
                HarvestYearId = harvestyearId,
                FarmIds = farmIds
            };
            // The year is skipped when its advice is closed or when the check itself leaves
            // businessResult failed. Once businessResult has failed, every later year is also
            // skipped here.
            if (Advice.AdviceRuleService.IsAdviceClosed(null, filterFertilizing, businessResult)
                || !businessResult.IsSuccess)
            {
                continue;
            }
            Common.Fertilizing.FertiPlotFilter filter = new Common.Fertilizing.FertiPlotFilter
            {
                DefaultFilterSettings = filterFertilizing,
                LoadingLevel = LoadingLevel.Minimal,
                IsFertiPlotCreating = false,
                PlotIds = new HashSet<Guid>(plotsWithHarvestYear.Select(item => item.Id)),
                FertiPlotInfoLevels = Common.Fertilizing.FertiPlotInfoLevels.All
            };

            Fertilizing.FertiService fertiService = new Fertilizing.FertiService();
            Data.BusinessResult<Common.Fertilizing.FertiPlotCollection> fertiLoadBusinessResult = fertiService.LoadFertiPlots(filter);
            businessResult.Merge(fertiLoadBusinessResult);
            // Calculation and saving happen only when the load succeeded and returned at least one
            // fertilizing plot. The Precise service level is requested.
            if (businessResult.IsSuccess && fertiLoadBusinessResult.Value.IsNotNullOrEmpty())
            {
                fertiService.CalcAndSave(fertiLoadBusinessResult.Value, Common.Fertilizing.ServiceLevel.Precise, out var calcBusinessResult);
                businessResult.Merge(calcBusinessResult);
            }
        }
    }

    /// <summary>
    /// Checks that plot is not null, then loads its history with an empty PlotFilter. Errors are
    /// reported through the new businessResult, not thrown.
    /// </summary>
    public Common.Parcels.Plot.PlotHistory LoadPlotHistory(Common.Parcels.Plot.Plot plot, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(plot, "plot");
        businessResult = new BusinessResult();
        Common.Parcels.Plot.PlotHistory plotHistory = PlotDalService.LoadPlotHistory(plot, new Common.Parcels.Plot.PlotFilter(), businessResult);
        return plotHistory;
    }

    /// <summary>
    /// Works only when YearDelta is -1. It writes into each source plot the id held for it in
    /// CreatePlotsDictionnary and saves those plots.
    /// </summary>
    private static void UpdatePlotsSource(ParcelsGenerationParameters parameters, BusinessResult businessResult)
    {
        if (parameters.YearDelta != -1)
        {
            return;
        }

        Common.Parcels.Plot.PlotCollection plotCollectionToUpdate = new Common.Parcels.Plot.PlotCollection();
        // Source plots with PVPlotKindId 8 and source plots without an entry in the dictionary are
        // left unchanged.
        foreach (Common.Parcels.Plot.Plot plotToCopy in parameters.PlotsSource.Where(item => item.PlotCrop.PVPlotKindId != 8 && parameters.CreatePlotsDictionnary.ContainsKey(item.Id)))
        {
            // The source plot object is changed in place before it is saved.
            plotToCopy.PlotDescription.PreviousPlotId = parameters.CreatePlotsDictionnary[plotToCopy.Id];

            plotCollectionToUpdate.Add(plotToCopy);
        }

        if (plotCollectionToUpdate.Any())
        {
            PlotDalService plotDalService = new PlotDalService();
            // Only the PlotDescription level is updated, with no map objects and an empty sheet
            // id.
            businessResult.Merge(plotDalService.UpdatePlots(new Common.Parcels.Plot.PlotFilter(), plotCollectionToUpdate, new List<Common.Map.PVMapObject>(), Guid.Empty, Common.Parcels.Plot.PlotInfoLevels.PlotDescription, null, null));
        }
    }

    /// <summary>
    /// Keys of mapObjectIdAssociations are the ids of the new copies and values are the ids of the
    /// originals. sheetId is passed by ref so that a sheet id looked up here is returned to the
    /// caller for reuse.
    /// </summary>
    static List<Common.Map.PVMapObject> GetMapObjectsToCopy(Dictionary<Guid, Guid> mapObjectIdAssociations, Common.Map.SheetBusinessKindKind sheetBusinessKindKind, BusinessResult businessResult, ref Guid sheetId)
    {
        List<Common.Map.PVMapObject> mapObjectsToCopy = new List<Common.Map.PVMapObject>();
        if (!mapObjectIdAssociations.Any())
        {
            return mapObjectsToCopy;
        }

        // The system sheet for the business kind is looked up only when the caller has not
        // supplied a sheet id.
        if (sheetId.IsNullOrEmpty())
        {
            sheetId = Map.Config.Sheet.SheetDalService.GetSystemSheetId(sheetBusinessKindKind, null, businessResult);
        }

        // With no sheet found, an empty list is returned.
        if (sheetId.IsNullOrEmpty()) 
        {
            //Sheet must be created
            return mapObjectsToCopy;
        }

        // The originals are loaded in a single call and indexed by id for the loop below.
        Dictionary<Guid, Common.Map.PVMapObject> mapObjectsOriginalsById = Map.MapObjectDalService.LoadMapObjects(mapObjectIdAssociations.Values.ToList(), sheetId, businessResult).ToDictionary(mapObject => mapObject.Id);

        foreach (KeyValuePair<Guid, Guid> keyValuePair in mapObjectIdAssociations)
        {
            Guid mapObjectOriginalId = keyValuePair.Value;
            Guid mapObjectCopyId = keyValuePair.Key;
            // An original that was not loaded is skipped without an error, so the result can hold
            // fewer copies than there are associations.
            if (mapObjectsOriginalsById.ContainsKey(mapObjectOriginalId))
            {
                // Each copy is a deep copy of its original that takes the key id. For example, the
                // pair (C1 → O1) gives a copy of O1 with Id C1.
                Common.Map.PVMapObject mapObjectCopy = mapObjectsOriginalsById[mapObjectOriginalId].DeepCopy();
                mapObjectCopy.Id = mapObjectCopyId;
                mapObjectsToCopy.Add(mapObjectCopy);
            }
        }

        return mapObjectsToCopy;
    }

    /// <summary>
    /// Checks that farmIds is not null and forwards the count to IsletDalService. A null
    /// harvestYearId is passed through unchanged.
    /// </summary>
    public int CountFarmIslets(List<Guid> farmIds, Guid? harvestYearId, out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));
        businessResult = new BusinessResult();

        IsletDalService isletDalService = new IsletDalService();
        int farmIslets = isletDalService.CountFarmIslets(farmIds, harvestYearId, businessResult);
        return farmIslets;
    }
}
