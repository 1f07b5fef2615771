/*
 * Copies one set of grouped plot values onto many stored plots in one operation and saves the
 * result. Update loads the selected plots, and, depending on the GroupedPlotInfoLevel, also their
 * linked plots, the grouped crop, unit conversions, botanical species codes and map points. It
 * then dispatches on that level to an updater that writes the grouped values onto every loaded
 * plot, mostly only the values that are set, and for some levels it creates new secondary or
 * linked plots. SavePlotsWithGroupedPlot gives new plots their codes, checks new, updated and
 * linked plots together, and UpdatePlotsWithGroupedPlotInDAL writes them on one connection. All
 * state lives in instance fields filled during one Update call; BusinessResult collects every
 * step's outcome, and most steps stop or are skipped once it holds violations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// One instance carries the state of one grouped update. Update fills the fields below, and
    /// each private step reads and writes them, so the steps depend on the order in which Update
    /// calls them. BusinessResult is read from the first step on: LoadData hands it to the rights
    /// and data services. The caller therefore sets it before calling Update.
    /// </summary>
    public class GroupedPlotsUpdater
    {
        #region Fields

        /// <summary>
        /// The ids handed to Update. UpdateLinkedCrop walks them to find, or else create, the
        /// linked plot of each selected plot.
        /// </summary>
        private HashSet<Guid> _plotIds;

        /// <summary>
        /// The values to spread over the plots. Most updaters treat a null, unset or empty member
        /// as "leave the plot's value as it is" and copy only members that carry a value.
        /// </summary>
        private GroupedPlot _groupedPlotData;
        /// <summary>
        /// Chooses three things: which plot sections LoadData reads, which updater Update runs, and
        /// which sections UpdatePlotsWithGroupedPlotInDAL writes back.
        /// </summary>
        private GroupedPlotInfoLevel _infoLevel;

        /// <summary>
        /// Rights loaded at the start of LoadData. GetLoadInfoLevel, UpdateGroupedPlotPERData and
        /// the generic save branch look up function codes in it to add optional sections or to skip
        /// work.
        /// </summary>
        private FunctionManager _functionManager;

        /// <summary>
        /// Plots created during the update, either secondary plots or linked previous/next plots.
        /// They receive codes in SavePlotsWithGroupedPlot and are inserted before any update is
        /// written.
        /// </summary>
        private PlotCollection _addingPlots;
        /// <summary>
        /// Starts as the selected plots loaded in LoadData. UpdateUndersownWithGroupedPlots appends
        /// existing linked plots it has modified, and the fertilisation computation at save time
        /// can replace the collection with a new one.
        /// </summary>
        private PlotCollection _updatingPlots;
        /// <summary>
        /// Linked plots loaded only for the Header, SoilData and ZNTedSurfaces levels. Their own
        /// updaters change them, and they are checked with the others but written only by the
        /// generic save branch.
        /// </summary>
        private List<Common.Parcels.Plot.Plot> _linkedPlots;

        private readonly PlotDalService _plotDalService = new PlotDalService();
        private readonly PlotRuleService _plotRuleService = new PlotRuleService();

        /// <summary>
        /// Plot images loaded on first use by GetCropImageId and reused for every secondary plot
        /// created afterwards.
        /// </summary>
        private ImageCollection _plotImages;

        /// <summary>
        /// Set only by the Crop branch of LoadDataForMileos. UpdatePlotMileos reads it to decide
        /// whether a plot that gets the new crop receives Mileos data.
        /// </summary>
        private bool _isNewPlotWithMileosCrop;
        /// <summary>
        /// Botanical species id mapped to its code, filled only for the Header level.
        /// UpdatePlotMileos needs it when OAD phyto kinds change.
        /// </summary>
        private Dictionary<int, string> _updatingBotanicalSpecies;

        /// <summary>
        /// Map object id mapped to its geolocation point. InitPlotMileos reads it to fill missing
        /// longitude and latitude.
        /// </summary>
        private Dictionary<Guid, Lanlavik.IC.Common.Point2d> _geolocationPointByMapObjectId;

        /// <summary>
        /// Ids of plots whose crop, soil kind or remains analysis date will change. At save time
        /// these plots go through the fertilisation computation, and their calculated input
        /// quantities are written.
        /// </summary>
        private List<Guid> _calcPlotIds;

        /// <summary>
        /// Either empty or holding only the grouped crop. Any code that indexes it with the grouped
        /// CropId assumes LoadData found that crop.
        /// </summary>
        private Dictionary<Guid, Common.List.Crop.Crop> _cropIndex;

        /// <summary>
        /// Loaded only when the grouped data names a crop. It is read when UpdatePlotCrop converts
        /// a kept realized yield to the grouped unit, which happens only on that crop path.
        /// </summary>
        private Dictionary<Guid, decimal> _unitConversions;

        /// <summary>
        /// Shared outcome of all steps. Data services write into it or their results are merged
        /// into it, and HasViolations on it gates every later step.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        #endregion Fields

        #region Action

        /// <summary>
        /// Returns the ids of plots inserted by this call. The list stays empty when no plot is
        /// created or when any step reports a violation, because saving is then skipped. The path
        /// is load, dispatch on infoLevel, then save only when BusinessResult is clean.
        /// </summary>
        public List<Guid> Update(HashSet<Guid> plotIds, Common.Parcels.Plot.GroupedPlot groupedPlotData, GroupedPlotInfoLevel infoLevel)
        {
            _plotIds = plotIds;

            _groupedPlotData = groupedPlotData;
            _infoLevel = infoLevel;

            // Per-call collections are recreated here so that plots built or loaded by an earlier
            // call on the same instance are neither checked nor saved again.
            _addingPlots = new PlotCollection();
            _updatingPlots = new PlotCollection();
            _linkedPlots = new List<Common.Parcels.Plot.Plot>();
            _calcPlotIds = new List<Guid>();

            // Filled by the crop updaters with every plot whose crop is replaced.
            List<Common.Parcels.Plot.Plot> changingCropPlots = new List<Common.Parcels.Plot.Plot>();
            List<Guid> addedPlotsIds = new List<Guid>();
            // Ids of plots whose botanical species changes with the new crop. After the updates
            // are written, their action growth stages are reset.
            List<Guid> plotsWithStageToDelete = new List<Guid>();

            // Loading has to come first, because every updater works on the plots and lookups that
            // LoadData puts into the fields.
            LoadData(plotIds, groupedPlotData, infoLevel);

            switch (infoLevel)
            {
                // Next-crop levels first set the next crop on the main plots. They then modify or
                // create the linked previous/next plot of each selected plot.
                case GroupedPlotInfoLevel.NextCrop:
                case GroupedPlotInfoLevel.ILOPerennialCrop:
                    UpdateNextCropWithGroupedPlots();
                    UpdateLinkedCrop(changingCropPlots);
                    break;
                case GroupedPlotInfoLevel.CuadernoDeCampo:
                case GroupedPlotInfoLevel.FarmBookIrrigationGreenFertilizersAndMineralizations:
                case GroupedPlotInfoLevel.FarmBookPlannedRotationAndBookPreventiveActions:
                    UpdatingPlots(changingCropPlots, plotsWithStageToDelete);
                    break;

                // These levels change a single section, and their updaters never reach the crop
                // branch that fills the lists, so null is passed for both.
                case GroupedPlotInfoLevel.PACPlotSpecification:
                case GroupedPlotInfoLevel.PlotSpecification:
                case GroupedPlotInfoLevel.PERPlotSpecification:
                case GroupedPlotInfoLevel.MileosPlotData:
                    UpdatingPlots(null, null);
                    break;

                default:
                    // For CropIntention, when every loaded plot is a main plot, a new secondary
                    // plot is created for each one instead of updating them. All returns true on
                    // an empty collection, so an empty selection also takes this branch.
                    if (infoLevel == GroupedPlotInfoLevel.CropIntention && _updatingPlots.All(plot => plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main))
                    {
                        SecondaryAddingPlots();
                    }
                    else
                    {
                        // Header, SoilData, Crop, ZNTedSurfaces and CropIntention with some
                        // non-main plots take this branch. After the level's own updater runs, PAC
                        // and then PER data are applied, each only while no violation has been
                        // recorded.
                        UpdatingPlots(changingCropPlots, plotsWithStageToDelete);

                        if (!BusinessResult.HasViolations())
                        {
                            UpdateGroupedPlotPACData();
                        }

                        if (!BusinessResult.HasViolations())
                        {
                            UpdateGroupedPlotPERData();
                        }
                    }
                    break;
            }

            // No plot is coded, checked or written when any earlier step reported a violation.
            if (!BusinessResult.HasViolations())
            {
                SavePlotsWithGroupedPlot(addedPlotsIds, plotsWithStageToDelete);
            }

            return addedPlotsIds;
        }

        #endregion Action

        #region Load data

        /// <summary>
        /// Fills the instance fields that the updaters rely on. It loads the selected plots with
        /// the sections needed for infoLevel, the species codes and map points for Mileos, the calc
        /// ids, the linked plots, and the grouped crop with its unit conversions.
        /// </summary>
        private void LoadData(HashSet<Guid> plotIds, GroupedPlot groupedPlotData, GroupedPlotInfoLevel infoLevel)
        {
            // Loads the selected plots by id and ignores the loading threshold, so every requested
            // plot is returned.
            PlotFilter plotFilter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Header,
                RespectThreshold = false,
                Ids = new HashSet<Guid>(plotIds)
            };

            // The rights must be known before GetLoadInfoLevel runs below, because its default
            // branch reads _functionManager. The helper and DAL services are given the same
            // manager.
            _functionManager = Common.Right.ComputeRightDalService.GetFunctions(null, BusinessResult, false);
            new PlotHelperService().SetFunctionManager(_functionManager);
            _plotDalService.SetFunctionManager(_functionManager);

            PlotInfoLevels loadInfoLevel = GetLoadInfoLevel(infoLevel);

            _updatingPlots = _plotDalService.LoadPlots(plotFilter, loadInfoLevel, BusinessResult);

            // Mileos lookups and calc ids are prepared only for levels whose updaters can change
            // crop, description, soil or surfaces data.
            if (infoLevel == GroupedPlotInfoLevel.Crop ||
                infoLevel == GroupedPlotInfoLevel.CropIntention ||
                infoLevel == GroupedPlotInfoLevel.Header ||
                infoLevel == GroupedPlotInfoLevel.SoilData ||
                infoLevel == GroupedPlotInfoLevel.ZNTedSurfaces)
            {
                LoadDataForMileos(infoLevel, groupedPlotData.CropId);

                // SetCalcPlotIds compares the grouped values with the loaded plots, so it has to
                // run after _updatingPlots is filled.
                if (!SetCalcPlotIds())
                {
                    loadInfoLevel |= ~PlotInfoLevels.CalculatedInputQuantities;
                }
            }

            // Only the first loaded plot's kind is checked, so the selection is treated as all
            // main or all other kinds. Linked plots are loaded with the same section flags as the
            // selected plots.
            if (infoLevel == GroupedPlotInfoLevel.Header || infoLevel == GroupedPlotInfoLevel.SoilData || infoLevel == GroupedPlotInfoLevel.ZNTedSurfaces)
            {
                if (_updatingPlots[0].PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main)
                {
                    LoadLinkedPlots(plotIds, loadInfoLevel);
                }
            }

            // Reset on every call so that a stale crop is never used; it stays empty when no crop
            // is given.
            _cropIndex = new Dictionary<Guid, Common.List.Crop.Crop>();
            if (groupedPlotData.CropId.HasValue)
            {
                CropFilter cropFilter = new CropFilter();
                cropFilter.LoadingLevel = LoadingLevel.Header;
                cropFilter.Ids = new HashSet<Guid>(groupedPlotData.CropId.Value.Yield());

                // Keyed by crop id, so UpdatingPlotWithCropId,
                // UpdatingOneUndersownPlotWithNewCropId and AddUndersownWithGroupedPlots can read
                // the grouped crop's image and PAC data by _groupedPlotData.CropId.
                _cropIndex = CropDalService.LoadCrops(cropFilter, null, BusinessResult).ToDictionary(item => item.Id.Value);
                _unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.UsedUnit, null, BusinessResult);
            }
        }

        /// <summary>
        /// Maps the grouped level to the plot sections to load. Single-section levels get only
        /// description, crop and their own section. The default branch covers Header, Crop,
        /// CropIntention, SoilData and ZNTedSurfaces and adds optional sections when the matching
        /// function right is not None.
        /// </summary>
        private PlotInfoLevels GetLoadInfoLevel(GroupedPlotInfoLevel infoLevel)
        {
            switch (infoLevel)
            {
                case GroupedPlotInfoLevel.NextCrop:
                case GroupedPlotInfoLevel.ILOPerennialCrop:
                    return PlotInfoLevels.PlotDescription | PlotInfoLevels.CropCycle | PlotInfoLevels.PlotCrop;
                case GroupedPlotInfoLevel.CuadernoDeCampo:
                case GroupedPlotInfoLevel.FarmBookIrrigationGreenFertilizersAndMineralizations:
                case GroupedPlotInfoLevel.FarmBookPlannedRotationAndBookPreventiveActions:
                    return PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSpecification | PlotInfoLevels.CuadernoPlot;
                case GroupedPlotInfoLevel.PACPlotSpecification:
                    return PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSpecification | PlotInfoLevels.PlotPAC;
                case GroupedPlotInfoLevel.PERPlotSpecification:
                    return PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSpecification | PlotInfoLevels.PlotPER;
                case GroupedPlotInfoLevel.PlotSpecification:
                    return PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSpecification;
                case GroupedPlotInfoLevel.MileosPlotData:
                    return PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotMileos;
                default:
                    // The broad set used by the generic updaters. PAC is added with right "241",
                    // relocatable dates with right "305" for Header, and the Pt analysis section
                    // with right "238" for SoilData.
                    PlotInfoLevels plotInfoLevels = PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotSpecification | PlotInfoLevels.CalculatedInputQuantities | PlotInfoLevels.PlotSurfaces | PlotInfoLevels.CropCycle | PlotInfoLevels.PlotMileos;
                    if (_functionManager.GetFunction("241").RightType != RightType.None)
                    {
                        plotInfoLevels |= PlotInfoLevels.PlotPAC;
                    }
                    if (infoLevel == GroupedPlotInfoLevel.Header && _functionManager.GetFunction("305").RightType != RightType.None)
                    {
                        plotInfoLevels |= PlotInfoLevels.CalculatedRelocatableDates;
                    }
                    if (infoLevel == GroupedPlotInfoLevel.SoilData && _functionManager.GetFunction("238").RightType != RightType.None)
                    {
                        plotInfoLevels |= PlotInfoLevels.PlotPtAnalysis;
                    }
                    return plotInfoLevels;
            }
        }

        /// <summary>
        /// Loads every secondary, previous or next plot linked to the given plots, using the same
        /// section flags as the selected plots, and appends them to _linkedPlots.
        /// </summary>
        private void LoadLinkedPlots(HashSet<Guid> plotIds, PlotInfoLevels infoLevels)
        {
            // Each tuple pairs a source plot id with the id of its linked plot, and only the
            // second item is needed here.
            List<Tuple<Guid, Guid>> linkedPlots = PlotDalService.LoadLinkedPlotIds(plotIds, PVPlotKinds.Secondary | PVPlotKinds.Previous | PVPlotKinds.Next, null, BusinessResult);
            PlotFilter plotFilter = new PlotFilter();
            plotFilter.LoadingLevel = LoadingLevel.Header;
            plotFilter.RespectThreshold = false;
            plotFilter.Ids = new HashSet<Guid>(linkedPlots.Select(item => item.Item2));
            PlotCollection linkedPlotsColl = _plotDalService.LoadPlots(plotFilter, infoLevels, BusinessResult);
            _linkedPlots.AddRange(linkedPlotsColl);
        }

        /// <summary>
        /// Prepares what UpdatePlotMileos and InitPlotMileos read. For Header it loads the species
        /// codes of the plots' current species. For Crop it finds out whether the new crop's
        /// species has the "ZDS" EDI code. For both it then loads the map points of plots that have
        /// map objects.
        /// </summary>
        private void LoadDataForMileos(GroupedPlotInfoLevel infoLevel, Guid? newCropId)
        {
            LoadListService loadListService = new LoadListService();
            bool hasBotanicalSpecies = false;

            if (infoLevel == GroupedPlotInfoLevel.Header)
            {
                // Duplicate species ids across plots collapse into one, and plots without a crop
                // or species are left out.
                HashSet<int> botanicalSpeciesIds = new HashSet<int>(
                    _updatingPlots.Where(plot => plot.PlotCrop != null && plot.PlotCrop.BotanicalSpeciesId.HasValue)
                        .Select(plot => plot.PlotCrop.BotanicalSpeciesId.Value));

                LoadListService listService = new LoadListService();
                LookupBotanicalSpeciesFilter lookupBotanicalSpeciesFilter = new LookupBotanicalSpeciesFilter();
                lookupBotanicalSpeciesFilter.LoadingLevel = LoadingLevel.Header;
                lookupBotanicalSpeciesFilter.IdsToLoad = botanicalSpeciesIds;

                LookupBotanicalSpeciesCollection botanicalSpeciesCollection = listService.LoadBotanicalSpecies(lookupBotanicalSpeciesFilter, out BusinessResult businessResult);
                BusinessResult.Merge(businessResult);

                // Returning early leaves hasBotanicalSpecies false, so no map points are requested
                // after a failed load.
                if (!BusinessResult.IsSuccess)
                {
                    return;
                }

                _updatingBotanicalSpecies = botanicalSpeciesCollection.ToDictionary(item => item.Id, item => item.Code);
                hasBotanicalSpecies = true;
            }
            else if (infoLevel == GroupedPlotInfoLevel.Crop && newCropId.HasValue)
            {
                // Cleared first, so the flag stays false when the crop or its species cannot be
                // found.
                _isNewPlotWithMileosCrop = false;

                LookupCropFilter lookupCropFilter = new LookupCropFilter();
                lookupCropFilter.LoadingLevel = LoadingLevel.Header;
                lookupCropFilter.DataKinds = DataKinds.Useful;
                lookupCropFilter.CropInfoLevels = LookupCropInfoLevels.BasicData;
                lookupCropFilter.IdsToLoad = new HashSet<Guid> { newCropId.Value };

                LookupCropCollection crops = loadListService.LoadCrops(lookupCropFilter, null, out BusinessResult businessResult);
                BusinessResult.Merge(businessResult);

                if (!BusinessResult.IsSuccess)
                {
                    return;
                }

                // An unknown crop leaves the flag false, but hasBotanicalSpecies is still set
                // below, so map points are loaded anyway.
                if (crops.Count > 0)
                {
                    LookupBotanicalSpeciesFilter lookupBotanicalSpeciesFilter = new LookupBotanicalSpeciesFilter();
                    lookupBotanicalSpeciesFilter.LoadingLevel = LoadingLevel.Header;
                    lookupBotanicalSpeciesFilter.IdsToLoad = new HashSet<int> { crops.First().BotanicalSpeciesId };

                    LookupBotanicalSpeciesCollection botanicalSpecies = loadListService.LoadBotanicalSpecies(lookupBotanicalSpeciesFilter, out BusinessResult businessResult1);
                    BusinessResult.Merge(businessResult1);

                    if (!BusinessResult.IsSuccess)
                    {
                        return;
                    }

                    if (botanicalSpecies.Count > 0)
                    {
                        // Compared with the same "ZDS" code that UpdatePlotMileos passes to
                        // IsOADMileosEnabled on the Crop path.
                        _isNewPlotWithMileosCrop = botanicalSpecies.First().EDIBotanicalSpeciesCode == "ZDS";
                    }
                }

                hasBotanicalSpecies = true;
            }

            if (hasBotanicalSpecies)
            {
                // Only plots with a map object can be located. When none have one, the dictionary
                // stays unassigned, but InitPlotMileos returns before using it for such plots.
                List<Guid> mapObjectIds = _updatingPlots.Where(plot => !plot.MapObjectId.IsNullOrEmpty()).Select(plot => plot.MapObjectId).ToList();
                if (mapObjectIds.Count > 0)
                {
                    BusinessResult<Dictionary<Guid, Lanlavik.IC.Common.Point2d>> locationResult = MapObjectDalService.GetGeolocationPoints(mapObjectIds, null);
                    BusinessResult.Merge(locationResult);

                    if (!BusinessResult.IsSuccess)
                    {
                        return;
                    }

                    _geolocationPointByMapObjectId = locationResult.Value;
                }
            }
        }

        /// <summary>
        /// Collects the ids of plots that a grouped crop, soil kind or remains analysis date would
        /// change. For example, with three plots of which one has another crop and another another
        /// soil kind, two ids are added. A plot that differs on several points is added once for
        /// each.
        /// </summary>
        private bool SetCalcPlotIds()
        {
            if (_groupedPlotData.CropId.HasValue)
            {
                _calcPlotIds.AddRange(_updatingPlots.Where(p => p.PlotCrop.CropId != _groupedPlotData.CropId.Value).Select(p => p.Id));
            }

            if (_groupedPlotData.SoilKindId.HasValue)
            {
                _calcPlotIds.AddRange(_updatingPlots.Where(p => p.PlotDescription.SoilKindId != _groupedPlotData.SoilKindId.Value)
                    .Select(p => p.Id));
            }

            if (_groupedPlotData.RemainsAnalysisDate.HasValue)
            {
                _calcPlotIds.AddRange(_updatingPlots.Where(p => p.PlotDescription.RemainsAnalysisDate != _groupedPlotData.RemainsAnalysisDate)
                    .Select(p => p.Id));
            }

            // True when at least one plot needs the fertilisation computation at save time.
            return _calcPlotIds.IsNotNullOrEmpty();
        }

        /// <summary>
        /// Returns the image id of the plot icon for the given plot kind. When the images cannot be
        /// loaded, or the library is empty, it returns Guid.Empty.
        /// </summary>
        private Guid GetCropImageId(PVPlotKinds pvPlotKind)
        {
            Guid cropImageId = Guid.Empty;

            string resourceId = string.Empty;
            BusinessResult businessResult = null;
            // Loaded only on the first call and then reused for every secondary plot created in
            // the same update.
            if (this._plotImages == null)
            {
                _plotImages = new ImageLibraryService().LoadImagesByConcept(Common.Concept.Plot, out businessResult);
            }

            BusinessResult.Merge(businessResult);
            if (!BusinessResult.HasViolations() && _plotImages.Count > 0)
            {
                // Secondary, previous and next plots have their own icon resources, and any other
                // kind uses the main plot icon.
                switch (pvPlotKind)
                {
                    case PVPlotKinds.Secondary:
                        resourceId = "IconeParcelleSecondaire";
                        break;
                    case PVPlotKinds.Previous:
                        resourceId = "IconeParcellePrecedente";
                        break;
                    case PVPlotKinds.Next:
                        resourceId = "IconeParcelleSuivante";
                        break;
                    default:
                        resourceId = "IconeParcellePrincipale";
                        break;
                }

                // First expects the library to contain an image with the chosen resource id.
                cropImageId = _plotImages.Where(image => image.IdResource == resourceId).Select(image => image.Id).First();
            }

            return cropImageId;
        }
        #endregion Load data

        #region Update data

        /// <summary>
        /// Runs the updater of the current level on the loaded plots. Levels with linked plots
        /// (Header, SoilData, ZNTedSurfaces) also update _linkedPlots. Only the Crop and
        /// CropIntention branch uses the two lists.
        /// </summary>
        private void UpdatingPlots(List<Common.Parcels.Plot.Plot> changingCropPlots, List<Guid> plotsWithStageToDelete)
        {
            // Header applies description data to each selected plot and then the subset of it that
            // linked plots share.
            if (_infoLevel == GroupedPlotInfoLevel.Header)
            {
                foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
                {
                    UpdateGroupedPlotDescriptionData(updatingPlot);
                }

                UpdateLinkedDescription();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.SoilData)
            {
                // Soil data goes to the selected plots and then to the linked plots.
                UpdateGroupedPlotSoilData();
                UpdateLinkedSoil();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.CuadernoDeCampo)
            {
                UpdateGroupedPlotCuadernoDeCampoData();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.FarmBookPlannedRotationAndBookPreventiveActions)
            {
                UpdateGroupedPlotFarmBookData();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.PACPlotSpecification)
            {
                UpdateGroupedPlotPACData();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.PERPlotSpecification)
            {
                UpdateGroupedPlotPERData();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.Crop || _infoLevel == GroupedPlotInfoLevel.CropIntention)
            {
                UpdateGroupedPlotCropData(changingCropPlots, plotsWithStageToDelete);
            }
            else if (_infoLevel == GroupedPlotInfoLevel.PlotSpecification)
            {
                UpdateGroupedPlotSpecification();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.FarmBookIrrigationGreenFertilizersAndMineralizations)
            {
                UpdateGroupedPlotAdditionalInfoData();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.ZNTedSurfaces)
            {
                // Selected plots take ZNT values only when they are set, while linked plots take
                // both values as given.
                UpdateGroupedPlotZNT();
                UpdateLinkedPlotZNT();
            }
            else if (_infoLevel == GroupedPlotInfoLevel.MileosPlotData)
            {
                UpdateGroupedPlotMileosData();
            }
        }

        /// <summary>
        /// Called only when the plot's attachment kind differs from a grouped kind that is set and
        /// not NotSpecified. Going from Attached to NotAttached turns the crop data into planting
        /// data and deletes the plot's linked plot at once, outside the save connection. Going from
        /// NotAttached to Attached turns planting data into other-crop data.
        /// </summary>
        private void UpdatePlotAttachementKind(Common.Parcels.Plot.Plot updatingPlot)
        {
            if (updatingPlot.PlotCrop.AttachmentKind == AttachmentKind.Attached)
            {
                if (_groupedPlotData.AttachmentKind.Value == AttachmentKind.NotAttached)
                {
                    PlotRule.ChangeOtherCropDataToPlanting(updatingPlot);
                    BusinessResult.Merge(PlotDalService.DeleteLinkedPlot(new HashSet<Guid> { updatingPlot.Id }));
                }
            }

            if (updatingPlot.PlotCrop.AttachmentKind == AttachmentKind.NotAttached)
            {
                if (_groupedPlotData.AttachmentKind.Value == AttachmentKind.Attached)
                {
                    PlotRule.ChangePlantingDataToOtherCrop(updatingPlot);
                }
            }
        }

        /// <summary>
        /// Applies PER values only when right "275" is not None and the grouped data has a PER
        /// section. Each set member overwrites the plot's value, and IsNCalculated is always
        /// copied. Every plot is checked, and the loop goes on after a violation.
        /// </summary>
        private void UpdateGroupedPlotPERData()
        {
            if (!FunctionManagerServerHelper.IsRightTypeNone(_functionManager, "275"))
            {
                if (_groupedPlotData.PlotPER == null)
                {
                    return;
                }

                PlotRule plotRule = new PlotRule();

                foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
                {
                    if (updatingPlot.PlotPER == null)
                    {
                        // A plot without a PER section gets an empty one so the grouped values
                        // have somewhere to go.
                        updatingPlot.PlotPER = new PlotPER();
                    }

                    if (_groupedPlotData.PlotPER.OFAGCropId.HasValue)
                    {
                        updatingPlot.PlotPER.OFAGCropId = _groupedPlotData.PlotPER.OFAGCropId;
                    }

                    if (_groupedPlotData.PlotPER.PreviousOrUndersownCropId.HasValue)
                    {
                        updatingPlot.PlotPER.PreviousOrUndersownCropId = _groupedPlotData.PlotPER.PreviousOrUndersownCropId;
                    }

                    if (_groupedPlotData.PlotPER.OFAGCropSowingKindId.HasValue)
                    {
                        updatingPlot.PlotPER.OFAGCropSowingKindId = _groupedPlotData.PlotPER.OFAGCropSowingKindId;
                    }

                    if (_groupedPlotData.PlotPER.PreviousOrUndersownCropSowingKindId.HasValue)
                    {
                        updatingPlot.PlotPER.PreviousOrUndersownCropSowingKindId = _groupedPlotData.PlotPER.PreviousOrUndersownCropSowingKindId;
                    }

                    if (_groupedPlotData.PlotPER.IsolatedTreeNumber.HasValue)
                    {
                        updatingPlot.PlotPER.IsolatedTreeNumber = _groupedPlotData.PlotPER.IsolatedTreeNumber;
                    }

                    if (_groupedPlotData.PlotPER.FruitTreeHighStalkNumber.HasValue)
                    {
                        updatingPlot.PlotPER.FruitTreeHighStalkNumber = _groupedPlotData.PlotPER.FruitTreeHighStalkNumber;
                    }

                    if (_groupedPlotData.PlotPER.ContractYear.HasValue)
                    {
                        updatingPlot.PlotPER.ContractYear = _groupedPlotData.PlotPER.ContractYear;
                    }

                    if (_groupedPlotData.PlotPER.IsLandToBuild.HasValue)
                    {
                        updatingPlot.PlotPER.IsLandToBuild = _groupedPlotData.PlotPER.IsLandToBuild;
                    }

                    if (_groupedPlotData.PlotPER.NormCropId.HasValue)
                    {
                        updatingPlot.PlotPER.NormCropId = _groupedPlotData.PlotPER.NormCropId;
                    }

                    if (_groupedPlotData.PlotPER.StandardYield.HasValue)
                    {
                        updatingPlot.PlotPER.StandardYield = _groupedPlotData.PlotPER.StandardYield;
                    }

                    if (_groupedPlotData.PlotPER.CustomYield.HasValue)
                    {
                        updatingPlot.PlotPER.CustomYield = _groupedPlotData.PlotPER.CustomYield;
                    }

                    if (_groupedPlotData.PlotPER.N.HasValue)
                    {
                        updatingPlot.PlotPER.N = _groupedPlotData.PlotPER.N;
                    }

                    if (_groupedPlotData.PlotPER.P.HasValue)
                    {
                        updatingPlot.PlotPER.P = _groupedPlotData.PlotPER.P;
                    }

                    // An empty or null grouped parcel number keeps the plot's own number.
                    if (!string.IsNullOrEmpty(_groupedPlotData.PlotPER.ParcelNumber))
                    {
                        updatingPlot.PlotPER.ParcelNumber = _groupedPlotData.PlotPER.ParcelNumber;
                    }

                    updatingPlot.PlotPER.IsNCalculated = _groupedPlotData.PlotPER.IsNCalculated;

                    BusinessResult.Merge(plotRule.CheckPlot(updatingPlot, null, false));
                }
            }
        }

        /// <summary>
        /// HoldingReference is copied without a check, so a null grouped value clears it on every
        /// plot.
        /// </summary>
        private void UpdateGroupedPlotAdditionalInfoData()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                updatingPlot.PlotDescription.HoldingReference = _groupedPlotData.HoldingReference;
            }
        }

        /// <summary>
        /// Sets the grouped next crop on every main plot whose attachment kind is not NotAttached.
        /// Plots that were NotSpecified or NoPlotLinked become Attached, since they now point to a
        /// next crop.
        /// </summary>
        private void UpdateNextCropWithGroupedPlots()
        {
            if (_groupedPlotData.NextCropId.HasValue)
            {
                IEnumerable<Common.Parcels.Plot.Plot> mainPlots = _updatingPlots.Where(item => item.PlotCrop.AttachmentKind != AttachmentKind.NotAttached && item.PlotCrop.PVPlotKindId == (byte)PVPlotKinds.Main);
                foreach (Common.Parcels.Plot.Plot mainPlot in mainPlots)
                {
                    mainPlot.PlotCrop.NextCropId = _groupedPlotData.NextCropId;
                    if (mainPlot.PlotCrop.AttachmentKind == AttachmentKind.NotSpecified ||
                        mainPlot.PlotCrop.AttachmentKind == AttachmentKind.NoPlotLinked)
                    {
                        mainPlot.PlotCrop.AttachmentKind = AttachmentKind.Attached;
                    }
                }
            }
        }

        /// <summary>
        /// With a grouped crop, each selected plot gets a linked plot carrying that crop. For
        /// NextCrop the previous-kind link is used, for ILOPerennialCrop the next-kind link. An
        /// existing link is updated and added to _updatingPlots; a missing one is created in
        /// _addingPlots.
        /// </summary>
        private void UpdateLinkedCrop(List<Common.Parcels.Plot.Plot> changingCropPlots)
        {
            if (_groupedPlotData.CropId.HasValue)
            {
                // ToDictionary rejects duplicate keys, so each selected plot is expected to have
                // at most one link of the requested kind.
                Dictionary<Guid, Guid> linkedPlotIds = PlotDalService.GetLinkedPlots(_plotIds.ToList(), _infoLevel == GroupedPlotInfoLevel.NextCrop ? PVPlotKinds.Previous : PVPlotKinds.Next, BusinessResult, null).ToDictionary(item => item.Item1, item => item.Item2);

                foreach (Guid plotId in _plotIds)
                {
                    // Plots that lack a link of that kind get a new linked plot built from them.
                    if (linkedPlotIds.TryGetValue(plotId, out Guid linkedPlotValue))
                    {
                        UpdateUndersownWithGroupedPlots(linkedPlotValue, changingCropPlots);
                    }
                    else
                    {
                        AddUndersownWithGroupedPlots(plotId);
                    }
                }
            }
        }

        /// <summary>
        /// Gives new plots their codes and checks new, selected and linked plots in one call. The
        /// database is written only when both steps leave no violation.
        /// </summary>
        private void SavePlotsWithGroupedPlot(List<Guid> addedPlotsIds, List<Guid> plotsWithStageToDelete)
        {
            if (_addingPlots.Count > 0)
            {
                // Codes are assigned before the check, so plot rules that look at codes see the
                // final values.
                PlotRuleService.UpdatePlotCodes(_addingPlots, null, null, BusinessResult);
            }

            if (BusinessResult.HasViolations())
            {
                return;
            }

            List<Common.Parcels.Plot.Plot> plotsToCheck = new List<Common.Parcels.Plot.Plot>();
            plotsToCheck.AddRange(_addingPlots);
            plotsToCheck.AddRange(_updatingPlots);
            plotsToCheck.AddRange(_linkedPlots);
            // Checking all three sets together lets the rules compare new plots with the plots
            // they are linked to.
            PlotRuleService.CheckPlots(plotsToCheck, true, false, null, BusinessResult);

            if (!BusinessResult.HasViolations())
            {
                UpdatePlotsWithGroupedPlotInDAL(addedPlotsIds, plotsWithStageToDelete);
            }
        }

        /// <summary>
        /// Applies crop data. A new crop is handled first, because it resets variety, destination
        /// and destruction dates that the later copies may set again. Then dates, grazing,
        /// residues, regrowth and Mileos data are applied to every plot, and each plot is checked.
        /// The loop stops at the first violation.
        /// </summary>
        private void UpdateGroupedPlotCropData(List<Common.Parcels.Plot.Plot> changingCropPlots, List<Guid> plotsWithStageToDelete)
        {
            if (_groupedPlotData.CropId.HasValue)
            {
                UpdatingPlotWithCropId(changingCropPlots, plotsWithStageToDelete);
            }

            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                UpdatingPlotDates(updatingPlot);

                if (_groupedPlotData.IsGrazedByDairyCows.HasValue)
                {
                    updatingPlot.PlotCrop.IsGrazedByDairyCows = _groupedPlotData.IsGrazedByDairyCows.Value;
                }

                if (_groupedPlotData.ResiduesId.HasValue)
                {
                    updatingPlot.PlotCrop.ResiduesId = _groupedPlotData.ResiduesId;
                }

                if (_groupedPlotData.RegrowthId.HasValue)
                {
                    updatingPlot.PlotCrop.RegrowthId = _groupedPlotData.RegrowthId;
                }

                // Mileos data is only re-evaluated when the crop may change, using the flag set in
                // LoadDataForMileos.
                if (_groupedPlotData.CropId.HasValue)
                {
                    UpdatePlotMileos(GroupedPlotInfoLevel.Crop, updatingPlot);
                }

                BusinessResult.Merge(new PlotRule().CheckPlot(updatingPlot));
                if (BusinessResult.HasViolations())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the crop on plots that have another crop and applies the crop's image, PAC crop
        /// and perennial rule to them. Then UpdatePlotCrop runs on all selected plots, including
        /// those that already had the crop.
        /// </summary>
        private void UpdatingPlotWithCropId(List<Common.Parcels.Plot.Plot> changingCropPlots, List<Guid> plotsWithStageToDelete)
        {
            // Throws when the grouped crop was not found in LoadData, since the index holds
            // nothing else.
            Common.List.Crop.Crop crop = _cropIndex[_groupedPlotData.CropId.Value];
            // Nullable comparison, so plots with no crop at all are counted as changing.
            List<Common.Parcels.Plot.Plot> changingCrop = _updatingPlots.Where(item => item.PlotCrop.CropId != _groupedPlotData.CropId).ToList();
            changingCropPlots.AddRange(changingCrop);

            foreach (Common.Parcels.Plot.Plot plot in changingCrop)
            {
                plot.PlotCrop.CropId = _groupedPlotData.CropId;
                plot.PlotCrop.FertiCropId = _groupedPlotData.FertiCropId;

                // The attachment kind is switched only when a concrete kind is given. The
                // conversion of the plot's data happens before the kind is overwritten, because
                // UpdatePlotAttachementKind compares the old kind with the new one.
                if (_groupedPlotData.AttachmentKind.HasValue && _groupedPlotData.AttachmentKind.Value != AttachmentKind.NotSpecified)
                {
                    if (plot.PlotCrop.AttachmentKind != _groupedPlotData.AttachmentKind.Value)
                    {
                        UpdatePlotAttachementKind(plot);
                    }
                    plot.PlotCrop.AttachmentKind = _groupedPlotData.AttachmentKind.Value;
                }
            }

            foreach (Common.Parcels.Plot.Plot plot in changingCrop)
            {
                plot.PlotDescription.ImageId = crop.CropDescription.ImageId;
            }

            // GetBotanicalSpeciesChange returns indexes into the list it is given, mapped back to
            // changingCrop here. Those plots lose their variety and destination, and their growth
            // stages are reset after saving.
            foreach(Common.Parcels.Plot.Plot plot in 
                PlotRuleService.GetBotanicalSpeciesChange(
                    changingCrop.Select(item => Tuple.Create(item.Id, item.PlotCrop.CropId.GetValueOrDefault())).ToList(),
                    null,
                    BusinessResult).Select(idx => changingCrop[idx]))
            {
                plot.PlotCrop.VarietyId = null;
                plot.PlotCrop.CropDestinationId = null;
                plotsWithStageToDelete.Add(plot.Id);
            }

            Guid? pacCropId = crop.CropDescription.PACCropId;

            List<Tuple<Common.Parcels.Plot.Plot, Guid?>> pacCropIds = new List<Tuple<Common.Parcels.Plot.Plot, Guid?>>();
            // Each tuple pairs a plot with the PAC crop id it had before the change, stored in
            // newPACCropId. PACCropIdChanged therefore receives the old value while the plot
            // already holds the new one.
            foreach(Common.Parcels.Plot.Plot plot in changingCrop.Where(item => item.PlotPAC != null))
            {
                Guid? newPACCropId = plot.PlotPAC.PACCropId;
                plot.PlotPAC.PACCropId = pacCropId;
                pacCropIds.Add(Tuple.Create(plot, newPACCropId));
            }

            InputPlotService.PACCropIdChanged(pacCropIds);

            // For a crop that is not perennial, any destruction dates are cleared on the plots
            // that changed crop.
            if (crop.CropDescription.IsPerennial == 0)
            {
                foreach (Common.Parcels.Plot.Plot plot in changingCrop)
                {
                    plot.PlotCrop.EstimatedDestructionDate = null;
                    plot.PlotCrop.DestructionDate = null;
                }
            }

            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Variety, destination, yields and units apply to every selected plot, not only to
            // those whose crop changed.
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                UpdatePlotCrop(updatingPlot);
            }
        }

        /// <summary>
        /// Copies the yield-related grouped values. When only a realized unit is given, the plot's
        /// existing realized yield is converted into that unit first, so the number still means the
        /// same quantity under the new unit. Missing units are then filled, the yield history is
        /// replaced, and residue values are applied.
        /// </summary>
        private void UpdatePlotCrop(Common.Parcels.Plot.Plot updatingPlot)
        {
            if (_groupedPlotData.DestinationId.HasValue)
            {
                updatingPlot.PlotCrop.CropDestinationId = _groupedPlotData.DestinationId;
            }
            if (_groupedPlotData.VarietyId.HasValue)
            {
                updatingPlot.PlotCrop.VarietyId = _groupedPlotData.VarietyId;
            }
            // The PAC specification is copied as given, including null, whenever both sides have a
            // PAC section.
            if (updatingPlot.PlotPAC != null && _groupedPlotData.PlotPAC != null)
            {
                updatingPlot.PlotPAC.PACSpecificationId = _groupedPlotData.PlotPAC.PACSpecificationId;
            }

            // The realized branch is entered when either yield is given, so a new objective yield
            // alone can still reset the realized unit of an unlocked plot.
            if (_groupedPlotData.ObjectiveYield.HasValue || _groupedPlotData.RealizedYield.HasValue)
            {
                if (_groupedPlotData.ObjectiveYield.HasValue)
                {
                    updatingPlot.PlotCrop.ObjectiveYield = _groupedPlotData.ObjectiveYield;
                    updatingPlot.PlotCrop.YieldUnitId = _groupedPlotData.YieldUnitId;
                }

                // A plot whose realized yield is locked keeps its realized value and unit.
                if (updatingPlot.PlotCrop.IsRealizedYieldLocked == 0)
                {
                    // Conversion needs both units. Without them, the plot's realized value is kept
                    // as it is, or replaced on the next step when a grouped value is given.
                    if (!updatingPlot.PlotCrop.RealizedYieldUnitId.IsNullOrEmpty() && !_groupedPlotData.RealizedYieldUnitId.IsNullOrEmpty())
                    {
                        updatingPlot.PlotCrop.RealizedYield = UnitHelper.ConvertBetweenUnits(updatingPlot.PlotCrop.RealizedYieldUnitId.Value, _groupedPlotData.RealizedYieldUnitId.Value, updatingPlot.PlotCrop.RealizedYield, _unitConversions);
                    }

                    if (_groupedPlotData.RealizedYield.HasValue)
                    {
                        updatingPlot.PlotCrop.RealizedYield = _groupedPlotData.RealizedYield;
                    }

                    // The realized unit is set from RealizedYieldUnitId, or from YieldUnitId when
                    // no realized unit was given.
                    updatingPlot.PlotCrop.RealizedYieldUnitId = !_groupedPlotData.RealizedYieldUnitId.IsNullOrEmpty() ? _groupedPlotData.RealizedYieldUnitId : _groupedPlotData.YieldUnitId;
                }
            }

            // Only plots that have a crop get missing units filled, so plots without a crop keep
            // empty units.
            if (updatingPlot.PlotCrop.CropId.HasValue)
            {
                if (updatingPlot.PlotCrop.YieldUnitId.IsNullOrEmpty())
                {
                    updatingPlot.PlotCrop.YieldUnitId = _groupedPlotData.YieldUnitId;
                }

                if (updatingPlot.PlotCrop.RealizedYieldUnitId.IsNullOrEmpty())
                {
                    updatingPlot.PlotCrop.RealizedYieldUnitId = _groupedPlotData.RealizedYieldUnitId;
                }
            }

            // All six history entries are copied whatever their values, so the grouped history
            // fully replaces the plot's, including empty entries.
            updatingPlot.PlotCrop.YieldHistory.YieldMinusSix = _groupedPlotData.YieldHistory.YieldMinusSix;
            updatingPlot.PlotCrop.YieldHistory.YieldMinusFive = _groupedPlotData.YieldHistory.YieldMinusFive;
            updatingPlot.PlotCrop.YieldHistory.YieldMinusFour = _groupedPlotData.YieldHistory.YieldMinusFour;
            updatingPlot.PlotCrop.YieldHistory.YieldMinusThree = _groupedPlotData.YieldHistory.YieldMinusThree;
            updatingPlot.PlotCrop.YieldHistory.YieldMinusTwo = _groupedPlotData.YieldHistory.YieldMinusTwo;
            updatingPlot.PlotCrop.YieldHistory.YieldMinusOne = _groupedPlotData.YieldHistory.YieldMinusOne;

            UpdateResidueYieldAndExportedGrapeStalks(updatingPlot);
        }

        /// <summary>
        /// Residue yield and its unit are copied together when a residue yield is given. A plot
        /// with a crop but no residue unit takes the grouped unit, and the grape stalk flag is
        /// copied when set.
        /// </summary>
        private void UpdateResidueYieldAndExportedGrapeStalks(Common.Parcels.Plot.Plot updatingPlot)
        {
            if (_groupedPlotData.ResidueYield.HasValue)
            {
                updatingPlot.PlotCrop.ResidueYield = _groupedPlotData.ResidueYield;
                updatingPlot.PlotCrop.ResidueYieldUnitId = _groupedPlotData.ResidueYieldUnitId;
            }

            if (updatingPlot.PlotCrop.CropId.HasValue && updatingPlot.PlotCrop.ResidueYieldUnitId.IsNullOrEmpty())
            {
                updatingPlot.PlotCrop.ResidueYieldUnitId = _groupedPlotData.ResidueYieldUnitId;
            }

            if (_groupedPlotData.IsExportedGrapeStalks.HasValue)
            {
                updatingPlot.PlotCrop.IsExportedGrapeStalks = _groupedPlotData.IsExportedGrapeStalks.Value;
            }
        }

        /// <summary>
        /// Applies the grouped dates while respecting the locks (0 means unlocked). A sowing date
        /// goes to a plot whose sowing is unlocked when its harvest is unlocked too, or when the
        /// harvest is locked and the plot has no sowing date yet or the new sowing is not after the
        /// locked harvest.
        /// </summary>
        private void UpdatingPlotDates(Common.Parcels.Plot.Plot updatingPlot)
        {
            if (_groupedPlotData.SowingDate.HasValue)
            {
                if (updatingPlot.PlotCrop.IsSowingDateLocked == 0)
                {
                    // Nullable comparison: if the plot has a sowing date but no harvesting date,
                    // the comparison is false and a plot with locked harvest keeps its sowing
                    // date. Example: harvest locked at day 100, new sowing at day 120, so it is
                    // skipped.
                    if (updatingPlot.PlotCrop.IsHarvestingDateLocked == 0 || (updatingPlot.PlotCrop.IsHarvestingDateLocked == 1
                        && (!updatingPlot.PlotCrop.SowingDate.HasValue || _groupedPlotData.SowingDate <= updatingPlot.PlotCrop.HarvestingDate)))
                    {
                        UpdatingSowingDate(updatingPlot);
                    }
                }
            }

            // A harvesting date needs an unlocked harvest, and either an unlocked sowing or a
            // locked sowing that is missing or not after the new harvest.
            if (_groupedPlotData.HarvestingDate.HasValue)
            {
                if (updatingPlot.PlotCrop.IsHarvestingDateLocked == 0)
                {
                    if (updatingPlot.PlotCrop.IsSowingDateLocked == 0 || (updatingPlot.PlotCrop.IsSowingDateLocked == 1
                        && (!updatingPlot.PlotCrop.SowingDate.HasValue || updatingPlot.PlotCrop.SowingDate <= _groupedPlotData.HarvestingDate)))
                    {
                        UpdatingHarvestingDate(updatingPlot);
                    }
                }
            }

            // The destruction date follows the harvest lock, and the sowing lock gets the same
            // not-after check as the harvesting date.
            if (_groupedPlotData.DestructionDate.HasValue)
            {
                if (updatingPlot.PlotCrop.IsHarvestingDateLocked == 0)
                {
                    if (updatingPlot.PlotCrop.IsSowingDateLocked == 0 || (updatingPlot.PlotCrop.IsSowingDateLocked == 1
                        && (!updatingPlot.PlotCrop.SowingDate.HasValue || updatingPlot.PlotCrop.SowingDate <= _groupedPlotData.DestructionDate)))
                    {
                        updatingPlot.PlotCrop.DestructionDate = _groupedPlotData.DestructionDate;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the harvesting date. When no sowing date is given and the plot has no actual
        /// sowing, the estimated sowing is kept at least 10 days before harvest. Example: harvest 4
        /// days after the estimated sowing gives an estimated sowing 10 days before harvest.
        /// EstimatedSowingDate must then have a value.
        /// </summary>
        private void UpdatingHarvestingDate(Common.Parcels.Plot.Plot updatingPlot)
        {
            updatingPlot.PlotCrop.HarvestingDate = _groupedPlotData.HarvestingDate;
            if (!_groupedPlotData.SowingDate.HasValue)
            {
                if (!updatingPlot.PlotCrop.SowingDate.HasValue)
                {
                    if ((updatingPlot.PlotCrop.HarvestingDate.Value - updatingPlot.PlotCrop.EstimatedSowingDate.Value).Days < 10)
                    {
                        updatingPlot.PlotCrop.EstimatedSowingDate = updatingPlot.PlotCrop.HarvestingDate.Value.AddDays(-10);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the sowing date. When no harvesting date is given and the plot has none, the
        /// estimated harvest is kept at least 10 days after sowing. Example: estimated harvest 3
        /// days after the new sowing is moved to 10 days after it. A negative gap also counts as
        /// under 10.
        /// </summary>
        private void UpdatingSowingDate(Common.Parcels.Plot.Plot updatingPlot)
        {
            updatingPlot.PlotCrop.SowingDate = _groupedPlotData.SowingDate;
            if (!_groupedPlotData.HarvestingDate.HasValue)
            {
                if (!updatingPlot.PlotCrop.HarvestingDate.HasValue)
                {
                    if ((updatingPlot.PlotCrop.EstimatedHarvestingDate.Value - updatingPlot.PlotCrop.SowingDate.Value).Days < 10)
                    {
                        updatingPlot.PlotCrop.EstimatedHarvestingDate = updatingPlot.PlotCrop.SowingDate.Value.AddDays(10);
                    }
                }
            }
        }

        /// <summary>
        /// Writes everything on one open connection. New plots are inserted first and their ids
        /// recorded, then the selected plots are updated with only the sections the level changed,
        /// and finally growth stages are reset for plots whose species changed.
        /// </summary>
        private void UpdatePlotsWithGroupedPlotInDAL(List<Guid> addedPlotsIds, List<Guid> plotsWithStageToDelete)
        {
            using (Connect connect = new Connect())
            {
                connect.Open();

                if (_addingPlots.Count >= 1)
                {
                    PlotDalService.AddPlots(_addingPlots, new List<PVMapObject>(), Guid.Empty, UnitConversionMode.Auto, connect, BusinessResult, true);

                    if (BusinessResult.HasViolations())
                    {
                        return;
                    }

                    // Ids are recorded only after a successful insert, so Update returns nothing
                    // for a failed add.
                    addedPlotsIds.AddRange(_addingPlots.Select(item => item.Id));
                }

                if (_updatingPlots.Count >= 1)
                {
                    // Single-section levels write only their own section, so other data loaded
                    // with the plots is not rewritten.
                    if (_infoLevel == GroupedPlotInfoLevel.PACPlotSpecification)
                    {
                        BusinessResult.Merge(_plotDalService.UpdatePlots(new PlotFilter(), _updatingPlots, new List<PVMapObject>(), Guid.Empty, PlotInfoLevels.PlotPAC, null, connect));
                    }

                    else if (_infoLevel == GroupedPlotInfoLevel.PERPlotSpecification)
                    {
                        BusinessResult.Merge(_plotDalService.UpdatePlots(new PlotFilter(), _updatingPlots, new List<PVMapObject>(), Guid.Empty, PlotInfoLevels.PlotPER, null, connect));
                    }

                    else if (_infoLevel == GroupedPlotInfoLevel.PlotSpecification)
                    {
                        BusinessResult.Merge(_plotDalService.UpdatePlots(new PlotFilter(), _updatingPlots, new List<PVMapObject>(), Guid.Empty, PlotInfoLevels.PlotSpecification, null, connect));
                    }

                    else if ((_infoLevel == GroupedPlotInfoLevel.CuadernoDeCampo ||
                        _infoLevel == GroupedPlotInfoLevel.FarmBookPlannedRotationAndBookPreventiveActions ||
                        _infoLevel == GroupedPlotInfoLevel.FarmBookIrrigationGreenFertilizersAndMineralizations))
                    {
                        BusinessResult.Merge(_plotDalService.UpdatePlots(new PlotFilter(), _updatingPlots, new List<PVMapObject>(), Guid.Empty, PlotInfoLevels.PlotDescription | PlotInfoLevels.CuadernoPlot, null, connect));
                    }

                    else if (_infoLevel == GroupedPlotInfoLevel.MileosPlotData)
                    {
                        BusinessResult.Merge(_plotDalService.UpdatePlots(new PlotFilter(), _updatingPlots, new List<PVMapObject>(), Guid.Empty, PlotInfoLevels.PlotMileos, null, connect));
                    }

                    else
                    {
                        // Generic branch for Header, SoilData, Crop, CropIntention, ZNTedSurfaces
                        // and the next-crop levels. It starts from description, crop, cycle and
                        // Mileos, and adds optional sections with the same rights checks as
                        // GetLoadInfoLevel.
                        PlotInfoLevels plotInfoLevel = PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.CropCycle | PlotInfoLevels.PlotMileos;

                        if (_infoLevel == GroupedPlotInfoLevel.Header && _functionManager.GetFunction("305").RightType != RightType.None)
                        {
                            plotInfoLevel |= PlotInfoLevels.CalculatedRelocatableDates;
                        }

                        if (_infoLevel == GroupedPlotInfoLevel.SoilData && _functionManager.GetFunction("238").RightType != RightType.None)
                        {
                            plotInfoLevel |= PlotInfoLevels.PlotPtAnalysis;
                        }

                        if (_calcPlotIds.IsNotNullOrEmpty())
                        {
                            // Plots with changed crop, soil kind or remains date go through the
                            // fertilisation computation on the same connection, so their
                            // calculated input quantities match the new data.
                            BusinessResult<PlotCollection> result = new PlotFertiEngineHelperService().FertiComputationPlots(new PlotCollection(_updatingPlots.Where(p => _calcPlotIds.Contains(p.Id))), true, connect);
                            BusinessResult.Merge(result);
                            
                            // The computed plots replace their originals, and the other plots are
                            // kept, forming a new collection.
                            _updatingPlots = new PlotCollection(result.Value.Union(_updatingPlots.Where(p => !_calcPlotIds.Contains(p.Id))));

                            if (BusinessResult.HasViolations())
                            {
                                return;
                            }

                            // Calculated quantities are written only when the computation ran.
                            plotInfoLevel |= PlotInfoLevels.CalculatedInputQuantities;
                        }

                        // Only the first plot is examined, so the PAC and PER sections are written
                        // for all plots or for none, depending on that plot.
                        if (_updatingPlots.First()?.PlotPAC != null)
                        {
                            plotInfoLevel |= PlotInfoLevels.PlotPAC;
                        }

                        if (_updatingPlots.First()?.PlotPER != null)
                        {
                            plotInfoLevel |= PlotInfoLevels.PlotPER;
                        }

                        // Linked plots are written here together with the selected ones, and only
                        // in this branch.
                        BusinessResult.Merge(_plotDalService.UpdatePlots(new PlotFilter(), _updatingPlots.Concat(_linkedPlots).ToList(), new List<PVMapObject>(), Guid.Empty, plotInfoLevel, null, connect));
                    }

                    // Runs after the updates so that the growth stages are reset only for plots
                    // whose new crop has been stored.
                    if (!BusinessResult.HasViolations() && !plotsWithStageToDelete.IsNullOrEmpty())
                    {
                        PlotDalService.ResetToNullActionsGrowthStage(plotsWithStageToDelete, BusinessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Copies description values that are set. Protection and irrigation kinds apply only to
        /// main and secondary plots, a new OAD phyto kind list re-evaluates Mileos data, and a crop
        /// cycle start date updates the cycle.
        /// </summary>
        private void UpdateGroupedPlotDescriptionData(Common.Parcels.Plot.Plot updatingPlot)
        {
            PVPlotKinds pvPlotKind = (PVPlotKinds)updatingPlot.PlotCrop.PVPlotKindId;

            if (_groupedPlotData.IsletId.HasValue)
            {
                updatingPlot.PlotDescription.IsletId = _groupedPlotData.IsletId;
            }

            if (!_groupedPlotData.BlockNumber.IsNullOrEmpty())
            {
                updatingPlot.PlotDescription.BlockNumber = _groupedPlotData.BlockNumber;
            }

            if (!string.IsNullOrEmpty(_groupedPlotData.Comment))
            {
                updatingPlot.PlotDescription.Comment = _groupedPlotData.Comment;
            }

            if (!string.IsNullOrEmpty(_groupedPlotData.FertilizerDiaryComment))
            {
                updatingPlot.PlotDescription.FertilizerDiaryComment = _groupedPlotData.FertilizerDiaryComment;
            }

            if (!string.IsNullOrEmpty(_groupedPlotData.PhytoDiaryComment))
            {
                updatingPlot.PlotDescription.PhytoDiaryComment = _groupedPlotData.PhytoDiaryComment;
            }

            if (_groupedPlotData.BloomingDate.HasValue)
            {
                updatingPlot.PlotDescription.BloomingDate = _groupedPlotData.BloomingDate.Value;
            }

            if (pvPlotKind == PVPlotKinds.Main || pvPlotKind == PVPlotKinds.Secondary)
            {
                if (_groupedPlotData.ProtectionKindId.HasValue)
                {
                    updatingPlot.PlotDescription.ProtectionKindId = _groupedPlotData.ProtectionKindId;
                }

                if (_groupedPlotData.IrrigationKindId.HasValue)
                {
                    updatingPlot.PlotDescription.IrrigationKindId = _groupedPlotData.IrrigationKindId;
                }
            }

            if (_groupedPlotData.IsSensitiveArea.HasValue)
            {
                updatingPlot.PlotDescription.IsSensitiveArea = _groupedPlotData.IsSensitiveArea.Value;
            }

            // A farming practice always comes with its plowing flag; IsPlowing.Value expects the
            // grouped data to set both.
            if (_groupedPlotData.FarmingPracticeId.HasValue)
            {
                updatingPlot.PlotDescription.FarmingPracticeId = _groupedPlotData.FarmingPracticeId.Value;
                updatingPlot.PlotDescription.IsPlowing = _groupedPlotData.IsPlowing.Value;
            }

            if (_groupedPlotData.OrganicAgricultureConductId.HasValue)
            {
                updatingPlot.PlotDescription.OrganicAgricultureConductId = _groupedPlotData.OrganicAgricultureConductId;
            }

            // A changed OAD phyto list can switch the Mileos OAD on or off, so the Mileos section
            // is rebuilt or removed right after the list is set.
            if (_groupedPlotData.OADPhytoKindIds.IsNotNullOrEmpty())
            {
                updatingPlot.PlotDescription.OADPhytoKindIds = _groupedPlotData.OADPhytoKindIds;
                UpdatePlotMileos(GroupedPlotInfoLevel.Header, updatingPlot);
            }

            if (!string.IsNullOrEmpty(_groupedPlotData.PlotsGroup))
            {
                updatingPlot.PlotDescription.PlotsGroup = _groupedPlotData.PlotsGroup;
            }

            if (_groupedPlotData.CropCycleStartDate.HasValue)
            {
                updatingPlot.CropCycle.StartDate = _groupedPlotData.CropCycleStartDate.Value;
            }
        }

        /// <summary>
        /// Decides whether a plot keeps a Mileos section. On the Header path the plot needs a
        /// botanical species whose code is loaded and for which IsOADMileosEnabled holds with the
        /// plot's OAD kinds and plot kind. On the Crop path the code "ZDS" is tested and the new
        /// crop must carry it. Otherwise PlotMileos is set to null.
        /// </summary>
        private void UpdatePlotMileos(GroupedPlotInfoLevel infoLevel, Common.Parcels.Plot.Plot updatingPlot)
        {
            if (infoLevel == GroupedPlotInfoLevel.Header)
            {
                if (updatingPlot.PlotCrop == null || !updatingPlot.PlotCrop.BotanicalSpeciesId.HasValue)
                {
                    updatingPlot.PlotMileos = null;
                    return;
                }

                // The dictionary exists only when LoadDataForMileos ran for Header; a species
                // missing from it removes the Mileos section.
                if (!_updatingBotanicalSpecies.TryGetValue(updatingPlot.PlotCrop.BotanicalSpeciesId.Value, out string botanicalSpeciesCode))
                {
                    updatingPlot.PlotMileos = null;
                    return;
                }

                if (!PlotRule.IsOADMileosEnabled(updatingPlot.PlotDescription.OADPhytoKindIds, (PVPlotKinds)updatingPlot.PlotCrop.PVPlotKindId, botanicalSpeciesCode))
                {
                    updatingPlot.PlotMileos = null;
                    return;
                }

                InitPlotMileos(updatingPlot);
            }
            else if (infoLevel == GroupedPlotInfoLevel.Crop)
            {
                // The "ZDS" check alone is not enough; _isNewPlotWithMileosCrop must also say the
                // new crop has that species code.
                if (PlotRule.IsOADMileosEnabled(updatingPlot.PlotDescription.OADPhytoKindIds, (PVPlotKinds)updatingPlot.PlotCrop.PVPlotKindId, "ZDS"))
                {
                    if (_isNewPlotWithMileosCrop)
                    {
                        InitPlotMileos(updatingPlot);
                        return;
                    }
                }

                updatingPlot.PlotMileos = null;
            }
        }

        /// <summary>
        /// Creates the Mileos section when it is missing. It also fills longitude and latitude from
        /// the plot's map point, but only when the plot has a map object and neither coordinate is
        /// set yet, so coordinates the user entered are never overwritten.
        /// </summary>
        private void InitPlotMileos(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotMileos == null)
            {
                plot.PlotMileos = new PlotMileos();
            }

            if (plot.MapObjectId.IsNullOrEmpty() || plot.PlotDescription.Longitude.HasValue || plot.PlotDescription.Latitude.HasValue)
            {
                return;
            }

            // Map object points are double-based and are cast to decimal for the description.
            if (_geolocationPointByMapObjectId.TryGetValue(plot.MapObjectId, out Lanlavik.IC.Common.Point2d location))
            {
                plot.PlotDescription.Longitude = (decimal)location.X;
                plot.PlotDescription.Latitude = (decimal)location.Y;
            }
        }

        /// <summary>
        /// Linked plots share the islet and sensitive-area values with their main plot. Only
        /// secondary linked plots also take the organic conduct.
        /// </summary>
        private void UpdateLinkedDescription()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _linkedPlots)
            {
                if (_groupedPlotData.IsletId.HasValue)
                {
                    updatingPlot.PlotDescription.IsletId = _groupedPlotData.IsletId;
                }

                if (_groupedPlotData.IsSensitiveArea.HasValue)
                {
                    updatingPlot.PlotDescription.IsSensitiveArea = _groupedPlotData.IsSensitiveArea.Value;
                }

                if (_groupedPlotData.OrganicAgricultureConductId.HasValue && updatingPlot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Secondary)
                {
                    updatingPlot.PlotDescription.OrganicAgricultureConductId = _groupedPlotData.OrganicAgricultureConductId;
                }
            }
        }

        /// <summary>
        /// Copies the soil values that are set. The leaf and irrigation water analysis ids go into
        /// the Pt analysis section, which is loaded only with right "238".
        /// </summary>
        private void UpdateGroupedPlotSoilData()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                if (_groupedPlotData.SoilKindId.HasValue)
                {
                    updatingPlot.PlotDescription.SoilKindId = _groupedPlotData.SoilKindId;
                }

                if (_groupedPlotData.SoilAnalysisId.HasValue)
                {
                    updatingPlot.PlotDescription.SoilAnalysisId = _groupedPlotData.SoilAnalysisId;
                }

                if (_groupedPlotData.LeafAnalysisId.HasValue)
                {
                    updatingPlot.PlotPtAnalysis.LeafAnalysisId = _groupedPlotData.LeafAnalysisId;
                }

                if (_groupedPlotData.IrrigationWaterAnalysisId.HasValue)
                {
                    updatingPlot.PlotPtAnalysis.IrrigationWaterAnalysisId = _groupedPlotData.IrrigationWaterAnalysisId;
                }

                if (_groupedPlotData.OADFertilizingId.HasValue)
                {
                    updatingPlot.PlotDescription.OADFertilizingId = _groupedPlotData.OADFertilizingId;
                }

                if (_groupedPlotData.RemainsAnalysisDate.HasValue)
                {
                    updatingPlot.PlotDescription.RemainsAnalysisDate = _groupedPlotData.RemainsAnalysisDate;
                }

                if (_groupedPlotData.CorrectedRemains.HasValue)
                {
                    updatingPlot.PlotDescription.CorrectedRemains = _groupedPlotData.CorrectedRemains;
                }

                if (_groupedPlotData.IsDrained.HasValue)
                {
                    updatingPlot.PlotDescription.IsDrained = _groupedPlotData.IsDrained.Value;
                }
            }
        }

        /// <summary>
        /// A subset of the soil values is copied to linked plots: OAD fertilizing, remains analysis
        /// date and corrected remains stay specific to the selected plots.
        /// </summary>
        private void UpdateLinkedSoil()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _linkedPlots)
            {
                if (_groupedPlotData.SoilKindId.HasValue)
                {
                    updatingPlot.PlotDescription.SoilKindId = _groupedPlotData.SoilKindId;
                }

                if (_groupedPlotData.SoilAnalysisId.HasValue)
                {
                    updatingPlot.PlotDescription.SoilAnalysisId = _groupedPlotData.SoilAnalysisId;
                }

                if (_groupedPlotData.LeafAnalysisId.HasValue)
                {
                    updatingPlot.PlotPtAnalysis.LeafAnalysisId = _groupedPlotData.LeafAnalysisId;
                }

                if (_groupedPlotData.IrrigationWaterAnalysisId.HasValue)
                {
                    updatingPlot.PlotPtAnalysis.IrrigationWaterAnalysisId = _groupedPlotData.IrrigationWaterAnalysisId;
                }

                if (_groupedPlotData.IsDrained.HasValue)
                {
                    updatingPlot.PlotDescription.IsDrained = _groupedPlotData.IsDrained.Value;
                }
            }
        }

        /// <summary>
        /// Creates one secondary plot per selected main plot, stopping at the first violation. The
        /// helper service gets the rights again before plots are initialized.
        /// </summary>
        private void SecondaryAddingPlots()
        {
            new PlotHelperService().SetFunctionManager(_functionManager);

            foreach (Common.Parcels.Plot.Plot mainPlot in _updatingPlots)
            {
                SecondaryAddingPlot(mainPlot);

                if (BusinessResult.HasViolations())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a secondary plot from its main plot. Grouped values are applied, dates are
        /// calculated from the main plot, unset dates and kinds are cleared, and cadastral plots
        /// are copied. The plot is added to _addingPlots only if the plot check passes.
        /// </summary>
        private void SecondaryAddingPlot(Common.Parcels.Plot.Plot mainPlot)
        {
            Common.Parcels.Plot.Plot secondaryPlot = new Common.Parcels.Plot.Plot();
            // InitializePlot fills the new plot from the main plot and marks it as secondary.
            _plotRuleService.InitializePlot(secondaryPlot, mainPlot, PVPlotKinds.Secondary);

            // With a crop, the grouped data must also carry IsCropPerenial and ImageId, since both
            // are read with Value. Without a crop, the secondary plot icon is used.
            if (_groupedPlotData.CropId.HasValue)
            {
                secondaryPlot.PlotCrop.CropId = _groupedPlotData.CropId;
                secondaryPlot.PlotCrop.FertiCropId = _groupedPlotData.FertiCropId;
                secondaryPlot.PlotCrop.IsCropPerennial = _groupedPlotData.IsCropPerenial.Value;
                secondaryPlot.PlotDescription.ImageId = _groupedPlotData.ImageId.Value;

                PlotRuleService.CalculatePlotDates(secondaryPlot, mainPlot, BusinessResult);
            }
            else
            {
                secondaryPlot.PlotDescription.ImageId = GetCropImageId(PVPlotKinds.Secondary);
            }

            if (_groupedPlotData.VarietyId.HasValue)
            {
                secondaryPlot.PlotCrop.VarietyId = _groupedPlotData.VarietyId;
            }

            if (_groupedPlotData.SowingDate.HasValue)
            {
                secondaryPlot.PlotCrop.SowingDate = _groupedPlotData.SowingDate;
            }

            if (_groupedPlotData.ObjectiveYield.HasValue)
            {
                secondaryPlot.PlotCrop.ObjectiveYield = _groupedPlotData.ObjectiveYield;
            }

            // Units are copied even when the yields are not, and the realized unit takes the
            // objective YieldUnitId.
            secondaryPlot.PlotCrop.YieldUnitId = _groupedPlotData.YieldUnitId;

            if (_groupedPlotData.RealizedYield.HasValue)
            {
                secondaryPlot.PlotCrop.RealizedYield = _groupedPlotData.RealizedYield;
            }

            secondaryPlot.PlotCrop.RealizedYieldUnitId = _groupedPlotData.YieldUnitId;

            if (_groupedPlotData.ResidueYield.HasValue)
            {
                secondaryPlot.PlotCrop.ResidueYield = _groupedPlotData.ResidueYield;
            }

            secondaryPlot.PlotCrop.ResidueYieldUnitId = _groupedPlotData.ResidueYieldUnitId;

            if (_groupedPlotData.HarvestingDate.HasValue)
            {
                secondaryPlot.PlotCrop.HarvestingDate = _groupedPlotData.HarvestingDate;
            }

            if (_groupedPlotData.DestinationId.HasValue)
            {
                secondaryPlot.PlotCrop.CropDestinationId = _groupedPlotData.DestinationId;
            }

            if (_groupedPlotData.IsGrazedByDairyCows.HasValue)
            {
                secondaryPlot.PlotCrop.IsGrazedByDairyCows = _groupedPlotData.IsGrazedByDairyCows.Value;
            }

            if (_groupedPlotData.ResiduesId.HasValue)
            {
                secondaryPlot.PlotCrop.ResiduesId = _groupedPlotData.ResiduesId;
            }

            if (_groupedPlotData.RegrowthId.HasValue)
            {
                secondaryPlot.PlotCrop.RegrowthId = _groupedPlotData.RegrowthId;
            }

            // Dates are calculated again once all grouped values are in place, so they use the
            // final sowing and harvesting dates.
            PlotRuleService.CalculatePlotDates(secondaryPlot, mainPlot, BusinessResult);

            if (_groupedPlotData.DestructionDate.HasValue)
            {
                secondaryPlot.PlotCrop.DestructionDate = _groupedPlotData.DestructionDate;
            }

            // These blocks run after the date calculation. A grouped destruction date overrides
            // the calculated one, and sowing, harvesting and destruction dates, protection kind
            // and irrigation kind that the grouped data leaves unset end up null on the secondary
            // plot.
            if (!_groupedPlotData.SowingDate.HasValue)
            {
                secondaryPlot.PlotCrop.SowingDate = null;
            }

            if (!_groupedPlotData.HarvestingDate.HasValue)
            {
                secondaryPlot.PlotCrop.HarvestingDate = _groupedPlotData.HarvestingDate;
            }

            if (!_groupedPlotData.ProtectionKindId.HasValue)
            {
                secondaryPlot.PlotDescription.ProtectionKindId = _groupedPlotData.ProtectionKindId;
            }

            if (!_groupedPlotData.IrrigationKindId.HasValue)
            {
                secondaryPlot.PlotDescription.IrrigationKindId = _groupedPlotData.IrrigationKindId;
            }

            if (!_groupedPlotData.DestructionDate.HasValue)
            {
                secondaryPlot.PlotCrop.DestructionDate = null;
            }

            // The secondary plot shares its main plot's previous plot link.
            secondaryPlot.PlotDescription.PreviousPlotId = mainPlot.PlotDescription.PreviousPlotId;

            // Cadastral entries are cloned so the secondary plot does not share instances with its
            // main plot.
            if (mainPlot.PlotCadastralPlots != null)
            {
                secondaryPlot.PlotCadastralPlots = new PlotCadastralPlotCollection();
                secondaryPlot.PlotCadastralPlots.AddRange(mainPlot.PlotCadastralPlots.Select(item => item.Clone()));
            }

            BusinessResult.Merge(new PlotRule().CheckPlot(secondaryPlot));

            if (!BusinessResult.HasViolations())
            {
                _addingPlots.Add(secondaryPlot);
            }
        }

        /// <summary>
        /// Loads the existing linked plot of one selected plot and applies the grouped crop,
        /// variety, sowing and destruction values within the sowing lock. It is checked and, when
        /// valid, appended to _updatingPlots, so it is saved with the selected plots.
        /// </summary>
        private void UpdateUndersownWithGroupedPlots(Guid linkedPlotValue, List<Common.Parcels.Plot.Plot> changingCropPlots)
        {
            Common.Parcels.Plot.Plot updatingOnePlot;

            PlotFilter plotFilter = new PlotFilter();
            plotFilter.LoadingLevel = LoadingLevel.Header;
            plotFilter.Ids = new HashSet<Guid> { linkedPlotValue };
            updatingOnePlot = _plotDalService.LoadPlots(plotFilter, PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.CropCycle, BusinessResult).FirstOrDefault();

            if (BusinessResult.HasViolations() || !_groupedPlotData.CropId.HasValue)
            {
                return;
            }

            // A different crop goes through the crop-change path, which may drop the variety when
            // the botanical species changes.
            if (updatingOnePlot.PlotCrop.CropId != _groupedPlotData.CropId)
            {
                UpdatingOneUndersownPlotWithNewCropId(changingCropPlots, updatingOnePlot);
            }

            if (BusinessResult.HasViolations())
            {
                return;
            }

            if (_groupedPlotData.VarietyId.HasValue)
            {
                updatingOnePlot.PlotCrop.VarietyId = _groupedPlotData.VarietyId;
            }

            // With an unlocked sowing and no grouped destruction date, an undated destruction
            // estimate is kept at least 10 days after sowing. Example: estimated destruction 2
            // days after sowing is moved to 10 days after.
            if (_groupedPlotData.SowingDate.HasValue)
            {
                if (updatingOnePlot.PlotCrop.IsSowingDateLocked == 0)
                {
                    updatingOnePlot.PlotCrop.SowingDate = _groupedPlotData.SowingDate;

                    if (!_groupedPlotData.DestructionDate.HasValue)
                    {
                        if (updatingOnePlot.PlotCrop.DestructionDate == null)
                        {
                            if ((updatingOnePlot.PlotCrop.EstimatedDestructionDate.Value - updatingOnePlot.PlotCrop.SowingDate.Value).Days < 10)
                            {
                                updatingOnePlot.PlotCrop.EstimatedDestructionDate = updatingOnePlot.PlotCrop.SowingDate.Value.AddDays(10);
                            }
                        }
                    }

                }
            }

            // Destruction applies when sowing is unlocked, or when it is locked and not after the
            // new destruction date. A locked plot without a sowing date fails the nullable
            // comparison and keeps its destruction date.
            if (_groupedPlotData.DestructionDate.HasValue)
            {
                if (updatingOnePlot.PlotCrop.IsSowingDateLocked == 0 || (updatingOnePlot.PlotCrop.IsSowingDateLocked == 1
                    && updatingOnePlot.PlotCrop.SowingDate <= _groupedPlotData.DestructionDate))
                {
                    updatingOnePlot.PlotCrop.DestructionDate = _groupedPlotData.DestructionDate;

                    if (!_groupedPlotData.SowingDate.HasValue)
                    {
                        if (updatingOnePlot.PlotCrop.SowingDate == null)
                        {
                            // Without a grouped sowing date and with no actual sowing, the
                            // estimated sowing is kept at least 10 days before destruction.
                            if ((updatingOnePlot.PlotCrop.DestructionDate.Value - updatingOnePlot.PlotCrop.EstimatedSowingDate.Value).Days < 10)
                            {
                                updatingOnePlot.PlotCrop.EstimatedSowingDate = updatingOnePlot.PlotCrop.DestructionDate.Value.AddDays(-10);
                            }
                        }
                    }
                }
            }
            if (_groupedPlotData.DestructionModeId.HasValue)
            {
                updatingOnePlot.PlotCrop.DestructionModeId = _groupedPlotData.DestructionModeId;
            }

            BusinessResult.Merge(new PlotRule().CheckPlot(updatingOnePlot));
            if (!BusinessResult.HasViolations())
            {
                _updatingPlots.Add(updatingOnePlot);
            }
        }

        /// <summary>
        /// Puts the grouped crop on an existing linked plot, records it as changing crop and gives
        /// it the crop's image. When the plot keeps its own variety but the species changes, the
        /// variety is dropped and the species check's errors are cleared, so the change goes on
        /// instead of failing.
        /// </summary>
        private void UpdatingOneUndersownPlotWithNewCropId(List<Common.Parcels.Plot.Plot> changingCropPlots, Common.Parcels.Plot.Plot updatingOnePlot)
        {
            updatingOnePlot.PlotCrop.CropId = _groupedPlotData.CropId;
            updatingOnePlot.PlotCrop.FertiCropId = _groupedPlotData.FertiCropId;

            changingCropPlots.Add(updatingOnePlot);

            updatingOnePlot.PlotDescription.ImageId = _cropIndex[_groupedPlotData.CropId.Value].CropDescription.ImageId;

            if (!BusinessResult.HasViolations())
            {
                if (!_groupedPlotData.VarietyId.HasValue && updatingOnePlot.PlotCrop.VarietyId.HasValue)
                {
                    PlotRuleService.CheckBotanicalSpeciesChanged(updatingOnePlot, null, BusinessResult);
                    if (BusinessResult.HasViolations())
                    {
                        updatingOnePlot.PlotCrop.VarietyId = null;
                        // Only errors of the EntityRefBase kind are cleared, which removes the
                        // species-change report just produced.
                        BusinessResult.Clear(BusinessErrorKindsPV.EntityRef.EntityRefBase);
                    }
                }
            }

        }

        /// <summary>
        /// The parameter is the id of a selected plot, which serves as the main plot. A previous
        /// plot (NextCrop) or next plot (ILOPerennialCrop) is created from it, and dates are
        /// calculated from the main plot. The new plot goes to _addingPlots when its check passes.
        /// </summary>
        private void AddUndersownWithGroupedPlots(Guid linkedPlotKey)
        {
            Common.Parcels.Plot.Plot mainPlot;

            PlotFilter plotFilter = new PlotFilter();
            plotFilter.LoadingLevel = LoadingLevel.Header;
            plotFilter.Ids = new HashSet<Guid> { linkedPlotKey };
            mainPlot = _plotDalService.LoadPlots(plotFilter, PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotSpecification, BusinessResult).FirstOrDefault();

            if (BusinessResult.HasViolations())
            {
                return;
            }

            Common.Parcels.Plot.Plot undersown = new Common.Parcels.Plot.Plot();
            _plotRuleService.InitializePlot(undersown, mainPlot, _infoLevel == GroupedPlotInfoLevel.NextCrop ? PVPlotKinds.Previous : PVPlotKinds.Next);

            if (_groupedPlotData.CropId.HasValue)
            {
                undersown.PlotCrop.CropId = _groupedPlotData.CropId;
                undersown.PlotCrop.FertiCropId = _groupedPlotData.FertiCropId;
                undersown.PlotDescription.ImageId = _cropIndex[_groupedPlotData.CropId.Value].CropDescription.ImageId;
            }
            if (_groupedPlotData.VarietyId.HasValue)
            {
                undersown.PlotCrop.VarietyId = _groupedPlotData.VarietyId;
            }
            // Given dates set both the estimated and the actual value, so the date calculation
            // starts from them.
            if (_groupedPlotData.SowingDate.HasValue)
            {
                undersown.PlotCrop.EstimatedSowingDate = _groupedPlotData.SowingDate;
                undersown.PlotCrop.SowingDate = _groupedPlotData.SowingDate;
            }
            if (_groupedPlotData.DestructionDate.HasValue)
            {
                undersown.PlotCrop.EstimatedDestructionDate = _groupedPlotData.DestructionDate;
                undersown.PlotCrop.DestructionDate = _groupedPlotData.DestructionDate;
            }
            if (_groupedPlotData.DestructionModeId.HasValue)
            {
                undersown.PlotCrop.DestructionModeId = _groupedPlotData.DestructionModeId;
            }

            // After the date calculation, actual dates that were not given are cleared. The
            // estimated dates it computed stay on the new plot.
            PlotRuleService.CalculatePlotDates(undersown, mainPlot, BusinessResult);

            if (!_groupedPlotData.SowingDate.HasValue)
            {
                undersown.PlotCrop.SowingDate = null;
            }

            if (!_groupedPlotData.DestructionDate.HasValue)
            {
                undersown.PlotCrop.DestructionDate = null;
            }

            BusinessResult.Merge(new PlotRule().CheckPlot(undersown));

            if (!BusinessResult.HasViolations())
            {
                _addingPlots.Add(undersown);
            }
        }

        /// <summary>
        /// Applies Cuaderno de campo values per plot kind. Water point data goes only to main
        /// plots, while advice mode and Cuaderno section values go to main and secondary plots.
        /// </summary>
        private void UpdateGroupedPlotCuadernoDeCampoData()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                PVPlotKinds pvPlotKind = (PVPlotKinds)updatingPlot.PlotCrop.PVPlotKindId;

                UpdateGroupedMainPlotCuadernoDeCampoData(updatingPlot, pvPlotKind);
                UpdateGroupedMainOrSecondaryPlotCuadernoDeCampoData(updatingPlot, pvPlotKind);
            }
        }

        private void UpdateGroupedMainPlotCuadernoDeCampoData(Common.Parcels.Plot.Plot updatingPlot, PVPlotKinds pvPlotKind)
        {
            if (pvPlotKind == PVPlotKinds.Main)
            {
                if (_groupedPlotData.SpecificAreaKindId.HasValue)
                {
                    updatingPlot.PlotDescription.SpecificAreaKindId = _groupedPlotData.SpecificAreaKindId;
                }
                if (!string.IsNullOrEmpty(_groupedPlotData.WaterPointName))
                {
                    updatingPlot.PlotDescription.WaterPointName = _groupedPlotData.WaterPointName;
                }
                if (_groupedPlotData.IsWaterPointIncluded.HasValue)
                {
                    updatingPlot.PlotDescription.IsWaterPointIncluded = _groupedPlotData.IsWaterPointIncluded;
                }
                if (_groupedPlotData.WaterPointDistance.HasValue)
                {
                    updatingPlot.PlotDescription.WaterPointDistance = _groupedPlotData.WaterPointDistance;
                }
            }
        }

        private void UpdateGroupedMainOrSecondaryPlotCuadernoDeCampoData(Common.Parcels.Plot.Plot updatingPlot, PVPlotKinds pvPlotKind)
        {
            if (pvPlotKind == PVPlotKinds.Main || pvPlotKind == PVPlotKinds.Secondary)
            {
                if (_groupedPlotData.AdviceModeId.HasValue)
                {
                    updatingPlot.PlotDescription.AdviceModeId = _groupedPlotData.AdviceModeId;
                }

                // A missing Cuaderno section is created so the values below can be stored.
                if (updatingPlot.CuadernoPlot == null)
                {
                    updatingPlot.CuadernoPlot = new CuadernoPlot();
                }

                if (_groupedPlotData.AgriculturalActivityDetailId.HasValue)
                {
                    updatingPlot.CuadernoPlot.AgriculturalActivityDetailId = _groupedPlotData.AgriculturalActivityDetailId.Value;
                }
                // Any non-null list, even an empty one, replaces the plot's cover kinds.
                if (_groupedPlotData.CoverKindIds != null)
                {
                    updatingPlot.CuadernoPlot.CoverKindIds = _groupedPlotData.CoverKindIds;
                }
                if (_groupedPlotData.SustainableManagement.HasValue)
                {
                    updatingPlot.CuadernoPlot.SustainableManagement = _groupedPlotData.SustainableManagement.Value;
                }
                // Undefined stands for "not given" and leaves the plot's kind unchanged.
                if (_groupedPlotData.CuadernoCropKind != CuadernoCropKind.Undefined)
                {
                    updatingPlot.CuadernoPlot.CuadernoCropKind = _groupedPlotData.CuadernoCropKind;
                }
            }
        }

        /// <summary>
        /// Copies farm book nitrogen figures, texts, production kind and blooming date to main and
        /// secondary plots when each is set.
        /// </summary>
        private void UpdateGroupedPlotFarmBookData()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                PVPlotKinds pvPlotKind = (PVPlotKinds)updatingPlot.PlotCrop.PVPlotKindId;

                if (pvPlotKind != PVPlotKinds.Main && pvPlotKind != PVPlotKinds.Secondary)
                {
                    // Plots that are not main or secondary are skipped.
                    continue;
                }

                if (_groupedPlotData.NIrrigation.HasValue)
                {
                    updatingPlot.PlotDescription.NIrrigation = _groupedPlotData.NIrrigation;
                }

                if (_groupedPlotData.NGreenFertilizer.HasValue)
                {
                    updatingPlot.PlotDescription.NGreenFertilizer = _groupedPlotData.NGreenFertilizer;
                }

                if (_groupedPlotData.NFarmLaborMineralisation.HasValue)
                {
                    updatingPlot.PlotDescription.NFarmLaborMineralisation = _groupedPlotData.NFarmLaborMineralisation;
                }

                if (_groupedPlotData.NCropNeed.HasValue)
                {
                    updatingPlot.PlotDescription.NCropNeed = _groupedPlotData.NCropNeed;
                }

                if (!string.IsNullOrEmpty(_groupedPlotData.PlannedRotation))
                {
                    updatingPlot.PlotDescription.PlannedRotation = _groupedPlotData.PlannedRotation;
                }

                if (!string.IsNullOrEmpty(_groupedPlotData.SoilConservation))
                {
                    updatingPlot.PlotDescription.SoilConservation = _groupedPlotData.SoilConservation;
                }

                if (!string.IsNullOrEmpty(_groupedPlotData.PhytoPreventiveMeasure))
                {
                    updatingPlot.PlotDescription.PhytoPreventiveMeasure = _groupedPlotData.PhytoPreventiveMeasure;
                }

                if (_groupedPlotData.ProductionKindId.HasValue)
                {
                    updatingPlot.PlotDescription.ProductionKindId = _groupedPlotData.ProductionKindId;
                }

                if (_groupedPlotData.BloomingDate.HasValue)
                {
                    updatingPlot.PlotDescription.BloomingDate = _groupedPlotData.BloomingDate;
                }
            }
        }

        /// <summary>
        /// Runs only when the grouped PAC section names a PAC crop. Every plot gets a PAC section,
        /// the PAC crop is switched and reported, the other PAC values are copied, and each plot is
        /// checked. The loop does not stop at the first violation.
        /// </summary>
        private void UpdateGroupedPlotPACData()
        {
            if (_groupedPlotData.PlotPAC == null || !_groupedPlotData.PlotPAC.PACCropId.HasValue)
            {
                return;
            }

            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                if (updatingPlot.PlotPAC == null)
                {
                    updatingPlot.PlotPAC = new PlotPAC();
                }
            }

            List<Tuple<Common.Parcels.Plot.Plot, Guid?>> pacCropIds = new List<Tuple<Common.Parcels.Plot.Plot, Guid?>>(_updatingPlots.Count);
            // Each tuple holds the PAC crop id the plot had before, stored in newPACCropId, while
            // the plot already carries the grouped id.
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                Guid? newPACCropId = updatingPlot.PlotPAC.PACCropId;
                updatingPlot.PlotPAC.PACCropId = _groupedPlotData.PlotPAC.PACCropId;
                pacCropIds.Add(Tuple.Create(updatingPlot, newPACCropId));
            }

            InputPlotService.PACCropIdChanged(pacCropIds);

            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                UpdateGroupedPlotPACDataWithoutCrop(updatingPlot);
            }

            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                BusinessResult.Merge(new PlotRule().CheckPlot(updatingPlot, null, false));
            }
        }

        /// <summary>
        /// Copies each PAC value from the grouped section when it is not the type's default;
        /// otherwise the plot keeps its own. Organic farming, organic market and MAEC values follow
        /// their own rules.
        /// </summary>
        private void UpdateGroupedPlotPACDataWithoutCrop(Common.Parcels.Plot.Plot updatingPlot)
        {
            updatingPlot.PlotPAC.PACSpecificationId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.PACSpecificationId);
            updatingPlot.PlotPAC.InterplantingPACCrop1Id = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.InterplantingPACCrop1Id);
            updatingPlot.PlotPAC.InterplantingPACCrop2Id = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.InterplantingPACCrop2Id);
            updatingPlot.PlotPAC.InterplantingPACCrop3Id = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.InterplantingPACCrop3Id);
            updatingPlot.PlotPAC.PACAssociatedPlotSpecificationId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.PACAssociatedPlotSpecificationId);
            updatingPlot.PlotPAC.IsSeedDestination = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsSeedDestination);
            updatingPlot.PlotPAC.SeedDestination = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.SeedDestination);
            updatingPlot.PlotPAC.SIEBorderLength = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.SIEBorderLength);

            // When the organic farming flag is given and is false, involvement is forced to
            // Person. The grouped OrganicFarmingInvolve on the next step still overrides it when
            // it is set.
            if (_groupedPlotData.PlotPAC.IsOrganicFarmingManaged.HasValue)
            {
                updatingPlot.PlotPAC.IsOrganicFarmingManaged = _groupedPlotData.PlotPAC.IsOrganicFarmingManaged;
                IsOrganicFarmingManagedChanged(updatingPlot);
            }
            updatingPlot.PlotPAC.OrganicFarmingInvolve = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.OrganicFarmingInvolve);

            SetIsOrganicMarketManaged(updatingPlot, _groupedPlotData.PlotPAC.IsOrganicMarketManaged);

            updatingPlot.PlotPAC.IsAnnualCropsManaged = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsAnnualCropsManaged);
            updatingPlot.PlotPAC.IsGrassSystemMeasureTargetArea = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsGrassSystemMeasureTargetArea);

            if (!string.IsNullOrWhiteSpace(_groupedPlotData.PlotPAC.PRVCommitment))
            {
                updatingPlot.PlotPAC.PRVCommitment = _groupedPlotData.PlotPAC.PRVCommitment;
            }

            updatingPlot.PlotPAC.PPConversion = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.PPConversion);
            updatingPlot.PlotPAC.PPPlowing = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.PPPlowing);
            updatingPlot.PlotPAC.MandatoryReimplantation = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.MandatoryReimplantation);

            // The six MAEC values are copied as a group whenever MAEC1 is given, so an unset MAEC2
            // or MAEC3 clears the plot's value.
            if (!string.IsNullOrWhiteSpace(_groupedPlotData.PlotPAC.MAEC1))
            {
                updatingPlot.PlotPAC.MAEC1 = _groupedPlotData.PlotPAC.MAEC1;
                updatingPlot.PlotPAC.MAECTarget1 = _groupedPlotData.PlotPAC.MAECTarget1;
                updatingPlot.PlotPAC.MAEC2 = _groupedPlotData.PlotPAC.MAEC2;
                updatingPlot.PlotPAC.MAECTarget2 = _groupedPlotData.PlotPAC.MAECTarget2;
                updatingPlot.PlotPAC.MAEC3 = _groupedPlotData.PlotPAC.MAEC3;
                updatingPlot.PlotPAC.MAECTarget3 = _groupedPlotData.PlotPAC.MAECTarget3;
            }

            updatingPlot.PlotPAC.Agroforestry = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.Agroforestry);

            updatingPlot.PlotPAC.IAEKindId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IAEKindId);
            updatingPlot.PlotPAC.IsUnderCoverAllYearCultivated = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsUnderCoverAllYearCultivated);
            updatingPlot.PlotPAC.IsUnderCoverPartYearCultivated = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsUnderCoverPartYearCultivated);
            updatingPlot.PlotPAC.IsCertifiedSeed = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsCertifiedSeed);
            updatingPlot.PlotPAC.IsFarmerSeed = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsFarmerSeed);
            updatingPlot.PlotPAC.IsUnderForestCover = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsUnderForestCover);
            updatingPlot.PlotPAC.IsCropForDehydratation = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsCropForDehydratation);
            updatingPlot.PlotPAC.PloughingPeriodId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.PloughingPeriodId);
            updatingPlot.PlotPAC.InterplantingCoverId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.InterplantingCoverId);
            updatingPlot.PlotPAC.SecondaryPACCropId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.SecondaryPACCropId);
            updatingPlot.PlotPAC.OrchardPlantingDateId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.OrchardPlantingDateId);
            updatingPlot.PlotPAC.HempCultivationDestinationId = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.HempCultivationDestinationId);
            updatingPlot.PlotPAC.IsDeclaredAsIAE = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.IsDeclaredAsIAE);
            updatingPlot.PlotPAC.NonUseOfPhyto = AffectGroupedValueIfNotDefautValue(_groupedPlotData.PlotPAC, updatingPlot.PlotPAC, item => item.NonUseOfPhyto);
        }

        /// <summary>
        /// Returns the grouped value unless it equals default of T, in which case the plot's value
        /// is returned. Default means null for nullable members, false for bool and zero for
        /// numbers, so a grouped false or 0 cannot overwrite a plot's value.
        /// </summary>
        private static T AffectGroupedValueIfNotDefautValue<T>(Common.Parcels.Plot.PlotPAC groupedPlotPAC, Common.Parcels.Plot.PlotPAC updatingPlotPAC, Func<Common.Parcels.Plot.PlotPAC, T> func)
        {
            T value = func(groupedPlotPAC);
            if (!value.Equals(default(T)))
            {
                return func(groupedPlotPAC);
            }
            return func(updatingPlotPAC);
        }

        /// <summary>
        /// Optionally empties each plot's specification list, then adds each grouped specification
        /// whose SpecificationId the plot lacks. The same specification instances are added to
        /// every plot's list.
        /// </summary>
        private void UpdateGroupedPlotSpecification()
        {
            foreach (List<Common.Parcels.Plot.PlotSpecification> plotSpecifications in _updatingPlots.Select(item => item.PlotSpecifications))
            {
                if (_groupedPlotData.IsSpecificationDeleted)
                {
                    plotSpecifications.Clear();
                }

                foreach (Common.Parcels.Plot.PlotSpecification newSpecification in _groupedPlotData.Specifications)
                {
                    if (!plotSpecifications.Any(x => x.SpecificationId == newSpecification.SpecificationId))
                    {
                        plotSpecifications.Add(newSpecification);
                    }
                }
            }
        }

        /// <summary>
        /// None stands for "not given", so selected plots keep their own reduction values in that
        /// case.
        /// </summary>
        private void UpdateGroupedPlotZNT()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                if (_groupedPlotData.ZntReductionAqua != ZNTReductionAqua.None)
                {
                    updatingPlot.PlotSurfaces.ZntReductionAqua = _groupedPlotData.ZntReductionAqua;
                }
                if (_groupedPlotData.ZntReductionResident != ZNTReductionResident.None)
                {
                    updatingPlot.PlotSurfaces.ZntReductionResident = _groupedPlotData.ZntReductionResident;
                }
            }
        }

        /// <summary>
        /// Linked plots take both reductions as given, None included.
        /// </summary>
        private void UpdateLinkedPlotZNT()
        {
            foreach (Common.Parcels.Plot.Plot linkedPlot in _linkedPlots)
            {
                linkedPlot.PlotSurfaces.ZntReductionAqua = _groupedPlotData.ZntReductionAqua;
                linkedPlot.PlotSurfaces.ZntReductionResident = _groupedPlotData.ZntReductionResident;
            }
        }

        /// <summary>
        /// Only an explicit false with another involvement changes the value, and the involvement
        /// becomes Person.
        /// </summary>
        private static void IsOrganicFarmingManagedChanged(Common.Parcels.Plot.Plot updatingPlot)
        {
            if (updatingPlot.PlotPAC.IsOrganicFarmingManaged.HasValue)
            {
                if (!updatingPlot.PlotPAC.IsOrganicFarmingManaged.Value && updatingPlot.PlotPAC.OrganicFarmingInvolve != OrganicFarmingInvolve.Person)
                {
                    updatingPlot.PlotPAC.OrganicFarmingInvolve = OrganicFarmingInvolve.Person;
                }
            }
        }

        /// <summary>
        /// The organic market flag is applied only when given and only to plots that have an
        /// organic agriculture conduct.
        /// </summary>
        private static void SetIsOrganicMarketManaged(Common.Parcels.Plot.Plot updatingPlot, bool? isOrganicMarketManaged)
        {
            if (!isOrganicMarketManaged.HasValue)
            {
                return;
            }

            if (updatingPlot.PlotDescription.OrganicAgricultureConductId.HasValue)
            {
                updatingPlot.PlotPAC.IsOrganicMarketManaged = isOrganicMarketManaged;
            }
        }

        /// <summary>
        /// Copies set Mileos values to every plot, creating the section when it is missing, and
        /// checks each plot. It stops at the first violation. The grouped data must carry a
        /// PlotMileos section.
        /// </summary>
        private void UpdateGroupedPlotMileosData()
        {
            foreach (Common.Parcels.Plot.Plot updatingPlot in _updatingPlots)
            {
                if (updatingPlot.PlotMileos == null)
                {
                    updatingPlot.PlotMileos = new PlotMileos();
                }

                if (_groupedPlotData.PlotMileos.WeatherStationConstructor.IsNotNullOrEmpty())
                {
                    updatingPlot.PlotMileos.WeatherStationConstructor = _groupedPlotData.PlotMileos.WeatherStationConstructor;
                }

                if (_groupedPlotData.PlotMileos.StationConstructorCode.IsNotNullOrEmpty())
                {
                    updatingPlot.PlotMileos.StationConstructorCode = _groupedPlotData.PlotMileos.StationConstructorCode;
                }

                if (_groupedPlotData.PlotMileos.Raising30PercentDate.HasValue)
                {
                    updatingPlot.PlotMileos.Raising30PercentDate = _groupedPlotData.PlotMileos.Raising30PercentDate;
                }

                if (_groupedPlotData.PlotMileos.ActiveGrowthDate.HasValue)
                {
                    updatingPlot.PlotMileos.ActiveGrowthDate = _groupedPlotData.PlotMileos.ActiveGrowthDate;
                }

                if (_groupedPlotData.PlotMileos.StabilizedGrowthDate.HasValue)
                {
                    updatingPlot.PlotMileos.StabilizedGrowthDate = _groupedPlotData.PlotMileos.StabilizedGrowthDate;
                }

                if (_groupedPlotData.PlotMileos.HaulmSenescenceDate.HasValue)
                {
                    updatingPlot.PlotMileos.HaulmSenescenceDate = _groupedPlotData.PlotMileos.HaulmSenescenceDate;
                }

                if (_groupedPlotData.PlotMileos.HaulmStrippingDate.HasValue)
                {
                    updatingPlot.PlotMileos.HaulmStrippingDate = _groupedPlotData.PlotMileos.HaulmStrippingDate;
                }

                if (_groupedPlotData.PlotMileos.ObservationDate.HasValue)
                {
                    updatingPlot.PlotMileos.ObservationDate = _groupedPlotData.PlotMileos.ObservationDate;
                }

                if (_groupedPlotData.PlotMileos.MileosTechnicianId.HasValue)
                {
                    updatingPlot.PlotMileos.MileosTechnicianId = _groupedPlotData.PlotMileos.MileosTechnicianId;
                }

                BusinessResult.Merge(new PlotRule().CheckPlot(updatingPlot, null, false));
                if (BusinessResult.HasViolations())
                {
                    return;
                }
            }
        }
        #endregion Update data
    }
}
