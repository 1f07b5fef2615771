/*
 * Merges plots sent from a smartphone sync into the stored copies of the same plots and collects
 * the result in ResultPlots. Execute first calls InitializeData, whose loaders each run only while
 * the shared BusinessResult Br is still successful. Together they load the stored plots and fill
 * lookup dictionaries: crops, varieties, PAC crops, operations, harvest years with their default
 * dates, plot images, previous plots, main plots and the earliest attached plot per main plot. For
 * each incoming plot with a known harvest year and a stored match, its description, surfaces,
 * geolocation and cycle dates are copied onto the stored plot. For main, secondary and
 * previous-undersown plots the crop and then the variety are reconciled, and a crop change resets
 * and recomputes dates, yields, destination and PAC data from those dictionaries. Incoming plots
 * with an unknown harvest year or no stored match are appended unchanged, and callers read
 * ResultPlots and Br after Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Data;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Progiciel.ServiceModel;
using static Lanlavik.PV.Common.ConsistencyRule;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Sync
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// Holds its inputs, lookup caches and output list as properties. The constructor only stores
    /// inputs, and a single Execute call loads everything and fills ResultPlots.
    /// </summary>
    public class SyncSmartPhonePlotMerger
    {
        #region Properties

        /// <summary>
        /// Every load merges its own BusinessResult into Br. Once Br is no longer successful, each
        /// later loader returns at once and Execute stops before any merging.
        /// </summary>
        public BusinessResult Br { get; set; }
        /// <summary>
        /// Used to load the stored versions of the incoming plots, the main plots of attached
        /// plots, and the plots attached to each main plot.
        /// </summary>
        public PlotDalService PlotDal { get; private set; }
        public LoadListService ListService { get; private set; }

        /// <summary>
        /// Liste des parcelles à synchroniser
        /// </summary>
        public List<Plot> Plots { get; set; }
        /// <summary>
        /// Filled by LoadPcPlots with the stored plots whose ids match the incoming ones. Execute
        /// edits these objects in place and then appends the plots to create, so afterwards the
        /// list is the merged output. Stays null when loading is skipped because Br already failed.
        /// </summary>
        public List<Plot> ResultPlots { get; private set; }

        /// <summary>
        /// Liste des cultures
        /// </summary>
        public Dictionary<Guid, LookupCrop> Crops { get; private set; }

        /// <summary>
        /// liste des variétés
        /// </summary>
        public Dictionary<Guid, LookupVariety> Varieties { get; private set; }

        /// <summary>
        /// Liste des cultures PAC
        /// </summary>
        public Dictionary<Guid, LookupPACCrop> PACCrops { get; private set; }

        /// <summary>
        /// Liste des nomemclatures des actions réalisées sur les parcelles à synchroniser
        /// </summary>
        public Dictionary<Guid, LookupOperation> Operations { get; private set; }

        /// <summary>
        /// Liste des années culturales
        /// </summary>
        public Dictionary<Guid, LookupHarvestYear> HarvestYears { get; private set; }

        /// <summary>
        /// Liste des dates par défaut des cultures pour les années culturales
        /// </summary>
        public Dictionary<Guid, CropDefaultDates> DefaultDates { get; set; }
        /// <summary>
        /// Images of the Plot concept, searched by IdResource in GetCropImageId when a crop is
        /// cleared and the plot falls back to its kind's icon.
        /// </summary>
        public ImageCollection PlotImages { get; private set; }

        /// <summary>
        /// liste des parcelles pour l'attribut 'PlotDescription.PreviousPlotId'
        /// </summary>
        public Dictionary<Guid, LookupPlot> PreviousPlots { get; private set; }

        /// <summary>
        /// Liste des nomemclatures des parcelles principales
        /// </summary>
        public Dictionary<Guid, Plot> MainPlots { get; private set; }

        /// <summary>
        /// Dictionnaire contenant les parcelles récoltées ou non qui ont la plus petite date de 
        /// comparaison à la date sélectionnée comme parcelle d'origine associé à l'id de la parcelle.
        /// </summary>
        public Dictionary<Guid, Plot> OtherAttachedPlots { get; private set; }

        /// <summary>
        /// Dictionaire contenant les unitées de conversions
        /// </summary>
        public Dictionary<Guid, decimal> UnitConversions { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Loads nothing here; all data is fetched by Execute. The unit conversion table is later
        /// passed to ConvertToReferenceUnit to compare and convert crop default yields.
        /// </summary>
        public SyncSmartPhonePlotMerger(List<Plot> plots, Dictionary<Guid, decimal> unitConversions)
        {
            // A fresh result starts successful, which lets the first loader in InitializeData run.
            this.Br = new BusinessResult();
            PlotDal = new PlotDalService();
            ListService = new LoadListService();
            this.Plots = plots;
            UnitConversions = unitConversions;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Exécute l'action d'importation des parcelles provenant de SmartPhone
        /// </summary>
        public void Execute()
        {
            // Fills ResultPlots and every lookup dictionary. The loaders stop at the first failure
            // recorded in Br.
            InitializeData();

            // After a failed load ResultPlots or some dictionaries may be null, so nothing is
            // merged and the caller sees the failure in Br.
            if (!Br.IsSuccess)
            {
                return;
            }

            // Plots whose harvest year is not among the loaded harvest years are never merged;
            // they go straight to the list of plots to create, as sent.
            List<Plot> plotsToCreate = Plots.Where(item => !HarvestYears.ContainsKey(item.PlotDescription.HarvestYearId)).ToList();

            // Plots are processed in ascending numeric order of their kind id. This matters
            // because the previous-undersown date code reads sibling plots in ResultPlots that
            // share the same main plot id, and siblings with lower kind ids have then already been
            // merged.
            foreach (Plot plot in Plots.Where(item => HarvestYears.ContainsKey(item.PlotDescription.HarvestYearId)).OrderBy(item => item.PlotCrop.PVPlotKindId))
            {
                // Matching is by Id only. An incoming plot with no stored counterpart is treated
                // as new.
                Plot resultPlot = ResultPlots.FirstOrDefault(item => item.Id == plot.Id);

                if (resultPlot != null)
                {
                    // The conditions short-circuit from left to right. The crop is merged only
                    // when SetPlotData accepted the plot and the plot is a main, secondary or
                    // previous-undersown plot. The variety is merged only when ExecuteCrop returns
                    // true, meaning the source crop was unchanged, absent or found in Crops.
                    if (SetPlotData(resultPlot, plot) && (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot || plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.SecondaryPlot || plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.PreviousUndersownPlot) && ExecuteCrop(resultPlot, plot))
                    {
                        ExecuteVariety(resultPlot, plot);
                    }
                }
                else
                {
                    plotsToCreate.Add(plot);
                }
            }

            // New plots are appended only after the loop, so the sibling searches over ResultPlots
            // during the merge see stored plots only.
            ResultPlots.AddRange(plotsToCreate);
        }

        /// <summary>
        /// Copies the fields owned by the smartphone from srcPlot onto destPlot. It returns false
        /// and stops copying right after the previous-plot check when the source names a previous
        /// plot not found in PreviousPlots. Otherwise it copies everything and returns true.
        /// </summary>
        private bool SetPlotData(Plot destPlot, Plot srcPlot)
        {
            bool isSowingDateAuthorized = true;

            // Assigned before the check below, so a rejected plot still carries the source's
            // previous plot id.
            destPlot.PlotDescription.PreviousPlotId = srcPlot.PlotDescription.PreviousPlotId;

            // A null previous plot id is accepted. A non-null id must have been returned by
            // LoadPreviousPlots, which looked up exactly the ids named by the incoming plots.
            if (srcPlot.PlotDescription.PreviousPlotId != null && !PreviousPlots.ContainsKey((Guid)srcPlot.PlotDescription.PreviousPlotId))
            {
                return false;
            }

            destPlot.PlotDescription.SoilKindId = srcPlot.PlotDescription.SoilKindId;
            destPlot.PlotSurfaces.PlanSurface = srcPlot.PlotSurfaces.PlanSurface;
            destPlot.PlotSurfaces.Surface = srcPlot.PlotSurfaces.Surface;

            //Les parcelles synchronisées depuis le SmartPhone ont de base toutes les surfaces d'épandage à null. Nous
            //avons besoin de prendre les valeurs de l'éditeur pour initialiser ces valeurs dans la parcelle destination.
            foreach (PlotSPESpreadingSurface pcSurface in destPlot.PlotSurfaces.PlotSPESpreadingSurfaces)
            {
                // Source and destination spreading surfaces are paired by SPEKindId. A destination
                // entry with no source counterpart keeps its value, and a source entry with no
                // destination entry is not added.
                PlotSPESpreadingSurface srcPcSurface = srcPlot.PlotSurfaces.PlotSPESpreadingSurfaces.FirstOrDefault(item => item.SPEKindId == pcSurface.SPEKindId);

                if (srcPcSurface != null)
                {
                    pcSurface.SpreadingSurface = srcPcSurface.SpreadingSurface;
                }
            }

            foreach (PlotZNTSpreadingSurface pcSurface in destPlot.PlotSurfaces.PlotZNTSpreadingSurfaces)
            {
                // Same pairing as above, keyed by ZNTKindId for the ZNT spreading surfaces.
                PlotZNTSpreadingSurface srcPcSurface = srcPlot.PlotSurfaces.PlotZNTSpreadingSurfaces.FirstOrDefault(item => item.ZNTKindId == pcSurface.ZNTKindId);

                if (srcPcSurface != null)
                {
                    pcSurface.SpreadingSurface = srcPcSurface.SpreadingSurface;
                }
            }

            // OAD and Mileos data, farming practice and organic conduct are merged only for main
            // and secondary plots. Other kinds keep their stored values.
            if (destPlot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot || destPlot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.SecondaryPlot)
            {
                MergeOAD(destPlot, srcPlot);
                destPlot.PlotDescription.FarmingPracticeId = srcPlot.PlotDescription.FarmingPracticeId;
                // Derived rather than copied: it is true only when the merged practice equals
                // FarmingPractice.Plowing, so a null practice gives false.
                destPlot.PlotDescription.IsPlowing = destPlot.PlotDescription.FarmingPracticeId != null && destPlot.PlotDescription.FarmingPracticeId == FarmingPractice.Plowing;
                MergeOrganicAgricultureConduct(destPlot, srcPlot);
            }

            destPlot.GeolocationPoint.X = srcPlot.GeolocationPoint.X;
            destPlot.GeolocationPoint.Y = srcPlot.GeolocationPoint.Y;
            destPlot.PlotDescription.RegionLevel2Code = srcPlot.PlotDescription.RegionLevel2Code;
            destPlot.TracabilityClose = srcPlot.TracabilityClose;
            // Taken through a null-conditional, so when the source has no crop cycle the
            // destination start date becomes null.
            destPlot.CropCycle.StartDate = srcPlot.CropCycle?.StartDate;

            // The end date only moves later. For example, a stored end of 1 June and a source end
            // of 1 May keeps 1 June. A null stored end is compared as DateTime.MinValue, so any
            // source date replaces it, and a null source end leaves the stored value unchanged.
            if (srcPlot.CropCycle?.EndDate > (destPlot.CropCycle.EndDate ?? DateTime.MinValue))
            {
                destPlot.CropCycle.EndDate = srcPlot.CropCycle.EndDate;
            }

            // Still true at this point; only the previous-plot check above returns false.
            return isSowingDateAuthorized;
        }

        /// <summary>
        /// Copies the organic agriculture conduct. When the conduct ends up null and PAC data
        /// exists, the organic-market flag is switched off as well.
        /// </summary>
        private static void MergeOrganicAgricultureConduct(Plot destPlot, Plot srcPlot)
        {
            destPlot.PlotDescription.OrganicAgricultureConductId = srcPlot.PlotDescription.OrganicAgricultureConductId;

            if (destPlot.PlotDescription.OrganicAgricultureConductId == null && destPlot.PlotPAC != null)
            {
                destPlot.PlotPAC.IsOrganicMarketManaged = false;
            }
        }

        /// <summary>
        /// Takes the three Mileos OAD kinds from the source and keeps every other OAD kind already
        /// on the destination. For example, a destination with Mileos and another kind, merged with
        /// a source holding MileosLight, ends with the other kind plus MileosLight.
        /// </summary>
        private static void MergeOAD(Plot destPlot, Plot srcPlot)
        {
            if (destPlot.PlotDescription.OADPhytoKindIds != null)
            {
                destPlot.PlotDescription.OADPhytoKindIds.Remove((Int32)OADPhytoKinds.Mileos);
                destPlot.PlotDescription.OADPhytoKindIds.Remove((Int32)OADPhytoKinds.MileosLight);
                destPlot.PlotDescription.OADPhytoKindIds.Remove((Int32)OADPhytoKinds.MileosNDV);
            }

            if (srcPlot.PlotDescription.OADPhytoKindIds != null)
            {
                // Only the Mileos-family ids of the source are kept here; other source OAD kinds
                // are not copied onto the destination.
                IEnumerable<Int32> mileosKindIds = srcPlot.PlotDescription.OADPhytoKindIds.Where(item => item == (Int32)OADPhytoKinds.Mileos || item == (Int32)OADPhytoKinds.MileosLight || item == (Int32)OADPhytoKinds.MileosNDV);

                if (mileosKindIds.Any())
                {
                    // The destination list is created only when there is at least one Mileos id to
                    // add, so a null list stays null otherwise.
                    if (destPlot.PlotDescription.OADPhytoKindIds == null)
                    {
                        destPlot.PlotDescription.OADPhytoKindIds = new List<Int32>();
                    }
                    destPlot.PlotDescription.OADPhytoKindIds.AddRange(mileosKindIds);
                }
            }

            // Copies the stored MileosPlotId into the incoming Mileos object before adopting it,
            // so the link to the stored Mileos plot is kept.
            if (srcPlot.PlotMileos != null && destPlot.PlotMileos != null)
            {
                srcPlot.PlotMileos.MileosPlotId = destPlot.PlotMileos.MileosPlotId;
            }
            // The destination takes the source's Mileos object as is, including null when the
            // source has none.
            destPlot.PlotMileos = srcPlot.PlotMileos;

            // Latitude and longitude in the description are copied only on this main/secondary
            // path, separately from GeolocationPoint, which is copied for every kind.
            destPlot.PlotDescription.Longitude = srcPlot.PlotDescription.Longitude;
            destPlot.PlotDescription.Latitude = srcPlot.PlotDescription.Latitude;
        }

        /// <summary>
        /// Compares crop ids through GuidHelper.IsEqual. When they differ and the source crop id is
        /// not in Crops, the raw id is copied without any reset and false is returned, which skips
        /// the variety merge in Execute. A known crop or a null source crop goes through
        /// ChangeCrop.
        /// </summary>
        private bool ExecuteCrop(Plot destPlot, Plot srcPlot)
        {
            bool isSowingDateAuthorized = true;

            if (!Lanlavik.GuidHelper.IsEqual(destPlot.PlotCrop.CropId, srcPlot.PlotCrop.CropId))
            {
                if (srcPlot.PlotCrop.CropId.HasValue && !Crops.ContainsKey(srcPlot.PlotCrop.CropId.Value))
                {
                    destPlot.PlotCrop.CropId = srcPlot.PlotCrop.CropId;
                    isSowingDateAuthorized = false;
                }
                else
                {
                    ChangeCrop(destPlot, srcPlot);
                }
            }

            // Runs even when the crop did not change, so the Mileos block always matches the
            // current OAD kinds, plot kind and crop species.
            InitMileos(destPlot);

            return isSowingDateAuthorized;
        }

        /// <summary>
        /// Adds or drops the Mileos block depending on PlotRule.IsOADMileosEnabled. When the plot
        /// has no crop, or its crop is not in Crops, crop stays null and a null botanical species
        /// code is passed.
        /// </summary>
        private void InitMileos(Plot dst)
        {
            // Test pour les parcelles principales et secondaires de le configuration Mileos
            Crops.TryGetValue(dst.PlotCrop.CropId.GetValueOrDefault(), out LookupCrop crop);
            if (PlotRule.IsOADMileosEnabled(dst.PlotDescription.OADPhytoKindIds, (PVPlotKinds)dst.PlotCrop.PVPlotKindId, crop?.BotanicalSpeciesCode))
            {
                // An existing Mileos block is kept with its data; a new empty one is created only
                // when none exists.
                if (dst.PlotMileos == null)
                {
                    dst.PlotMileos = new PlotMileos();
                }
            }
            else if (dst.PlotMileos != null)
            {
                dst.PlotMileos = null;
            }
        }

        /// <summary>
        /// Mirrors ExecuteCrop for the variety. An unknown non-null variety id is copied raw. A
        /// known or null id goes through ChangeVariety, which can also set the PAC specification.
        /// </summary>
        private void ExecuteVariety(Plot destPlot, Plot srcPlot)
        {
            if (!Lanlavik.GuidHelper.IsEqual(destPlot.PlotCrop.VarietyId, srcPlot.PlotCrop.VarietyId))
            {
                if (srcPlot.PlotCrop.VarietyId.HasValue && !Varieties.ContainsKey(srcPlot.PlotCrop.VarietyId.Value))
                {
                    destPlot.PlotCrop.VarietyId = srcPlot.PlotCrop.VarietyId;
                }
                else
                {
                    ChangeVariety(destPlot, srcPlot.PlotCrop.VarietyId);
                }
            }
        }

        /// <summary>
        /// The call order matters. LoadPcPlots comes first because the crop, PAC crop and operation
        /// loaders read ResultPlots. LoadCrops comes before LoadPACCrops because PAC crop ids are
        /// read from the loaded crops. LoadHarvestYears also builds DefaultDates, which the date
        /// code needs.
        /// </summary>
        private void InitializeData()
        {
            LoadPcPlots();
            LoadCrops();
            LoadVarieties();
            LoadPACCrops();
            LoadOperations();
            LoadHarvestYears();
            LoadImages();
            LoadPreviousPlots();
            LoadMainPlots();
            LoadOtherAttachedPlots();
        }

        private void LoadPcPlots()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            BusinessResult brLoadPlots = new BusinessResult();

            // Stored plots are requested by the ids of all incoming plots, with yields converted
            // to the reference unit. This is the unit in which ResetYields and
            // InitilizePlotCropYields express crop defaults before comparing or assigning them.
            PlotFilter plotFilter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Detail,
                Ids = new HashSet<Guid>(Plots.Select(item => item.Id).ToList()),
                RespectThreshold = false,
                UnitConversionMode = UnitConversionMode.ToReferenceUnit
            };

            // Requests the parts the merge reads or writes: description, crop, surfaces, PAC data,
            // geolocation point and Mileos data.
            PlotInfoLevels plotInfoLevels = PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotSurface | PlotInfoLevels.PlotPAC | PlotInfoLevels.GeolocationPoint | PlotInfoLevels.Mileos;

            // Loaded into a separate result that is then merged into Br, so a failure here blocks
            // every later loader.
            ResultPlots = PlotDal.LoadPlots(plotFilter, plotInfoLevels, brLoadPlots);

            Br.Merge(brLoadPlots);
        }

        private void LoadCrops()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // Crop ids come from both incoming and stored plots. ChangeCrop can then find the
            // stored plot's old crop and the incoming new crop in the same dictionary.
            HashSet<Guid> cropsIds = new HashSet<Guid>(Plots.Where(plot => plot.PlotCrop.CropId.HasValue).Select(plot => plot.PlotCrop.CropId.Value));
            foreach (Guid cropId in ResultPlots.Where(plot => plot.PlotCrop.CropId.HasValue).Select(plot => plot.PlotCrop.CropId.Value))
            {
                cropsIds.Add(cropId);
            }

            // With no crop ids at all, Crops becomes an empty dictionary and no service call is
            // made, so later lookups still work.
            if (cropsIds.Count == 0)
            {
                Crops = new Dictionary<Guid, LookupCrop>();
                return;
            }

            LookupCropFilter lookupCropFilter = new LookupCropFilter();
            lookupCropFilter.LoadingLevel = LoadingLevel.Detail;
            lookupCropFilter.IdsToLoad = cropsIds;
            lookupCropFilter.DataKinds = DataKinds.None;
            lookupCropFilter.CropInfoLevels = LookupCropInfoLevels.Crop;

            BusinessResult brLoadCrops;
            LookupCropCollection lookupCrops = ListService.LoadCrops(lookupCropFilter, null, out brLoadCrops);
            Br.Merge(brLoadCrops);
            
            // On failure Crops stays unset. Br is now unsuccessful, so the remaining loaders
            // return and Execute stops.
            if (brLoadCrops.IsSuccess)
            {
                Crops = lookupCrops.ToDictionary(item => item.Id);
            }
        }

        private void LoadVarieties()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // Only the incoming plots' varieties are needed, because ExecuteVariety and
            // ChangeVariety look up only the source variety.
            HashSet<Guid> varietyIds = new HashSet<Guid>(Plots.Where(plot => plot.PlotCrop.VarietyId.HasValue).Select(plot => plot.PlotCrop.VarietyId.Value));

            if (varietyIds.Count == 0)
            {
                Varieties = new Dictionary<Guid, LookupVariety>();
                return;
            }

            LookupVarietyFilter lookupVarietyFilter = new LookupVarietyFilter();
            lookupVarietyFilter.LoadingLevel = LoadingLevel.Detail;
            lookupVarietyFilter.IdsToLoad = varietyIds;
            lookupVarietyFilter.DataKinds = DataKinds.None;
            lookupVarietyFilter.VarietyInfoLevel = VarietyInfoLevels.Variety;

            BusinessResult brLoadVariety;
            LookupVarietyCollection lookupVarieties = ListService.LoadVarieties(lookupVarietyFilter, out brLoadVariety);
            Br.Merge(brLoadVariety);

            if (brLoadVariety.IsSuccess)
            {
                Varieties = lookupVarieties.ToDictionary(item => item.Id);
            }
        }

        private void LoadPACCrops()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // PAC crop ids are gathered from every loaded crop (old and new) and from the stored
            // plots' PAC data. ChangePACCrop and ChangeVariety index PACCrops by such ids.
            HashSet<Guid> pacCropsIds = new HashSet<Guid>(Crops.Values.Where(item => item.PACCropId.HasValue).Select(item => item.PACCropId.Value));
            foreach (PlotPAC plotPAC in ResultPlots.Select(item => item.PlotPAC))
            {
                // Stored plots without PAC data are skipped.
                if (plotPAC != null)
                {
                    if (plotPAC.PACCropId.HasValue)
                    {
                        pacCropsIds.Add(plotPAC.PACCropId.Value);
                    }
                }
            }

            if (pacCropsIds.Count == 0)
            {
                PACCrops = new Dictionary<Guid, LookupPACCrop>();
                return;
            }

            LookupPACCropFilter lookupPACCropFilter = new LookupPACCropFilter();

            lookupPACCropFilter.LoadingLevel = LoadingLevel.Detail;
            lookupPACCropFilter.IdsToLoad = pacCropsIds;

            BusinessResult brLoadPACCrops;
            LookupPACCropCollection lookupPACCrops = ListService.LoadPACCrops(lookupPACCropFilter, out brLoadPACCrops);

            Br.Merge(brLoadPACCrops);

            if (brLoadPACCrops.IsSuccess)
            {
                PACCrops = lookupPACCrops.ToDictionary(item => item.Id);
            }
        }

        private void LoadOperations()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // Operation ids are gathered from the actions of every stored plot. A duplicate id
            // appears only once because of the set.
            HashSet<Guid> operationsIds = new HashSet<Guid>(ResultPlots.SelectMany(item => item.Actions).Select(item => item.ActionDescription.OperationId));

            if (operationsIds.Count == 0)
            {
                Operations = new Dictionary<Guid, LookupOperation>();
                return;
            }

            LookupOperationFilter lookupOperationsFilter = new LookupOperationFilter();

            lookupOperationsFilter.LoadingLevel = LoadingLevel.Detail;
            lookupOperationsFilter.IdsToLoad = operationsIds;
            lookupOperationsFilter.DataKinds = DataKinds.None;
            lookupOperationsFilter.OperationInfoLevels = OperationInfoLevels.Operation;

            BusinessResult brLoadOperation;
            LookupOperationCollection lookupOperations = ListService.LoadOperations(lookupOperationsFilter, out brLoadOperation);

            Br.Merge(brLoadOperation);

            if (brLoadOperation.IsSuccess)
            {
                Operations = lookupOperations.ToDictionary(item => item.Id);
            }
        }

        private void LoadHarvestYears()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            LookupHarvestYearFilter harvestYearFilter = new LookupHarvestYearFilter();

            // No id filter is set, so every harvest year is loaded. Execute relies on this
            // dictionary to decide between merging a plot and creating it.
            harvestYearFilter.LoadingLevel = LoadingLevel.Lookup;
            harvestYearFilter.DataKinds = DataKinds.None;

            BusinessResult brLoadHarvestYears;
            LookupHarvestYearCollection lookupHarvestYears = ListService.LoadHarvestYears(harvestYearFilter, out brLoadHarvestYears);

            Br.Merge(brLoadHarvestYears);

            if (brLoadHarvestYears.IsSuccess)
            {
                HarvestYears = lookupHarvestYears.ToDictionary(item => item.Id);
            }
            else
            {
                // Without harvest years DefaultDates is not built.
                return;
            }

            PlotRule plotRule = new PlotRule();
            // Default crop dates depend on the country of the installed licence.
            string country = ServiceContext.Current.InstalledLicence.Country;

            DefaultDates = new Dictionary<Guid, CropDefaultDates>();
            // One entry per harvest year, keyed by harvest year id. The date code indexes both
            // HarvestYears and DefaultDates by the plot's HarvestYearId.
            foreach (var harvestYear in lookupHarvestYears)
            {
                DefaultDates.Add(harvestYear.Id, plotRule.GetCropDefaultDates(harvestYear.YearId, country));
            }
        }

        private void LoadImages()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            BusinessResult brLoadImages;

            ImageLibraryService imageService = new ImageLibraryService();
            // Loaded once for all plots and searched by resource id in GetCropImageId.
            PlotImages = imageService.LoadImagesByConcept(Concept.Plot, out brLoadImages);

            Br.Merge(brLoadImages);
        }

        /// <summary>
        /// lecture des noms de parcelles pour l'attribut PlotDescription.PreviousPlotId
        /// </summary>
        private void LoadPreviousPlots()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // Only the previous plots named by incoming plots are loaded. SetPlotData rejects a
            // plot whose previous plot id is missing from the result.
            HashSet<Guid> previousPlotIds = new HashSet<Guid>(Plots.Where(item => item.PlotDescription.PreviousPlotId.HasValue).Select(item => item.PlotDescription.PreviousPlotId.Value));

            if (previousPlotIds.Count == 0)
            {
                PreviousPlots = new Dictionary<Guid, LookupPlot>();
                return;
            }

            LoadParcelsService service = new LoadParcelsService();
            LookupPlotFilter plotFilter = new LookupPlotFilter();

            plotFilter.LoadingLevel = LoadingLevel.Lookup;
            plotFilter.IdsToLoad = previousPlotIds;
            plotFilter.DataKinds = DataKinds.None;
            plotFilter.PlotInfoLevels = LookupPlotInfoLevels.CropPlot;
            plotFilter.RespectThreshold = false;

            BusinessResult brLoadPreviousPlot;
            LookupPlotCollection lookupPlots = service.LoadPlots(plotFilter, out brLoadPreviousPlot);

            Br.Merge(brLoadPreviousPlot);

            if (brLoadPreviousPlot.IsSuccess)
            {
                // Keyed by PlotId, which is the value SetPlotData checks against PreviousPlotId.
                PreviousPlots = lookupPlots.ToDictionary(item => item.PlotId);
            }
        }

        /// <summary>
        /// Lecture des parcelles principales correspondant aux parcelles secondaires
        /// </summary>
        private void LoadMainPlots()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            BusinessResult brLoadMainPlots = new BusinessResult();

            // A plot whose MainPlotId differs from its own Id is attached to another plot. Those
            // main plots are loaded with description and crop only, so the secondary-plot date
            // code can start from the main plot's sowing date.
            HashSet<Guid> mainPlotsIds = new HashSet<Guid>(Plots.Where(item => item.PlotCrop.MainPlotId != item.Id).Select(item => item.PlotCrop.MainPlotId));

            // With no attached plots there is nothing to load, and an empty dictionary keeps the
            // later ContainsKey checks valid.
            if (mainPlotsIds.Count == 0)
            {
                MainPlots = new Dictionary<Guid, Plot>();
                return;
            }

            //Chargement des éléments de base du secondaire à synchroniser
            PlotFilter plotFilter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Detail,
                Ids = mainPlotsIds,
                RespectThreshold = false,
                UnitConversionMode = UnitConversionMode.ToReferenceUnit
            };
            PlotInfoLevels plotInfoLevels = PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop;

            PlotCollection mainPlots = PlotDal.LoadPlots(plotFilter, plotInfoLevels, brLoadMainPlots);

            Br.Merge(brLoadMainPlots);

            if (brLoadMainPlots.IsSuccess)
            {
                MainPlots = mainPlots.ToDictionary(item => item.Id);
            }
        }

        private void LoadOtherAttachedPlots()
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // Asks, for every MainPlotId referenced by the incoming plots, which plot ids are
            // attached to it. The answer maps each main plot id to a set of plot ids.
            BusinessResult<Dictionary<Guid, HashSet<Guid>>> brGetAttachedPlots = PlotDalService.GetAttachedPlots(new HashSet<Guid>(Plots.Select(item => item.PlotCrop.MainPlotId)), null);
            Br.Merge(brGetAttachedPlots);

            // Checked again because the attached-plot query above was just merged into Br.
            if (!Br.IsSuccess)
            {
                return;
            }

            BusinessResult brloadAttachedPlot = new BusinessResult();
            List<Guid> attachedPlotIds = new List<Guid>();
            foreach (KeyValuePair<Guid, HashSet<Guid>> keyValuePair in brGetAttachedPlots.Value)
            {
                attachedPlotIds.AddRange(keyValuePair.Value);
            }

            // When no main plot has attached plots, the dictionary is empty and no plot load is
            // made.
            if (attachedPlotIds.Count == 0)
            {
                OtherAttachedPlots = new Dictionary<Guid, Plot>();
                return;
            }

            PlotFilter plotFilter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.Detail,
                Ids = new HashSet<Guid>(attachedPlotIds),
                RespectThreshold = false,
                UnitConversionMode = UnitConversionMode.ToReferenceUnit
            };
            // Only description and crop are needed, since only MainPlotId, Id and the sowing dates
            // are read from these plots.
            PlotInfoLevels plotInfoLevels = PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop;

            PlotCollection plots = PlotDal.LoadPlots(plotFilter, plotInfoLevels, brloadAttachedPlot);

            Br.Merge(brloadAttachedPlot);

            if (brloadAttachedPlot.IsSuccess)
            {
                // For each main plot id, keeps the attached plot other than the main plot itself
                // with the earliest start date; plots with neither an actual nor an estimated
                // sowing date are ignored. For example, one plot sown on 10 March and another with
                // an estimate of 1 February gives the second plot. A main plot id with no
                // candidate gets no entry.
                OtherAttachedPlots = new Dictionary<Guid, Plot>();
                foreach (Guid plotId in brGetAttachedPlots.Value.Select(item => item.Key))
                {
                    IOrderedEnumerable<Plot> q = plots
                        .Where(item => item.PlotCrop.MainPlotId == plotId && item.Id != plotId && StartDate(item) != null)
                        .OrderBy(item => StartDate(item));

                    if (q.Any())
                    {
                        OtherAttachedPlots.Add(plotId, q.First());
                    }
                }
            }
        }

        /// <summary>
        /// The start date used for ordering attached plots: the actual sowing date if set,
        /// otherwise the estimated sowing date, otherwise null.
        /// </summary>
        private static DateTime? StartDate(Plot plot)
        {
            return plot.PlotCrop.SowingDate ?? plot.PlotCrop.EstimatedSowingDate ?? null;
        }

        /// <summary>
        /// Replaces the crop of a stored plot. From ExecuteCrop, the first branch is taken for a
        /// crop found in Crops, and the else branch only when the source has no crop, which clears
        /// the crop-related fields.
        /// </summary>
        private void ChangeCrop(Plot plot, Plot srcPlot)
        {
            Guid? newCropId = srcPlot.PlotCrop.CropId;
            // The old crop is found in Crops because LoadCrops also collected the stored plots'
            // crop ids.
            LookupCrop oldCrop = plot.PlotCrop.CropId.IsNullOrEmpty() ? null : Crops[(Guid)plot.PlotCrop.CropId];

            if (newCropId.HasValue && Crops.ContainsKey(newCropId.Value))
            {
                LookupCrop lookupCrop = Crops[newCropId.Value];

                // Copies image, aspect, name, perennial flag, attachment kind and default yields
                // from the new crop before the old crop's defaults are compared and cleared below.
                InitializePlotCrop(plot, lookupCrop);

                // Set before CalculatePlotDate, which reads the new crop back from Crops through
                // the plot's CropId.
                plot.PlotCrop.CropId = newCropId;

                // Must run before CalculatePlotDate, because ComputeDates only fills dates that
                // are still null.
                ResetPlotCropDates(oldCrop, plot);

                // Objective and residue yields still equal to the old crop's defaults are cleared
                // here, and UpdatePlotCropData later refills them from the new crop.
                ResetYields(plot, oldCrop);

                // Destination, residues, regrowth and destruction mode are cleared when they still
                // match the old crop's defaults.
                ResetPlot(oldCrop, plot);

                CalculatePlotDate(plot);

                // Fills from the new crop whatever the previous steps left empty.
                UpdatePlotCropData(plot, oldCrop, lookupCrop);

                // The PAC crop is replaced first; ChangePACCrop then receives both the old and new
                // PAC crop lookups.
                InitPACCrop(plot, lookupCrop);

                ChangePACCrop(plot, oldCrop, lookupCrop);

                // Runs last so the dates it checks include every change made above.
                CheckAndRepairPlotDates(plot);
            }
            else
            {
                plot.PlotCrop.CropId = newCropId;
                plot.PlotCrop.AttachmentKind = AttachmentKind.None;

                // Sowing and harvest dates are both kept when either of them is locked.
                if (plot.PlotCrop.IsSowingDateLocked == 0 && plot.PlotCrop.IsHarvestingDateLocked == 0)
                {
                    plot.PlotCrop.SowingDate = null;
                    plot.PlotCrop.HarvestingDate = null;
                }
                plot.PlotCrop.DestructionDate = null;
                plot.PlotCrop.VarietyId = null;
                plot.PlotCrop.CropDestinationId = null;
                plot.PlotCrop.IsGrazedByDairyCows = false;
                plot.PlotCrop.ObjectiveYield = null;
                plot.PlotCrop.YieldUnitId = Guid.Empty;
                // With no crop, the plot shows the default icon of its kind instead of a crop
                // image.
                plot.PlotDescription.ImageId = GetCropImageId((PVPlotKinds)plot.PlotCrop.PVPlotKindId);
                plot.PlotCrop.CropDestinationId = null;


                // A locked realized yield survives the crop removal.
                if (plot.PlotCrop.IsRealizedYieldLocked == 0)
                {
                    plot.PlotCrop.RealizedYield = null;
                }
                plot.PlotCrop.ResiduesId = null;
                plot.PlotCrop.RegrowthId = null;
                plot.PlotCrop.DestructionModeId = null;
                plot.PlotCrop.CropName = null;
                plot.PlotCrop.AspectId = null;
                plot.PlotMileos = null;
                plot.PlotCrop.ResidueYield = null;
                plot.PlotCrop.ResidueYieldUnitId = Guid.Empty;
                plot.PlotCrop.IsExportedGrapeStalks = false;
            }
        }

        /// <summary>
        /// Clears objective and residue yields that still equal the old crop's defaults, using the
        /// old crop's default converted to the reference unit and the same unit id as the test. For
        /// example, if the old default converts to 8 and the plot holds 8 in the same unit, it is
        /// cleared; a user value of 9 is kept. A null old crop or an old crop without a default
        /// always clears.
        /// </summary>
        private void ResetYields(Plot plot, LookupCrop oldCrop)
        {
            if (oldCrop is null || !oldCrop.ObjectiveYield.HasValue || (plot.PlotCrop.ObjectiveYield == CommonUnitRuleDalService.ConvertToReferenceUnit(oldCrop.YieldUnitId, oldCrop.ObjectiveYield, UnitConversions) && plot.PlotCrop.YieldUnitId == oldCrop.YieldUnitId))
            {
                plot.PlotCrop.ObjectiveYield = null;
                plot.PlotCrop.YieldUnitId = Guid.Empty;
            }

            // The realized yield is cleared unless it is locked.
            if (plot.PlotCrop.IsRealizedYieldLocked == 0)
            {
                plot.PlotCrop.RealizedYield = null;
            }

            // Same rule as the objective yield, applied to the residue yield and its unit.
            if (oldCrop is null || !oldCrop.ResidueYield.HasValue || (plot.PlotCrop.ResidueYield == CommonUnitRuleDalService.ConvertToReferenceUnit(oldCrop.ResidueYieldUnitId, oldCrop.ResidueYield, UnitConversions) && plot.PlotCrop.ResidueYieldUnitId == oldCrop.ResidueYieldUnitId))
            {
                plot.PlotCrop.ResidueYield = null;
                plot.PlotCrop.ResidueYieldUnitId = Guid.Empty;
            }
        }

        /// <summary>
        /// Vérifie s'il existe une incohérence entre la date de semis et la date de récolte et la date de destruction.
        /// Si oui. Remet à null ces valeurs et met les valeurs estimés par défaut.
        /// </summary>
        /// <param name="plot"></param>
        private void CheckAndRepairPlotDates(Plot plot)
        {
            // Checks three date pairs with DateComparisonType.Inferior: sowing before harvest,
            // sowing before destruction, and harvest before destruction. Each check uses a fresh
            // result so one failure does not affect the next. When a pair fails, both dates become
            // null and their estimates are reset from DefaultDates for the harvest year. For
            // example, sowing on 10 April with harvest on 1 March clears both. The checks run in
            // order, so the next check sees any dates already cleared.
            BusinessResult br = new BusinessResult();

            //Vérifie s'il y a une incohérence entre la date de semis et la date de récolte
            ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotCrop.HarvestingDate,
                                                            null, string.Empty, string.Empty, string.Empty,
                                                            br, DateComparisonType.Inferior);

            if (!br.IsSuccess)
            {
                plot.PlotCrop.SowingDate = null;
                plot.PlotCrop.HarvestingDate = null;
                plot.PlotCrop.EstimatedSowingDate = DefaultDates[plot.PlotDescription.HarvestYearId].SowingDate;
                plot.PlotCrop.EstimatedHarvestingDate = DefaultDates[plot.PlotDescription.HarvestYearId].HarvestingDate;
            }

            //Vérifie s'il y a une incohérence entre la date de semis et la date de destruction
            br = new BusinessResult();
            ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotCrop.DestructionDate,
                                                            null, string.Empty, string.Empty, string.Empty,
                                                            br, DateComparisonType.Inferior);

            if (!br.IsSuccess)
            {
                plot.PlotCrop.SowingDate = null;
                plot.PlotCrop.DestructionDate = null;
                plot.PlotCrop.EstimatedSowingDate = DefaultDates[plot.PlotDescription.HarvestYearId].SowingDate;
                plot.PlotCrop.EstimatedDestructionDate = DefaultDates[plot.PlotDescription.HarvestYearId].PerennialCropDestructionDate;
            }

            //Vérifie s'il y a une incohérence entre la date de récolte et la date de destruction
            br = new BusinessResult();
            ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.HarvestingDate, plot.PlotCrop.DestructionDate,
                                                            null, string.Empty, string.Empty, string.Empty,
                                                            br, DateComparisonType.Inferior);

            if (!br.IsSuccess)
            {
                plot.PlotCrop.HarvestingDate = null;
                plot.PlotCrop.DestructionDate = null;
                plot.PlotCrop.EstimatedHarvestingDate = DefaultDates[plot.PlotDescription.HarvestYearId].HarvestingDate;
                plot.PlotCrop.EstimatedDestructionDate = DefaultDates[plot.PlotDescription.HarvestYearId].PerennialCropDestructionDate;
            }
        }

        /// <summary>
        /// Initialise les données de PlotCrop à partir de la culture
        /// </summary>
        /// <param name="plot"></param>
        /// <param name="lookupCrop"></param>
        private void InitializePlotCrop(Plot plot, LookupCrop lookupCrop)
        {
            // Copies the display and classification data of the new crop. When the attachment kind
            // changes, leaving Group clears the planted grapes. Entering Group clears destruction
            // date, destination, grazing flag and regrowth, and also the sowing date unless a
            // planted grape with a sowing date exists. Default yields and grape-stalk export are
            // applied only to main and secondary plots.
            bool attachmentKindChanged = false;

            plot.PlotDescription.ImageId = lookupCrop.ImageId;
            plot.PlotCrop.AspectId = lookupCrop.AspectId;

            plot.PlotCrop.CropName = lookupCrop.Name;
            plot.PlotCrop.IsCropPerennial = lookupCrop.IsPerennial;

            if (plot.PlotCrop.AttachmentKind != lookupCrop.AttachmentKind)
            {
                // Records whether any planted grape already has a sowing date; in that case the
                // sowing date is not cleared when switching to Group.
                if (plot.PlantedGrapes?.FirstOrDefault(item => item.SowingDate != null) != null)
                {
                    attachmentKindChanged = true;
                }

                if (plot.PlotCrop.AttachmentKind == AttachmentKind.Group && lookupCrop.AttachmentKind != AttachmentKind.Group)
                {
                    // The null-conditional skips plots without a planted-grape list.
                    plot.PlantedGrapes?.Clear();
                }

                if (plot.PlotCrop.AttachmentKind != AttachmentKind.Group && lookupCrop.AttachmentKind == AttachmentKind.Group)
                {
                    if (!attachmentKindChanged)
                    {
                        plot.PlotCrop.SowingDate = null;
                    }
                    plot.PlotCrop.DestructionDate = null;
                    plot.PlotCrop.CropDestinationId = null;
                    plot.PlotCrop.IsGrazedByDairyCows = false;
                    plot.PlotCrop.RegrowthId = null;
                }

                // The new attachment kind is stored only after the comparisons above have used the
                // old one.
                plot.PlotCrop.AttachmentKind = lookupCrop.AttachmentKind;
            }

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot || plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.SecondaryPlot)
            {
                InitilizePlotCropYields(plot, lookupCrop);

                plot.PlotCrop.IsExportedGrapeStalks = lookupCrop.IsExportedGrapeStalks;
            }
            else
            {
                // Kinds other than main and secondary carry no yields and no grape-stalk export.
                plot.PlotCrop.ObjectiveYield = null;
                plot.PlotCrop.YieldUnitId = Guid.Empty;
                plot.PlotCrop.ResidueYield = null;
                plot.PlotCrop.ResidueYieldUnitId = Guid.Empty;
                plot.PlotCrop.IsExportedGrapeStalks = false;
            }
        }
        
        /// <summary>
        /// Fills only empty values. A missing unit is taken from the crop. A missing yield is set
        /// to the crop default converted to the reference unit, provided the crop has a unit.
        /// Existing values are never overwritten.
        /// </summary>
        private void InitilizePlotCropYields(Plot plot, LookupCrop lookupCrop)
        {
            if (Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId))
            {
                plot.PlotCrop.YieldUnitId = lookupCrop.YieldUnitId;
            }

            if (plot.PlotCrop.ObjectiveYield == null && !Lanlavik.GuidHelper.IsNullOrEmpty(lookupCrop.YieldUnitId))
            {
                plot.PlotCrop.ObjectiveYield = CommonUnitRuleDalService.ConvertToReferenceUnit(lookupCrop.YieldUnitId, lookupCrop.ObjectiveYield, UnitConversions);
            }

            if (Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.ResidueYieldUnitId))
            {
                plot.PlotCrop.ResidueYieldUnitId = lookupCrop.ResidueYieldUnitId;
            }

            if (plot.PlotCrop.ResidueYield == null && !Lanlavik.GuidHelper.IsNullOrEmpty(lookupCrop.ResidueYieldUnitId))
            {
                plot.PlotCrop.ResidueYield = CommonUnitRuleDalService.ConvertToReferenceUnit(lookupCrop.ResidueYieldUnitId, lookupCrop.ResidueYield, UnitConversions);
            }
        }

        /// <summary>
        /// Reactualise les dates de semis et récolte à null si l'utilisateur
        /// ne les avait pas modifiées.
        /// </summary>
        /// <param name="oldCrop"></param>
        private static void ResetPlotCropDates(LookupCrop oldCrop, Plot plot)
        {
            // Treats the dates as left at the old crop's defaults when the sowing day and month
            // match the old estimated sowing date, and either the harvest or the destruction day
            // and month match the old estimated harvest date; years are ignored. For example, old
            // estimates of 15 October and 10 July match a plot sown 15 October with harvest on 10
            // July of any years. A null old crop always counts as a match.
            if (oldCrop == null || (plot.PlotCrop.SowingDate != null && oldCrop.EstimatedSowingDate != null && plot.PlotCrop.SowingDate.Value.Day == oldCrop.EstimatedSowingDate.Value.Day && plot.PlotCrop.SowingDate.Value.Month == oldCrop.EstimatedSowingDate.Value.Month &&
                    ((plot.PlotCrop.HarvestingDate != null && oldCrop.EstimatedHarvestDate != null && plot.PlotCrop.HarvestingDate.Value.Day == oldCrop.EstimatedHarvestDate.Value.Day && plot.PlotCrop.HarvestingDate.Value.Month == oldCrop.EstimatedHarvestDate.Value.Month) ||
                    (plot.PlotCrop.DestructionDate != null && oldCrop.EstimatedHarvestDate != null && plot.PlotCrop.DestructionDate.Value.Day == oldCrop.EstimatedHarvestDate.Value.Day && plot.PlotCrop.DestructionDate.Value.Month == oldCrop.EstimatedHarvestDate.Value.Month))))
            {
                // Sowing and harvest are cleared together only when neither is locked, while the
                // destruction date is cleared regardless.
                if (plot.PlotCrop.IsSowingDateLocked == 0 && plot.PlotCrop.IsHarvestingDateLocked == 0)
                {
                    plot.PlotCrop.SowingDate = null;
                    plot.PlotCrop.HarvestingDate = null;
                }
                plot.PlotCrop.DestructionDate = null;
            }
        }

        /// <summary>
        /// Clears crop-dependent settings that still equal the old crop's defaults, or whose old
        /// crop had no default. For main and secondary plots these are destination, residues and
        /// regrowth, and the dairy-cow grazing flag is always cleared. For previous-undersown plots
        /// it is the destruction mode. UpdatePlotCropData then fills the cleared fields from the
        /// new crop.
        /// </summary>
        private static void ResetPlot(LookupCrop oldCrop, Plot plot)
        {
            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot ||
                plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.SecondaryPlot)
            {
                if (oldCrop == null || !oldCrop.CropDestinationId.HasValue || plot.PlotCrop.CropDestinationId == oldCrop.CropDestinationId)
                {
                    plot.PlotCrop.CropDestinationId = null;
                }

                plot.PlotCrop.IsGrazedByDairyCows = false;

                if (oldCrop == null || !oldCrop.ResiduesId.HasValue || plot.PlotCrop.ResiduesId == oldCrop.ResiduesId)
                {
                    plot.PlotCrop.ResiduesId = null;
                }

                if (oldCrop == null || !oldCrop.RegrowthId.HasValue || plot.PlotCrop.RegrowthId == oldCrop.RegrowthId)
                {
                    plot.PlotCrop.RegrowthId = null;
                }
            }

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.PreviousUndersownPlot)
            {
                if (oldCrop == null || !oldCrop.DestructionModeId.HasValue || plot.PlotCrop.DestructionModeId == oldCrop.DestructionModeId)
                {
                    plot.PlotCrop.DestructionModeId = null;
                }
            }
        }

        /// <summary>
        /// Calcule les dates estimées de semis et de récolte.
        /// </summary>
        /// <param name="plot"></param>
        private void CalculatePlotDate(Plot plot)
        {
            // Without a crop, dates come from the harvest-year defaults or from related plots.
            // With a crop, they come from the crop's estimated sowing and harvest dates. In the
            // ChangeCrop path the crop id is always set and present in Crops.
            if (plot.PlotCrop.CropId.IsNullOrEmpty())
            {
                InitializeDates(plot);
            }
            else
            {
                LookupCrop newCrop = Crops[(Guid)plot.PlotCrop.CropId];

                DateTime? estimatedSowingDate = newCrop.EstimatedSowingDate;
                DateTime? estimatedHarvestingDate = newCrop.EstimatedHarvestDate;
                PVPlotKinds pvPlotKind = (PVPlotKinds)plot.PlotCrop.PVPlotKindId;

                ComputeDates(plot, estimatedSowingDate, estimatedHarvestingDate, pvPlotKind);

            }

            // A perennial crop's estimated destruction date is always reset to the harvest year's
            // perennial default.
            if (plot.PlotCrop.IsCropPerennial == 1)
            {
                plot.PlotCrop.EstimatedDestructionDate = DefaultDates[plot.PlotDescription.HarvestYearId].PerennialCropDestructionDate;
            }
        }

        /// <summary>
        /// First drops the dates a plot kind does not use: main and secondary plots have no
        /// destruction date, and previous-undersown plots have no harvest date. Then, only when
        /// neither the sowing nor the harvest date is locked, it fills a missing sowing date and,
        /// when both harvest and destruction are missing, the harvest or destruction date.
        /// </summary>
        private void ComputeDates(Plot plot, DateTime? estimatedSowingDate, DateTime? estimatedHarvestingDate, PVPlotKinds pvPlotKind)
        {
            if (pvPlotKind == PVPlotKinds.MainPlot || pvPlotKind == PVPlotKinds.SecondaryPlot)
            {
                plot.PlotCrop.EstimatedDestructionDate = null;
                plot.PlotCrop.DestructionDate = null;
            }

            if (pvPlotKind == PVPlotKinds.PreviousUndersownPlot)
            {
                plot.PlotCrop.EstimatedHarvestingDate = null;
                plot.PlotCrop.HarvestingDate = null;
            }

            if (plot.PlotCrop.IsSowingDateLocked == 0 && plot.PlotCrop.IsHarvestingDateLocked == 0)
            {
                if (plot.PlotCrop.SowingDate == null)
                {
                    if (estimatedSowingDate != null)
                    {
                        // Projects the crop's estimated sowing month and day onto the plot's
                        // harvest year. It runs before the harvest computation, which compares
                        // against this sowing date.
                        ComputeSowingDate(plot, this.HarvestYears[plot.PlotDescription.HarvestYearId].YearId, estimatedSowingDate.Value);
                    }
                    else
                    {
                        // With no crop estimate, only the estimated sowing date is set, from the
                        // defaults or from a related plot.
                        InitializeSowingDates(plot);
                    }
                }

                if (plot.PlotCrop.HarvestingDate == null && plot.PlotCrop.DestructionDate == null)
                {
                    if (estimatedHarvestingDate != null)
                    {
                        // For previous-undersown plots ComputeHarvestingDate writes the
                        // destruction date instead of the harvest date.
                        ComputeHarvestingDate(plot, this.HarvestYears[plot.PlotDescription.HarvestYearId].YearId, this.DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference, estimatedHarvestingDate.Value);
                    }
                    else
                    {
                        ComputeEstimatedHarvestingDate(plot, pvPlotKind);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on plot kind. Main plots get the harvest-year default estimates. Secondary
        /// plots derive estimates from their main plot and are left untouched when that main plot
        /// was not loaded. Previous-undersown plots derive them from a sibling plot on the same
        /// main plot.
        /// </summary>
        private void InitializeDates(Plot plot)
        {
            PVPlotKinds pvPlotKind = (PVPlotKinds)plot.PlotCrop.PVPlotKindId;

            if (pvPlotKind == PVPlotKinds.MainPlot)
            {
                IntializeMainPlotKindDates(plot);
            }
            else if (pvPlotKind == PVPlotKinds.SecondaryPlot)
            {
                PlotCrop mainPlotCrop;

                if (MainPlots.ContainsKey(plot.PlotCrop.MainPlotId))
                {
                    mainPlotCrop = MainPlots[plot.PlotCrop.MainPlotId].PlotCrop;
                }
                else
                {
                    return;
                }

                InitializeSecondaryPlotKindDates(plot,
                                                    mainPlotCrop,
                                                    this.HarvestYears[plot.PlotDescription.HarvestYearId].YearId,
                                                    this.DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference,
                                                    this.DefaultDates[plot.PlotDescription.HarvestYearId].DaysDifference);
            }
            else if (pvPlotKind == PVPlotKinds.PreviousUndersownPlot)
            {
                InitializePreviousUndersownPlotKindDates(plot);
            }
        }

        /// <summary>
        /// Same dispatch as InitializeDates, but it sets only the estimated sowing date.
        /// </summary>
        private void InitializeSowingDates(Plot plot)
        {
            PVPlotKinds pvPlotKind = (PVPlotKinds)plot.PlotCrop.PVPlotKindId;

            if (pvPlotKind == PVPlotKinds.MainPlot)
            {
                plot.PlotCrop.EstimatedSowingDate = this.DefaultDates[plot.PlotDescription.HarvestYearId].SowingDate;
            }
            else if (pvPlotKind == PVPlotKinds.SecondaryPlot)
            {
                PlotCrop mainPlotCrop;

                if (MainPlots.ContainsKey(plot.PlotCrop.MainPlotId))
                {
                    mainPlotCrop = MainPlots[plot.PlotCrop.MainPlotId].PlotCrop;
                }
                else
                {
                    return;
                }

                InitializeSecondaryPlotKindSowingDate(plot,
                                                        mainPlotCrop,
                                                        this.HarvestYears[plot.PlotDescription.HarvestYearId].YearId,
                                                        this.DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference,
                                                        this.DefaultDates[plot.PlotDescription.HarvestYearId].DaysDifference);
            }
            else if (pvPlotKind == PVPlotKinds.PreviousUndersownPlot)
            {
                InitializePreviousUndersownSowingDate(plot);
            }
        }

        /// <summary>
        /// Fills only estimates that are still null and leaves existing estimates as they are.
        /// </summary>
        private void IntializeMainPlotKindDates(Plot plot)
        {
            if (plot.PlotCrop.EstimatedSowingDate == null)
            {
                plot.PlotCrop.EstimatedSowingDate = this.DefaultDates[plot.PlotDescription.HarvestYearId].SowingDate;
            }
            if (plot.PlotCrop.EstimatedHarvestingDate == null)
            {
                plot.PlotCrop.EstimatedHarvestingDate = this.DefaultDates[plot.PlotDescription.HarvestYearId].HarvestingDate;
            }
        }

        /// <summary>
        /// Estimates a secondary plot's dates from its main plot's sowing date, which is the actual
        /// date or else the estimated one. Estimated sowing is that date minus monthsDifference
        /// months and daysDifference days, and estimated harvest is that date minus daysDifference
        /// days; both are clamped to 1 July of the year before yearId. For example, with the main
        /// plot sown on 20 March 2024, 6 months, 5 days and yearId 2024, the result is sowing 15
        /// September 2023 and harvest 15 March 2024. With 10 months, sowing would fall on 15 May
        /// 2023, so it becomes 1 July 2023 and harvest becomes 1 May 2024.
        /// </summary>
        public static void InitializeSecondaryPlotKindDates(Plot plot, PlotCrop mainPlotCrop, int yearId, int monthsDifference, int daysDifference)
        {
            // The cast requires an estimated sowing date on the main plot whenever its actual
            // sowing date is null.
            DateTime mainPlotSowing = mainPlotCrop.SowingDate ?? (DateTime)mainPlotCrop.EstimatedSowingDate;

            plot.PlotCrop.EstimatedSowingDate = mainPlotSowing.AddMonths(-monthsDifference).AddDays(-daysDifference);
            plot.PlotCrop.EstimatedHarvestingDate = mainPlotSowing.AddDays(-daysDifference);

            DateTime sowingMinValue = new DateTime(yearId - 1, (Int32)Month.July, 1);

            if (DateHelper.IsLessThan(plot.PlotCrop.EstimatedSowingDate, sowingMinValue, DateComparisonType.Day))
            {
                plot.PlotCrop.EstimatedSowingDate = sowingMinValue;
                plot.PlotCrop.EstimatedHarvestingDate = sowingMinValue.AddMonths(monthsDifference);
            }
        }

        /// <summary>
        /// Chooses a reference plot on the same main plot. When OtherAttachedPlots has an entry,
        /// that plot is used unless the first matching sibling in ResultPlots starts strictly
        /// earlier. Otherwise the earliest-starting sibling in ResultPlots is used, and nothing is
        /// set when there is none. Estimated sowing and destruction are then derived from the
        /// reference sowing date, with the same 1 July clamp as secondary plots.
        /// </summary>
        private void InitializePreviousUndersownPlotKindDates(Plot plot)
        {
            PlotCrop mainPlotCrop;

            if (OtherAttachedPlots.ContainsKey(plot.PlotCrop.MainPlotId))
            {
                // Takes the first matching sibling in list order, not the earliest one.
                var otherPlot = ResultPlots.FirstOrDefault(item => item.PlotCrop.MainPlotId == plot.PlotCrop.MainPlotId && item.Id != plot.Id && StartDate(item) != null);
                // On equal start dates the plot from OtherAttachedPlots is kept.
                if (otherPlot == null || DateHelper.IsGreaterThanOrEqualTo((DateTime)StartDate(otherPlot), (DateTime)StartDate(OtherAttachedPlots[plot.PlotCrop.MainPlotId])))
                {
                    mainPlotCrop = OtherAttachedPlots[plot.PlotCrop.MainPlotId].PlotCrop;
                }
                else
                {
                    mainPlotCrop = otherPlot.PlotCrop;
                }
            }
            else
            {
                var q = ResultPlots.Where(item => item.PlotCrop.MainPlotId == plot.PlotCrop.MainPlotId && item.Id != plot.Id && StartDate(item) != null)
                        .OrderBy(item => StartDate(item));
                if (!q.Any())
                {
                    return;
                }

                mainPlotCrop = q.First().PlotCrop;
            }

            DateTime mainPlotSowing = mainPlotCrop.SowingDate ?? (DateTime)mainPlotCrop.EstimatedSowingDate;

            plot.PlotCrop.EstimatedSowingDate = mainPlotSowing.AddMonths(-this.DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference).AddDays(-this.DefaultDates[plot.PlotDescription.HarvestYearId].DaysDifference);
            // The estimated destruction date falls daysDifference days before the reference sowing
            // date.
            plot.PlotCrop.EstimatedDestructionDate = mainPlotSowing.AddDays(-this.DefaultDates[plot.PlotDescription.HarvestYearId].DaysDifference);

            DateTime minSowingValue = new DateTime(this.HarvestYears[plot.PlotDescription.HarvestYearId].YearId - 1, (Int32)Month.July, 1);

            if (DateHelper.IsLessThan(plot.PlotCrop.EstimatedSowingDate, minSowingValue, DateComparisonType.Day))
            {
                plot.PlotCrop.EstimatedSowingDate = minSowingValue;
                plot.PlotCrop.EstimatedDestructionDate = minSowingValue.AddMonths(this.DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
            }
        }

        /// <summary>
        /// Only the month and day of the crop estimate are passed to PlotRule.ConvertDate together
        /// with the harvest year, so the estimate's own year plays no part. Previous-undersown
        /// plots are sown one year earlier.
        /// </summary>
        public static void ComputeSowingDate(Plot plot, int yearId, DateTime estimatedSowingDate)
        {
            DateTime sowingDate = PlotRule.ConvertDate(yearId, estimatedSowingDate.Month, estimatedSowingDate.Day);

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.PreviousUndersownPlot)
            {
                sowingDate = sowingDate.AddYears(-1);
            }

            plot.PlotCrop.SowingDate = sowingDate;
        }

        /// <summary>
        /// Same computation and clamp as InitializeSecondaryPlotKindDates, but it sets only the
        /// estimated sowing date; when clamped, it sets the estimated destruction date rather than
        /// the harvest date.
        /// </summary>
        public static void InitializeSecondaryPlotKindSowingDate(Plot plot, PlotCrop mainPlotCrop, Int32 yearId, Int32 monthsDifference, Int32 daysDifference)
        {
            DateTime mainPlotSowing = mainPlotCrop.SowingDate ?? (DateTime)mainPlotCrop.EstimatedSowingDate;

            plot.PlotCrop.EstimatedSowingDate = mainPlotSowing.AddMonths(-monthsDifference).AddDays(-daysDifference);

            DateTime sowingMinValue = new DateTime(yearId - 1, (Int32)Month.July, 1);

            if (DateHelper.IsLessThan(plot.PlotCrop.EstimatedSowingDate, sowingMinValue, DateComparisonType.Day))
            {
                plot.PlotCrop.EstimatedSowingDate = sowingMinValue;
                plot.PlotCrop.EstimatedDestructionDate = sowingMinValue.AddMonths(monthsDifference);
            }
        }

        /// <summary>
        /// Same reference-plot choice and clamp as InitializePreviousUndersownPlotKindDates, but it
        /// sets only the estimated sowing date, plus the estimated destruction date when clamped.
        /// </summary>
        private void InitializePreviousUndersownSowingDate(Plot plot)
        {
            PlotCrop mainPlotCrop;

            if (OtherAttachedPlots.ContainsKey(plot.PlotCrop.MainPlotId))
            {
                var otherPlot = ResultPlots.FirstOrDefault(item => item.PlotCrop.MainPlotId == plot.PlotCrop.MainPlotId && item.Id != plot.Id && StartDate(item) != null);
                if (otherPlot == null || DateHelper.IsGreaterThanOrEqualTo((DateTime)StartDate(otherPlot), (DateTime)StartDate(OtherAttachedPlots[plot.PlotCrop.MainPlotId]), DateComparisonType.Day))
                {
                    mainPlotCrop = OtherAttachedPlots[plot.PlotCrop.MainPlotId].PlotCrop;
                }
                else
                {
                    mainPlotCrop = otherPlot.PlotCrop;
                }
            }
            else
            {
                var q = ResultPlots.Where(item => item.PlotCrop.MainPlotId == plot.PlotCrop.MainPlotId && item.Id != plot.Id && StartDate(item) != null)
                .OrderBy(item => StartDate(item));
                if (!q.Any())
                {
                    return;
                }

                mainPlotCrop = q.First().PlotCrop;
            }

            DateTime mainPlotSowing = mainPlotCrop.SowingDate ?? (DateTime)mainPlotCrop.EstimatedSowingDate;

            plot.PlotCrop.EstimatedSowingDate = mainPlotSowing.AddMonths(-DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference).AddDays(-DefaultDates[plot.PlotDescription.HarvestYearId].DaysDifference);

            DateTime sowingMinValue = new DateTime(HarvestYears[plot.PlotDescription.HarvestYearId].YearId - 1, (Int32)Month.July, 1);

            if (DateHelper.IsLessThan(plot.PlotCrop.EstimatedSowingDate, sowingMinValue, DateComparisonType.Day))
            {
                plot.PlotCrop.EstimatedSowingDate = sowingMinValue;
                plot.PlotCrop.EstimatedDestructionDate = sowingMinValue.AddMonths(DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
            }
        }

        /// <summary>
        /// Builds the date from the harvest year and the estimate's month and day, one year earlier
        /// for previous-undersown plots. When there is no sowing date, or the sowing date is on or
        /// after this date, previous-undersown plots move the date forward a year again and,
        /// without a sowing date, get an estimated sowing date monthDifference months earlier.
        /// Other kinds move an existing sowing date back one year. For example, sowing on 15
        /// October 2024 with a computed harvest of 10 July 2024 becomes sowing on 15 October 2023.
        /// The result is the harvest date for main and secondary plots and the destruction date for
        /// the other kinds.
        /// </summary>
        public static void ComputeHarvestingDate(Plot plot, int yearId, int monthDifference, DateTime estimatedHarvestingDate)
        {
            DateTime harvestingDate = PlotRule.ConvertDate(yearId, estimatedHarvestingDate.Month, estimatedHarvestingDate.Day);

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.PreviousUndersownPlot)
            {
                harvestingDate = harvestingDate.AddYears(-1);
            }

            if (plot.PlotCrop.SowingDate == null || DateHelper.IsGreaterThanOrEqualTo(plot.PlotCrop.SowingDate, harvestingDate, DateComparisonType.Day))
            {
                if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.PreviousUndersownPlot)
                {
                    harvestingDate = harvestingDate.AddYears(1);

                    if (plot.PlotCrop.SowingDate == null)
                    {
                        plot.PlotCrop.EstimatedSowingDate = harvestingDate.AddMonths(-monthDifference);
                    }
                }
                else
                {
                    if (plot.PlotCrop.SowingDate != null)
                    {
                        plot.PlotCrop.SowingDate = plot.PlotCrop.SowingDate.Value.AddYears(-1);
                    }
                }
            }

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot || plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.SecondaryPlot)
            {
                plot.PlotCrop.HarvestingDate = harvestingDate;
            }
            else
            {
                plot.PlotCrop.DestructionDate = harvestingDate;
            }
        }

        /// <summary>
        /// Used when the crop has no estimated harvest date. Main plots take the harvest-year
        /// default. Secondary plots get their sowing date, or estimated sowing date, plus
        /// MonthsDifference months, and lose the estimated destruction date when not perennial.
        /// Other kinds get an estimated destruction date computed the same way.
        /// </summary>
        private void ComputeEstimatedHarvestingDate(Plot plot, PVPlotKinds pvPlotKind)
        {
            if (pvPlotKind == PVPlotKinds.MainPlot)
            {
                plot.PlotCrop.EstimatedHarvestingDate = DefaultDates[plot.PlotDescription.HarvestYearId].HarvestingDate;
            }
            else if (pvPlotKind == PVPlotKinds.SecondaryPlot)
            {
                if (plot.PlotCrop.IsCropPerennial == 0)
                {
                    plot.PlotCrop.EstimatedDestructionDate = null;
                }

                if (plot.PlotCrop.SowingDate != null)
                {
                    plot.PlotCrop.EstimatedHarvestingDate = ((DateTime)plot.PlotCrop.SowingDate).AddMonths(DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
                }
                else
                {
                    // The cast requires an estimated sowing date whenever the actual sowing date
                    // is null, which the earlier sowing step provides.
                    plot.PlotCrop.EstimatedHarvestingDate = ((DateTime)plot.PlotCrop.EstimatedSowingDate).AddMonths(DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
                }
            }
            else
            {
                plot.PlotCrop.HarvestingDate = null;

                if (plot.PlotCrop.SowingDate != null)
                {
                    plot.PlotCrop.EstimatedDestructionDate = ((DateTime)plot.PlotCrop.SowingDate).AddMonths(DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
                }
                else
                {
                    plot.PlotCrop.EstimatedDestructionDate = ((DateTime)plot.PlotCrop.EstimatedSowingDate).AddMonths(DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
                }

                // The destruction estimate is capped at 1 July of the year before the harvest
                // year, and the sowing estimate is pulled back to keep the same gap. For example,
                // with harvest year 2024, 8 months and an estimated sowing of 10 January 2023,
                // destruction would be 10 September 2023, so it becomes 1 July 2023 and sowing
                // becomes 1 November 2022.
                DateTime maxDestruction = new DateTime(HarvestYears[plot.PlotDescription.HarvestYearId].YearId - 1, (Int32)Month.July, 1);

                if (DateHelper.IsGreaterThan(plot.PlotCrop.EstimatedDestructionDate, maxDestruction, DateComparisonType.Day))
                {
                    plot.PlotCrop.EstimatedSowingDate = maxDestruction.AddMonths(-DefaultDates[plot.PlotDescription.HarvestYearId].MonthsDifference);
                    plot.PlotCrop.EstimatedDestructionDate = maxDestruction;
                }
            }
        }

        /// <summary>
        /// Finishes a crop change from the new crop. It fills missing yields, and it can unlock a
        /// locked sowing date when a perennial crop is replaced by a non-perennial one of the same
        /// attachment kind. It keeps the realized yield only under the species rule of
        /// ComputeRealizedYield. It also fills empty destination, residues and regrowth for main
        /// and secondary plots, and an empty destruction mode for previous-undersown plots.
        /// </summary>
        private void UpdatePlotCropData(Plot plot, LookupCrop oldCrop, LookupCrop newCrop)
        {
            UpdatePlotCropYields(plot, newCrop);

            if (oldCrop != null && oldCrop.IsPerennial == 1 && newCrop.IsPerennial != 1 && newCrop.AttachmentKind == oldCrop.AttachmentKind &&
                plot.PlotCrop.IsSowingDateLocked == 1 && plot.PlotCrop.SowingDate != null)
            {
                UpdatePlotCropDates(plot);
            }

            plot.PlotCrop.RealizedYield = ComputeRealizedYield(plot, oldCrop);

            // The realized yield is expressed in the same unit as the objective yield.
            plot.PlotCrop.RealizedYieldUnitId = plot.PlotCrop.YieldUnitId;

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot || plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.SecondaryPlot)
            {
                if (plot.PlotCrop.CropDestinationId == null)
                {
                    plot.PlotCrop.CropDestinationId = newCrop.CropDestinationId;
                }
                if (plot.PlotCrop.ResiduesId == null)
                {
                    plot.PlotCrop.ResiduesId = newCrop.ResiduesId;
                }
                if (plot.PlotCrop.RegrowthId == null)
                {
                    plot.PlotCrop.RegrowthId = newCrop.RegrowthId;
                }
            }

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.PreviousUndersownPlot)
            {
                if (plot.PlotCrop.DestructionModeId == null)
                {
                    plot.PlotCrop.DestructionModeId = newCrop.DestructionModeId;
                }
            }
        }

        /// <summary>
        /// A block is entered only when either the value or the unit is missing. Within it, the
        /// value is filled only when null and the crop has a unit, and the unit only when empty.
        /// For example, a plot holding 7 with no unit keeps 7 and takes the crop's unit.
        /// </summary>
        private void UpdatePlotCropYields(Plot plot, LookupCrop newCrop)
        {
            if (plot.PlotCrop.ObjectiveYield == null || Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId))
            {
                if (plot.PlotCrop.ObjectiveYield == null && !Lanlavik.GuidHelper.IsNullOrEmpty(newCrop.YieldUnitId))
                {
                    plot.PlotCrop.ObjectiveYield = CommonUnitRuleDalService.ConvertToReferenceUnit(newCrop.YieldUnitId, newCrop.ObjectiveYield, UnitConversions);
                }

                if (Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId))
                {
                    plot.PlotCrop.YieldUnitId = newCrop.YieldUnitId;
                }
            }

            if (plot.PlotCrop.ResidueYield == null || Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.ResidueYieldUnitId))
            {
                if (plot.PlotCrop.ResidueYield == null && !Lanlavik.GuidHelper.IsNullOrEmpty(newCrop.ResidueYieldUnitId))
                {
                    plot.PlotCrop.ResidueYield = CommonUnitRuleDalService.ConvertToReferenceUnit(newCrop.ResidueYieldUnitId, newCrop.ResidueYield, UnitConversions);
                }

                if (Lanlavik.GuidHelper.IsNullOrEmpty(plot.PlotCrop.ResidueYieldUnitId))
                {
                    plot.PlotCrop.ResidueYieldUnitId = newCrop.ResidueYieldUnitId;
                }
            }
        }

        /// <summary>
        /// Called for a locked sowing date after a perennial crop becomes non-perennial. When the
        /// sowing date is after the harvest date, or the attachment kind is Group, nothing changes
        /// and the lock stays. Otherwise missing harvest and destruction dates whose estimates fall
        /// on or before sowing get estimates ten days after sowing, and the sowing date is
        /// unlocked.
        /// </summary>
        private static void UpdatePlotCropDates(Plot plot)
        {
            Boolean isNotPerennialCrop = true;
            DateTime? sowingDate = plot.PlotCrop.SowingDate;

            if (plot.PlotCrop.HarvestingDate != null)
            {
                if (DateHelper.IsGreaterThan(sowingDate, plot.PlotCrop.HarvestingDate, DateComparisonType.Day))
                {
                    isNotPerennialCrop = false;
                }
            }

            if (plot.PlotCrop.AttachmentKind == AttachmentKind.Group)
            {
                isNotPerennialCrop = false;
            }

            if (isNotPerennialCrop)
            {
                if (sowingDate != null)
                {
                    plot.PlotCrop.SowingDate = sowingDate;

                    if (plot.PlotCrop.HarvestingDate == null)
                    {
                        // The estimated harvest date is moved only when it is not locked. For
                        // example, sowing on 1 April with an estimate of 15 March gives 11 April.
                        if (plot.PlotCrop.EstimatedHarvestingDate != null && DateHelper.IsLessThanOrEqualTo(plot.PlotCrop.EstimatedHarvestingDate, sowingDate, DateComparisonType.Day) && plot.PlotCrop.IsHarvestingDateLocked == 0)
                        {
                            plot.PlotCrop.EstimatedHarvestingDate = ((DateTime)sowingDate).AddDays(10);
                        }
                    }

                    if (plot.PlotCrop.DestructionDate == null)
                    {
                        if (plot.PlotCrop.EstimatedDestructionDate != null && DateHelper.IsLessThanOrEqualTo(plot.PlotCrop.EstimatedDestructionDate, sowingDate, DateComparisonType.Day))
                        {
                            plot.PlotCrop.EstimatedDestructionDate = ((DateTime)sowingDate).AddDays(10);
                        }
                    }
                }

                plot.PlotCrop.IsSowingDateLocked = 0;
            }
        }

        /// <summary>
        /// Keeps the current realized yield only for main and secondary plots whose botanical
        /// species id equals the old crop's; otherwise, or without an old crop, the result is null.
        /// </summary>
        private static Decimal? ComputeRealizedYield(Plot plot, LookupCrop oldCrop)
        {
            if (oldCrop == null || (plot.PlotCrop.PVPlotKindId != (Int32)PVPlotKinds.MainPlot && plot.PlotCrop.PVPlotKindId != (Int32)PVPlotKinds.SecondaryPlot) ||
                plot.PlotCrop.BotanicalSpeciesId != oldCrop.BotanicalSpeciesId)
            {
                return null;
            }

            return plot.PlotCrop.RealizedYield;
        }

        /// <summary>
        /// Applies only to main plots with PAC data, whose PAC crop becomes the new crop's PAC crop
        /// or null when it has none.
        /// </summary>
        public static void InitPACCrop(Plot plot, LookupCrop newCrop)
        {
            if (plot.PlotPAC != null && plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot)
            {
                if (newCrop.PACCropId != null)
                {
                    plot.PlotPAC.PACCropId = newCrop.PACCropId;
                }
                else
                {
                    plot.PlotPAC.PACCropId = null;
                }
            }
        }

        /// <summary>
        /// Looks up the old and new PAC crops in PACCrops, which LoadPACCrops filled from the ids
        /// of every loaded crop. Both lookups are passed to InputPlotService.PACCropIdChanged
        /// together with the new crop. Applies only to main plots with PAC data.
        /// </summary>
        private void ChangePACCrop(Plot plot, LookupCrop oldCrop, LookupCrop newCrop)
        {
            if (plot.PlotPAC != null && plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot)
            {
                LookupPACCrop oldPACCrops = null;

                if (oldCrop != null)
                {
                    if (oldCrop.PACCropId != null)
                    {
                        oldPACCrops = PACCrops[(Guid)oldCrop.PACCropId];
                    }
                }

                LookupPACCrop newPACCrops = null;

                if (newCrop != null)
                {
                    if (newCrop.PACCropId != null)
                    {
                        newPACCrops = PACCrops[(Guid)newCrop.PACCropId];
                    }
                }

                InputPlotService.PACCropIdChanged(plot, oldPACCrops, newPACCrops, newCrop);
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no plot image was loaded. Otherwise it returns the id of the
        /// image whose resource id matches the plot kind, with every kind other than secondary and
        /// previous-undersown using the main-plot icon. First throws when no image carries that
        /// resource id.
        /// </summary>
        private Guid GetCropImageId(PVPlotKinds pvPlotKinds)
        {
            Guid imageId = Guid.Empty;

            if (PlotImages.Any())
            {
                string resourceId = String.Empty;

                switch (pvPlotKinds)
                {
                    case PVPlotKinds.SecondaryPlot:
                        resourceId = "IconeParcelleSecondaire";
                        break;
                    case PVPlotKinds.PreviousUndersownPlot:
                        resourceId = "IconeParcellePrecedente";
                        break;
                    default:
                        resourceId = "IconeParcellePrincipale";
                        break;
                }

                imageId = (from image in this.PlotImages where image.IdResource == resourceId select image.Id).First();
            }

            return imageId;
        }

        /// <summary>
        /// Always stores the variety. For a main plot with PAC data whose PAC crop belongs to the
        /// CSP specification category, the PAC specification is then set from the variety's
        /// default, when the variety has one. Only null or known varieties reach this method, so
        /// the Varieties lookup finds the id.
        /// </summary>
        private void ChangeVariety(Plot plot, Guid? varietyId)
        {
            plot.PlotCrop.VarietyId = varietyId;

            if (plot.PlotCrop.PVPlotKindId == (Int32)PVPlotKinds.MainPlot)
            {
                if (varietyId != null)
                {
                    if (plot.PlotPAC != null)
                    {
                        if (plot.PlotPAC.PACCropId != null)
                        {
                            if (PACCrops[(Guid)plot.PlotPAC.PACCropId].PACSpecificationCategory == PACSpecificationCategory.CSP)
                            {
                                LookupVariety variety = Varieties[(Guid)varietyId];

                                if (variety.DefaultPACSpecificationId != null)
                                {
                                    plot.PlotPAC.PACSpecificationId = (Guid)variety.DefaultPACSpecificationId;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}
