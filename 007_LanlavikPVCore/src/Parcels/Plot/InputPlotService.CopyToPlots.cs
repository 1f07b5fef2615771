/*
 * Copies a collection of plots into a destination farm and harvest year. Missing islets are copied
 * first, then images, both harvest years and the farm groups are loaded. Each plot is deep-copied
 * with a fresh id, EDI code, name, previous-plot link, filtered cadastral plots, PAC/PER data and
 * a shape mapping, then validated. Valid copies build up in plotsToAdd and are saved in one call
 * with their re-keyed map objects, followed by PAC numbers, yield defaults and, without a trace,
 * reference lines and planted grapes. A single BusinessResult carries errors, and the first
 * failing plot stops the copy before anything is saved.
 */
namespace Lanlavik.PV.Core.Parcels.Plot;

using System.Globalization;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Parcels;
using IOPath = System.IO.Path;

public partial class InputPlotService : ServiceBase, IInputPlotService
{
	public static CopyToResult CopyToPlots(PlotCollection plots, CopyToSettings copyToSettings, FunctionManager functionManager, out BusinessResult businessResult)
    {
        businessResult = new BusinessResult();

        CopyToResult copyToResult = new CopyToResult();

        // Function "183", when the manager returns it as a FunctionPV, is the only auxiliary
        // function handed to PlotRule.CheckPlot for every copy.
        List<FunctionPV> allowedAuxiliaryFunctions = new List<FunctionPV>();
        if (functionManager.GetFunction("183") is FunctionPV plotIndicatorChoiceListFunction)
        {
            allowedAuxiliaryFunctions.Add(plotIndicatorChoiceListFunction);
        }

        // Islets the plots need are copied into the destination year and farm first; the returned
        // source-to-new islet id map is passed to CopyPlotToPlot for each copy.
        CopyMissingIslets copyMissingIslets = new CopyMissingIslets(functionManager, null, businessResult);
        IsletCollection isletsToCopy = copyMissingIslets.LoadIslets(plots);
        Dictionary<Guid, Guid> isletCorrespondances = copyMissingIslets.Run(isletsToCopy, copyToSettings.DestinationHarvestYearId, copyToSettings.DestinationFarmId);
        if (!businessResult.IsSuccess)
        {
            return copyToResult;
        }

		ImageLibraryService imageLibraryService = new ImageLibraryService();
		ImageCollection images = imageLibraryService.LoadImagesByConcept(Concept.PVContainer, out businessResult);
        if (!businessResult.IsSuccess)
        {
            return copyToResult;
        }

		LookupHarvestYearFilter harvestYearFilter = new LookupHarvestYearFilter();
		harvestYearFilter.LoadingLevel = LoadingLevel.Harvest;
		harvestYearFilter.IdsToLoad = new HashSet<Guid>() { copyToSettings.SourceHarvestYearId };
		// First throws if the filter returns no harvest year, so both the source and destination
		// year ids must exist.
		LookupHarvestYear sourceHarvestYear = LoadListService.LoadHarvestYears(harvestYearFilter, null, out businessResult).First();

		harvestYearFilter = new LookupHarvestYearFilter();
		harvestYearFilter.LoadingLevel = LoadingLevel.Harvest;
		harvestYearFilter.IdsToLoad = new HashSet<Guid>() { copyToSettings.DestinationHarvestYearId };
		LookupHarvestYear destinationHarvestYear = LoadListService.LoadHarvestYears(harvestYearFilter, null, out businessResult).First();

        if (!businessResult.IsSuccess)
        {
            return copyToResult;
        }

        // Maps each source and destination farm id to its farm group; the indexers below throw if
        // a farm involved has no group.
        Dictionary<Guid, Guid> farmGroupIds = GetFarmGroupIdsForCopy(copyToSettings, businessResult);

        PlotCollection plotsToAdd = new PlotCollection();
        Dictionary<Guid?, Guid?> mainPlotIds = new Dictionary<Guid?, Guid?>();
        List<Guid> plotMapObjectIdsToCopy = new List<Guid>();
        Dictionary<Guid, Guid> plotMapObjectIdDictionary = new Dictionary<Guid, Guid>();
        // Holds the last numeric code generated in this batch, with the "#" and "$" kind suffixes
        // removed so it can be parsed and incremented.
        string lastCodeAdded = string.Empty;
        copyToResult.NameGenerated = false;
        BusinessResult plotBusinessResult;

        // Maps source plot id to copy id; CreateReferenceLines and CopyPlantedGrapes use it after
        // the save.
        Dictionary<Guid, Guid> copyPlotsDictionnary = new Dictionary<Guid, Guid>();

        // Lookups into mainPlotIds and plotsToAdd only see plots handled earlier in this loop, so
        // the input order decides which main plots are found.
        foreach (Plot plot in plots)
        {
            plotBusinessResult = new BusinessResult();
            Plot copy = plot.DeepCopy();
            copy.Id = Guid.NewGuid();
            // Add throws if the input holds the same plot id twice.
            copyPlotsDictionnary.Add(plot.Id, copy.Id);

            copy.PlotCrop.PVPlotKindId = GetPVPlotKindIdForCopiedPlot(copy, copyToSettings, plots);
            PVPlotKinds plotKind = (PVPlotKinds)copy.PlotCrop.PVPlotKindId;

            if (plotKind == PVPlotKinds.Main)
            {
                // Recorded before CopyPlotToPlot so the map it receives already contains the
                // current main plot.
                mainPlotIds.Add(plot.Id, copy.Id);
            }

            CopyPlotToPlot(copy, plot, copyToSettings, destinationHarvestYear, isletCorrespondances, mainPlotIds, images, functionManager);

            // The source code conflicts if it is already used in the destination farm and year, or
            // if an earlier copy in this batch took it.
            if (PlotRuleService.CodeIsUsed(plot.PlotDescription.EDICode, copyToSettings.GenerateTrace, copyToSettings.DestinationFarmId, copyToSettings.DestinationHarvestYearId, plotBusinessResult) ||
                plotsToAdd.FirstOrDefault(f => f.PlotDescription.EDICode == plot.PlotDescription.EDICode) != null)
            {
                string newCode = PlotDalService.GetNewPlotCode(copy, null, businessResult);
                // A fresh code from the data service is used as is unless another copy in this
                // batch already holds it.
                if (plotsToAdd.FirstOrDefault(f => f.PlotDescription.EDICode == newCode) == null)
                {
                    copy.PlotDescription.EDICode = newCode;
                    lastCodeAdded = newCode;
                    lastCodeAdded = lastCodeAdded.Replace("#", "");
                    lastCodeAdded = lastCodeAdded.Replace("$", "");
                }
                else
                {
                    if (string.IsNullOrEmpty(lastCodeAdded))
                    {
                        lastCodeAdded = newCode;
                        lastCodeAdded = lastCodeAdded.Replace("#", "");
                        lastCodeAdded = lastCodeAdded.Replace("$", "");
                    }

                    // Example: lastCodeAdded "12" becomes "13", and the loop moves on to "14" if a
                    // batch copy already has "13". Convert.ToInt32 throws if the stripped code is
                    // not numeric.
                    lastCodeAdded = (Convert.ToInt32(lastCodeAdded, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
                    while (plotsToAdd.FirstOrDefault(f => f.PlotDescription.EDICode == lastCodeAdded) != null)
                    {
                        lastCodeAdded = (Convert.ToInt32(lastCodeAdded, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
                    }

                    // Kind decides the suffix: "14" for main, intercrop and field plots, "14#" for
                    // within plots, "14$" for secondary plant association plots; other kinds keep
                    // the copy's existing code.
                    switch (plotKind)
                    {
                        case PVPlotKinds.Main:
                        case PVPlotKinds.Intercrop:
                        case PVPlotKinds.Field:
                            copy.PlotDescription.EDICode = lastCodeAdded;
                            break;
                        case PVPlotKinds.Within:
                            copy.PlotDescription.EDICode = lastCodeAdded + "#";
                            break;
                        case PVPlotKinds.PlantAssociationSecondary:
                            copy.PlotDescription.EDICode = lastCodeAdded + "$";
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                copy.PlotDescription.EDICode = plot.PlotDescription.EDICode;
            }

            // Unnamed field plots copied without a trace get the localized field label plus the
            // source code, for example the label followed by " 7", and the result reports that a
            // name was generated.
            if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Field && string.IsNullOrEmpty(plot.PlotDescription.Name) && !copyToSettings.GenerateTrace)
            {
                copyToResult.NameGenerated = true;
                copy.PlotDescription.Name = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Field") + " " + plot.PlotDescription.EDICode;
            }
            else if (!string.IsNullOrEmpty(plot.PlotDescription.Name))
            {
                copy.PlotDescription.Name = plot.PlotDescription.Name;
            }

            // plotBusinessResult holds errors from CodeIsUsed; any of them stops the whole copy.
            if (!plotBusinessResult.IsSuccess)
            {
                businessResult.Merge(plotBusinessResult);
                return copyToResult;
            }

            if (!copyToSettings.GenerateTrace)
            {
                // Crop dates are recalculated only for main and intercrop plots, from the source
                // and destination year ids and the solution country code.
                if (plotKind == PVPlotKinds.Main || plotKind == PVPlotKinds.Intercrop)
                {
                    PlotRule.CalculateCopiedPlotDate(copy.PlotCrop, sourceHarvestYear.YearId, destinationHarvestYear.YearId, FunctionManagerServerHelper.GetSolutionCountryCode());
                }
            }

            // On reporte les parcelles précédentes si la parcelle copié est sur la même année, sans ça il ne sera pas possible d'enregistrer la parcelle dû au contrôle
            // PlotRule.CheckPreviousPlot()
            if (plotKind != PVPlotKinds.PlantAssociationSecondary
                && sourceHarvestYear.YearId == destinationHarvestYear.YearId - 1
                && farmGroupIds[copy.PlotDescription.FarmId] == farmGroupIds[plot.PlotDescription.FarmId])
            {
                // When the source year id is one below the destination's and both farms share a
                // group, the source plot's main plot becomes the copy's previous plot; other
                // cross-year copies lose the link, and same-year copies keep the source's previous
                // plot.
                copy.PlotDescription.PreviousPlotId = plot.PlotCrop.MainPlotId;
            }
            else if (sourceHarvestYear.YearId != destinationHarvestYear.YearId)
            {
                copy.PlotDescription.PreviousPlotId = null;
            }
            else
            {
                copy.PlotDescription.PreviousPlotId = plot.PlotDescription.PreviousPlotId;
            }

            if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Field || copy.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Field)
            {
                // Field plots never keep a previous plot, whichever side is a field.
                copy.PlotDescription.PreviousPlotId = null;
            }

            copy.PlotDescription.SupportId = Guid.NewGuid();

            // Only cadastral plots available for the copy's farm and harvest year are kept on the
            // copy; a load error stops the copy.
            BusinessResult<List<Guid>> verifyAvailableCadastralPlot = new CadastralPlotDalService().GetAvailableCadastralPlots(copy.PlotDescription.FarmId, copy.PlotDescription.HarvestYearId);
            List<Guid> availableCadastralPlotIds = verifyAvailableCadastralPlot.Value;
            businessResult.Merge(verifyAvailableCadastralPlot);
            if (!businessResult.IsSuccess)
            {
                return copyToResult;
            }

            copy.PlotCadastralPlots = new PlotCadastralPlotCollection(copy.PlotCadastralPlots.Where(item => availableCadastralPlotIds.Contains(item.CadastralPlot.Id)));

            // The PAC number is carried over only when the copy's islet differs from the source's;
            // otherwise the deep-copied value stands.
            if (plot.PlotPAC != null)
            {
                if (!GuidHelper.IsEqual(plot.PlotDescription?.IsletId, copy.PlotDescription?.IsletId)) // Gestion du webaddon CheckPacNumberToIslet
                {
                    copy.PlotPAC.PACNumber = plot.PlotPAC.PACNumber;
                }
            }

            if (plot.PlotPER != null)
            {
                // Each listed PER value is taken from the source plot and assigned onto the copy's
                // PER data.
                copy.PlotPER.ContractYear = plot.PlotPER.ContractYear;
                copy.PlotPER.IsLandToBuild = plot.PlotPER.IsLandToBuild;
                copy.PlotPER.FruitTreeHighStalkNumber = plot.PlotPER.FruitTreeHighStalkNumber;
                copy.PlotPER.IsolatedTreeNumber = plot.PlotPER.IsolatedTreeNumber;
                copy.PlotPER.NormCropId = plot.PlotPER.NormCropId;
                copy.PlotPER.StandardYield = plot.PlotPER.StandardYield;
                copy.PlotPER.CustomYield = plot.PlotPER.CustomYield;
                copy.PlotPER.N = plot.PlotPER.N;
                copy.PlotPER.P = plot.PlotPER.P;
                copy.PlotPER.OFAGCropId = plot.PlotPER.OFAGCropId;
                copy.PlotPER.ParcelNumber = plot.PlotPER.ParcelNumber;
                copy.PlotPER.IsNCalculated = plot.PlotPER.IsNCalculated;
            }

            // Runs before CheckPlot so the copy's MapObjectId is set when it is validated.
            CopyMapObjectForPlot(copy, plot, plotsToAdd, copyToSettings, plotMapObjectIdsToCopy, plotMapObjectIdDictionary);

            PlotRule plotRule = new PlotRule();
            // A failing check aborts the whole copy; plots already gathered in plotsToAdd are not
            // saved.
            plotBusinessResult.Merge(plotRule.CheckPlot(copy, allowedAuxiliaryFunctions));
            if (plotBusinessResult.IsSuccess)
            {
                plotsToAdd.Add(copy);
            }
            else
            {
                businessResult.Merge(plotBusinessResult);
                return copyToResult;
            }

            // Si le filtre de destination est sur une ferme de transfert alors on supprime les informations non touchées par le transfert
            if (farmGroupIds[copy.PlotDescription.FarmId] != farmGroupIds[plot.PlotDescription.FarmId])
            {
                // These values are cleared after CheckPlot has run, so validation saw them before
                // they were removed for a copy across farm groups.
                copy.PlotDescription.PreviousPlotId = null;
                copy.PlotCadastralPlots = null;
                copy.PlotDescription.SoilAnalysisId = null;
                copy.PlotSpecifications = null;
            }
        }

        List<PVMapObject> plotMapObjectsToCopy = new List<PVMapObject>();
        if (plotMapObjectIdsToCopy.Any())
        {
            // Source shapes are read from the source sheet and given the new ids from the mapping,
            // so they are stored as new map objects for the copies.
            plotMapObjectsToCopy = MapObjectDalService.LoadMapObjects(plotMapObjectIdsToCopy, copyToSettings.SourceSheetId);
            plotMapObjectsToCopy.ForEach(mapObject => mapObject.Id = plotMapObjectIdDictionary[mapObject.Id]);
        }

        PlotRuleService.GeneratePACNumber(plotsToAdd, null, businessResult, true);

        Dictionary<Guid, Crop> cropsDictionary = new Dictionary<Guid, Crop>();
        // cropsDictionary is shared by both calls, and each call only handles plots that have a
        // crop but lack the matching yield unit.
        SetObjectiveYieldFromCrop(plotsToAdd.Where(item => item.PlotCrop.CropId.HasValue).Where(item => !item.PlotCrop.YieldUnitId.HasValue), cropsDictionary, null, businessResult);
        SetResidueYieldFromCrop(plotsToAdd.Where(item => item.PlotCrop.CropId.HasValue).Where(item => !item.PlotCrop.ResidueYieldUnitId.HasValue), cropsDictionary, null, businessResult);

        // Plots and their map objects are saved together on the destination sheet, with no unit
        // conversion.
        PlotDalService.AddPlots(plotsToAdd, plotMapObjectsToCopy, copyToSettings.DestinationSheetId, UnitConversionMode.None, null, businessResult);

        if (businessResult.IsSuccess)
        {
            // Result ids are filled only when the save succeeded; later steps can still add errors
            // to businessResult.
            copyToResult.CopiedMapObjectIds = plotsToAdd.Select(item => item.MapObjectId).ToList();
            copyToResult.CopiedIds = plotsToAdd.Select(item => item.Id).ToList();
        }

		// Runs whatever the save outcome, on the ids of every plot in the batch.
		PlotDalService.ClearInvalidCropDestination(plotsToAdd.Select(item => item.Id).ToList(), null, businessResult);

		// Si la copie vers les mêmes milliesmes on rajoute les lignes de références en source, sinon on ignore cette étape
		if (!copyToSettings.GenerateTrace)
        {
            CreateReferenceLines(copyToSettings, businessResult, copyPlotsDictionnary);
		}

		if (!copyToSettings.GenerateTrace)
		{
			CopyPlantedGrapes(copyPlotsDictionnary, null, businessResult);
		}

		return copyToResult;
    }

    /// <summary>
    /// Returns farm id to farm group id for each source farm and the destination farm, using the
    /// first group the lookup returns; farms with no group get no entry.
    /// </summary>
    private static Dictionary<Guid, Guid> GetFarmGroupIdsForCopy(CopyToSettings copyToSettings, BusinessResult businessResult)
    {
        Dictionary<Guid, Guid> farmGroupIds = new Dictionary<Guid, Guid>();

        LookupFarmGroupFilter filter = new LookupFarmGroupFilter();
        filter.FarmIds = new List<Guid>();

        BusinessResult getFarmGroupBusinessResult;
        LookupFarmGroupCollection farmGroups;
        foreach (Guid sourceFarmGroup in copyToSettings.SourceFarmIds)
        {
            if (!farmGroupIds.ContainsKey(sourceFarmGroup))
            {
                filter.LoadingLevel = LoadingLevel.FarmGroup;
                // The one filter object is reused, so its farm list is cleared before each
                // single-farm lookup.
                filter.FarmIds.Clear();
                filter.FarmIds.Add(sourceFarmGroup);

                farmGroups = new LoadThirdService().LoadFarmGroups(filter, out getFarmGroupBusinessResult);
                businessResult.Merge(getFarmGroupBusinessResult);

                if (farmGroups != null && farmGroups.Any())
                {
                    farmGroupIds.Add(sourceFarmGroup, farmGroups.First().Id);
                }
            }
        }

        filter.FarmIds.Clear();
        filter.FarmIds.Add(copyToSettings.DestinationFarmId);
        // The destination farm is always looked up, but added only when a source entry did not
        // already cover it; the error from this call is merged last.
        farmGroups = new LoadThirdService().LoadFarmGroups(filter, out getFarmGroupBusinessResult);
        if (!farmGroupIds.ContainsKey(copyToSettings.DestinationFarmId) && farmGroups != null && farmGroups.Any())
        {
            farmGroupIds.Add(copyToSettings.DestinationFarmId, farmGroups.First().Id);
        }

        businessResult.Merge(getFarmGroupBusinessResult);
        return farmGroupIds;
    }

    /// <summary>
    /// Reference lines are copied from the source farms and source year into the copies through the
    /// source-to-copy id map, with the threshold turned off in the filter.
    /// </summary>
    private static void CreateReferenceLines(CopyToSettings copyToSettings, BusinessResult businessResult, Dictionary<Guid, Guid> copyPlotsDictionnary)
    {
        if (copyPlotsDictionnary != null)
        {
            PlotFilter sourceFilter = new PlotFilter()
            {
                DefaultFilterSettings = new DefaultFilterSettings()
                {
                    FarmIds = copyToSettings.SourceFarmIds,
                    HarvestYearId = copyToSettings.SourceHarvestYearId,
                },
                RespectThreshold = false,
            };

            BusinessResult copyReferenceLinesBusinessResult = CopyReferenceLines(copyPlotsDictionnary, sourceFilter, null);
            businessResult.Merge(copyReferenceLinesBusinessResult);
        }
    }

    /// <summary>
    /// Assigns the copy's MapObjectId and records which source shape id is copied under which new
    /// id; the caller loads and saves those shapes after the loop. plotMapObjectIdDictionary.Add
    /// throws if the same source shape is mapped twice.
    /// </summary>
    private static void CopyMapObjectForPlot(Plot newPlot, Plot plotToCopy, PlotCollection plotsToAdd, CopyToSettings copyToSettings, List<Guid> plotMapObjectIdsToCopy, Dictionary<Guid, Guid> plotMapObjectIdDictionary)
    {
        // Kind is read from the copy's kind id, which the caller has already recalculated, not
        // from the source.
        PVPlotKinds plotKind = EnumHelperPV.EnumValueOf<PVPlotKinds>(newPlot.PlotCrop.PVPlotKindId.ToString(CultureInfo.CurrentCulture));
        // Without a trace, fields get no shape. With a trace, or for a field source, the source
        // shape id is mapped when the source has one.
        if (!copyToSettings.GenerateTrace && plotToCopy.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Field)
        {
            if (!GuidHelper.IsNullOrEmpty(plotToCopy.MapObjectId))
            {
                // Secondary plant association plots get no shape; every other kind gets a new id
                // mapped to the source shape.
                if (plotKind != PVPlotKinds.PlantAssociationSecondary)
                {
                    newPlot.MapObjectId = Guid.NewGuid();
                    plotMapObjectIdsToCopy.Add(plotToCopy.MapObjectId);
                    plotMapObjectIdDictionary.Add(plotToCopy.MapObjectId, newPlot.MapObjectId);
                }
                else
                {
                    newPlot.MapObjectId = Guid.Empty; // Pas de forme pour les parcelles secondaires
                }
            }
            else
            {
                // A within plot without a shape of its own uses the MapObjectId of its main plot's
                // copy, if that copy is already in plotsToAdd and has one.
                if (plotKind == PVPlotKinds.Within)
                {
                    IEnumerable<Plot> mainPlot = plotsToAdd.Where(currentPlot =>
                       newPlot.PlotCrop.MainPlotId == currentPlot.Id);
                    if (mainPlot.Any() && !GuidHelper.IsNullOrEmpty(mainPlot.First().MapObjectId))
                    {
                        Plot mapObjectPlot = mainPlot.First();
                        newPlot.MapObjectId = Guid.NewGuid();
                        plotMapObjectIdsToCopy.Add(mapObjectPlot.MapObjectId);
                        plotMapObjectIdDictionary.Add(mapObjectPlot.MapObjectId, newPlot.MapObjectId);
                    }
                }
            }
        }
        else
        {
            // Here the copy always gets a new shape id, even when the source has no shape to map.
            newPlot.MapObjectId = Guid.NewGuid();
            if (!GuidHelper.IsNullOrEmpty(plotToCopy.MapObjectId))
            {
                plotMapObjectIdsToCopy.Add(plotToCopy.MapObjectId);
                plotMapObjectIdDictionary.Add(plotToCopy.MapObjectId, newPlot.MapObjectId);
            }
        }
    }
}
