using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using static Lanlavik.Data.BusinessErrorKindsPV;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Islet = Lanlavik.PV.Common.Parcels.Islet.Islet;
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// InputPlotService class
    /// </summary>
    public partial class InputPlotService : ServiceBase, IInputPlotService
    {
        #region Public Methods

        /// <summary>
		/// Generates new plots (if new islets to) with default values for specific year from existing ones in the database (coming from pedho or pedtok)
		/// </summary>
		/// <param name="farmIds">Farm ids</param>
		/// <param name="harvestYearSourceId">Harvest year source id</param>
		/// <param name="harvestYearDestinationId">Harvest year destination id</param>
		/// <param name="parcelsGenerationSettings">Parcels generation settings</param>
		/// <returns>Business result</returns>
		public BusinessResult GenerateParcelsFromIslets(List<Guid> farmIds, Guid harvestYearSourceId, Guid harvestYearDestinationId, ParcelsGenerationSettings parcelsGenerationSettings)
        {
            ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));
            ParameterHelper.CheckNullParameter(harvestYearSourceId, nameof(harvestYearSourceId));
            ParameterHelper.CheckNullParameter(harvestYearDestinationId, nameof(harvestYearDestinationId));
            ParameterHelper.CheckNullParameter(parcelsGenerationSettings, nameof(parcelsGenerationSettings));

            BusinessResult br = new BusinessResult();

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, br, false);

            // Generation is refused when the destination year already holds plots for these farms,
            // so running it twice never doubles the plots.
            br.Merge(CheckExistingParcels(farmIds, harvestYearDestinationId));
            if (br.HasViolations())
            {
                return br;
            }

            //Get islets on source harvest year
            IsletCollection isletsSource = GetExistingIslets(farmIds, harvestYearSourceId, PVIsletKinds.Plot, br);
            // No source islets means nothing to carry over: returns without violations and without
            // saving the settings.
            if (br.HasViolations() || isletsSource.Count == 0)
            {
                return br;
            }

            //Get islets on destination harvest year
            IsletCollection isletsDestination = GetExistingIslets(farmIds, harvestYearDestinationId, PVIsletKinds.Plot, br);
            if (br.HasViolations())
            {
                return br;
            }

            //Add islets which exist only on source harvest year to destination harvest year
            Guid sheetIsletId;
            // Islets are inserted into the database here, before any plot exists; a later failure
            // returns with those islets already added.
            BusinessResult<IsletCollection> addIsletsBr = AddUnexistingIslets(harvestYearDestinationId, isletsSource, isletsDestination, out sheetIsletId);
            IsletCollection newIslets = addIsletsBr.Value;
            br.Merge(addIsletsBr);
            if (br.HasViolations())
            {
                return br;
            }

            //Merge existing and new islets
            foreach (Islet newIslet in newIslets)
            {
                isletsDestination.Add(newIslet);
            }

            List<Guid> mapObjectIdsToCopy = new List<Guid>();
            Dictionary<Guid, Guid> mapObjectIdAssociations = new Dictionary<Guid, Guid>();
            //Initialize plot from islet for each islet
            BusinessResult<PlotCollection> initializePlotsBr = InitializePlotsFromIslets(isletsDestination, harvestYearDestinationId, mapObjectIdsToCopy, mapObjectIdAssociations, functionManager);
            PlotCollection newPlots = initializePlotsBr.Value;
            br.Merge(initializePlotsBr);

            //Get islets' map objects
            List<PVMapObject> mapObjects = GetMapObjectsToCopy(mapObjectIdAssociations, SheetBusinessKindKind.Islet, br, ref sheetIsletId);
            if (br.HasViolations())
            {
                return br;
            }

            //Get plot system sheet
            Guid sheetPlotId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.Plot, null, br);
            if (br.HasViolations())
            {
                return br;
            }

            //Set plot codes
            PlotRuleService.UpdatePlotCodes(newPlots, null, null, br);
            if (br.HasViolations())
            {
                return br;
            }

            //Add plots
            PlotDalService.AddPlots(newPlots, mapObjects, sheetPlotId, UnitConversionMode.None, null, br, true);
            if (br.HasViolations())
            {
                return br;
            }

            //Save parameters
            SettingsService settingsService = new SettingsService();
            // The out parameter replaces br; the returned result holds only the outcome of saving
            // the settings, which happens only after the plots are added.
            settingsService.SaveParcelsGeneration(parcelsGenerationSettings, PVContextLevel.Farm, out br);
            return br;
        }

        /// <summary>
        /// Counts the number of plots for the given farms
        /// </summary>
        /// <param name="farmIds">Farm ids</param>
        /// <param name="harvestYearId">Harvest year id</param>
        /// <param name="harvestYearDestinationId">Destination harvest year id</param>
        /// <param name="pvPlotKinds">Plot kinds (agro, permanent, other...)</param>
        /// <param name="onlyPerennialAndMainPlots">Only Perennial And Main Plots</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Number of plots</returns>
        public int CountFarmPlots(List<Guid> farmIds, Guid? harvestYearId, Guid? harvestYearDestinationId, PVPlotKinds pvPlotKinds, bool onlyPerennialAndMainPlots, out BusinessResult businessResult)
        {
            Common.ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));
            // pvPlotKinds is an enum value, so this null check can never fail.
            Common.ParameterHelper.CheckNullParameter(pvPlotKinds, nameof(pvPlotKinds));

            businessResult = new BusinessResult();

            return PlotDalService.CountFarmPlots(farmIds, harvestYearId, harvestYearDestinationId, pvPlotKinds, onlyPerennialAndMainPlots, businessResult);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Add islets which exist only on source harvest year to destination harvest year
        /// </summary>
        /// <param name="harvestYearDestinationId">Harvest Year Id</param>
        /// <param name="isletsSource">Islets From source harvest year</param>
        /// <param name="isletsDestination">Islets From Destination harvest year</param>
        /// <param name="sheetIsletId">More important sheet id with islet business kind</param>
        /// <returns></returns>
        private static BusinessResult<IsletCollection> AddUnexistingIslets(Guid harvestYearDestinationId, IsletCollection isletsSource, IsletCollection isletsDestination, out Guid sheetIsletId)
        {
            BusinessResult<IsletCollection> br = new BusinessResult<IsletCollection>();

            // Islets are matched between years by Code alone, so two islets sharing a code (or
            // both having a null code) count as the same field.
            HashSet<int?> existingIsletCodesSource = new HashSet<int?>();
            foreach (Islet islet in isletsSource)
            {
                existingIsletCodesSource.Add(islet.Code);
            }

            IsletCollection isletsToDelete = new IsletCollection();
            HashSet<int?> codesDestination = new HashSet<int?>();
            foreach (Islet islet in isletsDestination)
            {
                if (existingIsletCodesSource.Contains(islet.Code))
                {
                    codesDestination.Add(islet.Code);
                }
                else
                {
                    isletsToDelete.Add(islet);
                }
            }

            // Destination islets whose code is absent from the source year are dropped from the
            // working collection only; nothing here deletes them from the database, and they get
            // no plot.
            isletsDestination.RemoveAll(islet => isletsToDelete.Contains(islet));

            List<Guid> existingIsletMapObjIds = new List<Guid>();
            Dictionary<Guid, Guid> isletMapObjectIdDictionary = new Dictionary<Guid, Guid>();

            br.Value = new IsletCollection();

            //Add source islets which doesn't exist in destination
            foreach (Islet isletSource in isletsSource)
            {
                if (!codesDestination.Contains(isletSource.Code))
                {
                    // newIslet is the same object as isletSource, not a copy, so these assignments
                    // also change the entry in isletsSource; the caller keeps using only the
                    // returned and destination collections afterwards.
                    Islet newIslet = isletSource;
                    newIslet.HarvestYearId = harvestYearDestinationId;
                    newIslet.Id = Guid.NewGuid();
                    newIslet.Aspect = null;
                    newIslet.PACMotivationId = null;
                    newIslet.PACMotivationJustification = string.Empty;
                    newIslet.PACReferenceIsletNumber = string.Empty;
                    newIslet.IsModifiedToExportOnTelepac = false;

                    if (!isletSource.MapObjectId.IsNullOrEmpty())
                    {
                        Guid initialMapObjectId = isletSource.MapObjectId;
                        existingIsletMapObjIds.Add(isletSource.MapObjectId);
                        newIslet.MapObjectId = Guid.NewGuid();
                        isletMapObjectIdDictionary.Add(initialMapObjectId, newIslet.MapObjectId);
                    }

                    //add new islet to collection to insert in database
                    br.Value.Add(newIslet);
                }
            }

            List<PVMapObject> existingMapObjectsToCopy = new List<PVMapObject>();
            // Stays Guid.Empty when no copied islet has a map shape, or when the islet system
            // sheet is not found; the caller then looks the sheet up again when it needs it.
            sheetIsletId = Guid.Empty;
            if (existingIsletMapObjIds.Any())
            {
                BusinessResult businessResult = new BusinessResult();
                sheetIsletId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.Islet, null, businessResult);
                br.Merge(businessResult);
                if (!sheetIsletId.IsNullOrEmpty())
                {
                    existingMapObjectsToCopy = MapObjectDalService.LoadMapObjects(existingIsletMapObjIds, sheetIsletId);
                    // Loaded map objects still carry their source ids; each is renamed to the new
                    // id chosen for its copied islet, so the shapes are stored as new map objects
                    // linked to the new islets.
                    existingMapObjectsToCopy.ForEach(mapObject => mapObject.Id = isletMapObjectIdDictionary[mapObject.Id]);
                }
            }

            IsletDalService isletService = new IsletDalService();
            br.Merge(isletService.AddIslets(br.Value, existingMapObjectsToCopy, sheetIsletId));
            return br;
        }

        /// <summary>
        /// Returns existing Islets
        /// </summary>
        /// <param name="farmIds">Farm ids</param>
        /// <param name="harvestYearId">Harvest year id</param>
        /// <param name="kind">Islet Kind</param>
        /// <param name="br">Business result</param>
        /// <returns>Existing Islets</returns>
        private static IsletCollection GetExistingIslets(List<Guid> farmIds, Guid harvestYearId, PVIsletKinds kind, BusinessResult br)
        {
            return IsletDalService.LoadNoSync(IsletFilter.CreateFromFarmsHarvestYear(farmIds, harvestYearId, kind), null, br);
        }

        /// <summary>
        /// Checks if there are existing plots
        /// </summary>
        /// <param name="farmIds">Farm ids</param>
        /// <param name="harvestYearDestinationId">Destination harvest year id</param>
        /// <returns>Business result</returns>
        private static BusinessResult CheckExistingParcels(List<Guid> farmIds, Guid harvestYearDestinationId)
        {
            BusinessResult br = new BusinessResult();
            // Counting uses the destination year only; any existing plot of kind Plot on these
            // farms raises a critical violation.
            if(PlotDalService.CountFarmPlots(farmIds, harvestYearDestinationId, null, PVPlotKinds.Plot, false, br) > 0)
            {
                br.Violations.Add(EntityRef.MultiUserPotentialError, BusinessViolationLevel.Critic, "Core.Parcels.Plot.%Activity%.Message.ParcelsGenerationUnicityError");
            }
            return br;
        }

        /// <summary>
        /// Initialize a new plot from an islet
        /// </summary>
        /// <param name="isletsDestination">Source islet</param>
        /// <param name="harvestYearDestinationId">Destination harvest year</param>
        /// <param name="mapObjectIdsToCopy">Map object ids to copy</param>
        /// <param name="mapObjectIdAssociations">Association between source map object id and new map object id</param>
        /// <param name="functionManager">Function manager</param>
        /// <returns></returns>
        private static BusinessResult<PlotCollection> InitializePlotsFromIslets(IsletCollection isletsDestination, Guid harvestYearDestinationId, List<Guid> mapObjectIdsToCopy, Dictionary<Guid, Guid> mapObjectIdAssociations, FunctionManager functionManager)
        {
            BusinessResult<PlotCollection> br = new BusinessResult<PlotCollection>();

            //Get main plot image
            BusinessResult<Guid> mainImageIdBr = GetMainPlotImageId();
            br.Merge(mainImageIdBr);
            if (br.HasViolations())
            {
                return br;
            }
            Guid mainPlotImageId = mainImageIdBr.Value;

            //Get All Spread Equipment Kinds
            SPEKindCollection SPEKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Complete, null, br);
            if (br.HasViolations())
            {
                return br;
            }

            //Get All ZNT Kinds
            ZNTKindDalService znrService = new ZNTKindDalService();
            ZNTKindCollection ZNTKinds = znrService.LoadZNTKinds(true, null, br);
            if (br.HasViolations())
            {
                return br;
            }

            //Get HarvestYears
            HarvestYearDalService harvestYearService = new HarvestYearDalService();
            HarvestYearCollection harvestYears = harvestYearService.LoadHarvestYears(new List<Guid>() { harvestYearDestinationId }, new HarvestYearFilter() { LoadingLevel = LoadingLevel.Complete }, br);
            // IsSuccess is checked here rather than HasViolations; harvestYears[0] below assumes
            // the destination year was found.
            if (!br.IsSuccess)
            {
                return br;
            }
            HarvestYear harveastYear = harvestYears[0];

            PlotCollection newPlots = new PlotCollection();
            foreach (Islet islet in isletsDestination)
            {
                Plot newPlot = new Plot();

                //Handle map object
                if (!islet.MapObjectId.IsNullOrEmpty())
                {
                    mapObjectIdsToCopy.Add(islet.MapObjectId);
                    newPlot.MapObjectId = Guid.NewGuid();
                    // The key is the new plot map object id and the value is the islet map object
                    // id it is copied from, the reverse of the islet dictionary in
                    // AddUnexistingIslets.
                    mapObjectIdAssociations.Add(newPlot.MapObjectId, islet.MapObjectId);
                }

                //Initialize basic informations
                br.Merge(InitializePlotDescription(newPlot, islet, functionManager));
                if (br.HasViolations())
                {
                    return br;
                }
                // Without an islet name the plot gets a localized default text built from the
                // islet code.
                newPlot.PlotDescription.Name = !string.IsNullOrEmpty(islet.Name) ? islet.Name : Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.FieldNumber", islet.Code);

                newPlot.PlotSurfaces = new PlotSurfaces();
                newPlot.PlotSurfaces.PlanSurface = PlotDalService.ConvertIsletSurfaceToPlotSurface(islet.PlanSurface, null, br);
                if (br.HasViolations())
                {
                    return br;
                }

                decimal? gestionSurfaceConvert = PlotDalService.ConvertIsletSurfaceToPlotSurface(islet.Surface, null, br);
                if (br.HasViolations())
                {
                    return br;
                }

                // Management surface wins; plan surface is the fallback. For example Surface 0 and
                // PlanSurface 3.5 gives 3.5; both null gives 99.99.
                if (gestionSurfaceConvert.HasValue && gestionSurfaceConvert > 0)
                {
                    newPlot.PlotSurfaces.Surface = gestionSurfaceConvert.Value;
                }
                else
                {
                    if (newPlot.PlotSurfaces.PlanSurface.HasValue && newPlot.PlotSurfaces.PlanSurface > 0)
                    {
                        newPlot.PlotSurfaces.Surface = newPlot.PlotSurfaces.PlanSurface.Value;
                    }
                    else
                    {
                        //Initialize surface to high value
                        newPlot.PlotSurfaces.Surface = 99.99m;
                    }
                }

                // The unit result is merged but not checked, so a failure here does not stop the
                // loop.
                newPlot.PlotSurfaces.SurfaceUnitId = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.AgriculturalAndNaturalSurfaces, null, out BusinessResult unitBr).Id;
                br.Merge(unitBr);
                newPlot.PlotDescription.ImageId = mainPlotImageId;

                //Initialize crop
                InitializePlotCrop(newPlot);

                //Initialize Spreading Surfaces
                InitializeSpreadingSurfaces(newPlot, SPEKinds, ZNTKinds);

                //Initialize Estimated Dates
                PlotRule.InitializeEstimatedDates(newPlot.PlotCrop, harveastYear.YearId, FunctionManagerServerHelper.GetSolutionCountryCode());

                newPlots.Add(newPlot);
            }

            br.Value = newPlots;
            return br;
        }

        /// <summary>
        /// Initializes a plot description with basic informations
        /// </summary>
        /// <param name="newPlot">New plot</param>
        /// <param name="islet">Source Islet</param>
        /// <param name="functionManager">Function manager</param>
        private static BusinessResult InitializePlotDescription(Plot newPlot, Islet islet, FunctionManager functionManager)
        {
            BusinessResult br = new BusinessResult();

            newPlot.Id = Guid.NewGuid();
            newPlot.PlotDescription = new PlotDescription();
            newPlot.PlotDescription.FarmId = islet.FarmId;
            newPlot.PlotDescription.IsletId = islet.Id;
            newPlot.PlotDescription.EDICode = string.Empty;
            //Association between harvest year and plot is direct, year of harvest only allows to easily find old plots.
            newPlot.PlotDescription.HarvestYearId = islet.HarvestYearId;
            //Set plot city from islet
            newPlot.PlotDescription.CityId = islet.CityId;

            //Assign city if no other one is already assigned
            if (string.IsNullOrEmpty(newPlot.PlotDescription.CityId))
            {
                Guid? cityId;
                if (islet.MapObjectId.IsNullOrEmpty())
                {
                    //Set plot main city from set up city
                    cityId = new CityPVDalService().GetCityId(newPlot.PlotDescription.FarmId, br);
                }
                else
                {
                    //Load map object for the given islet
                    PVMapObject mapObject = PV.Core.Map.MapObjectDalService.LoadMapObjects(new List<Guid>() { islet.MapObjectId }, SheetDalService.GetSystemSheetId(SheetBusinessKindKind.Islet, null, br), br).First();
                    //Get city from map object
                    bool rightTypeCreation = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "31") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "31");
                    cityId = new CityPVDalService().GetCityIdForPlot(mapObject, newPlot.PlotDescription.FarmId, rightTypeCreation, br);
                }
                if (!cityId.IsNullOrEmpty())
                {
                    newPlot.PlotDescription.CityId = cityId.Value.ToString();
                }
            }
            return br;
        }

        /// <summary>
        /// Initializes a plot crop
        /// </summary>
        /// <param name="newPlot">New Plot</param>
        private static void InitializePlotCrop(Plot newPlot)
        {
            newPlot.PlotCrop = new PlotCrop();
            newPlot.PlotCrop.YieldHistory = new PlotYieldHistory();
            newPlot.PlotCrop.CropDestinationId = null;
            newPlot.PlotCrop.ObjectiveYield = null;
            newPlot.PlotCrop.YieldUnitId = null;
            // PlotSupportId for link with handling
            newPlot.PlotDescription.SupportId = Guid.NewGuid();
            newPlot.PlotCrop.ResidueYield = null;
            newPlot.PlotCrop.ResidueYieldUnitId = null;
            newPlot.PlotCrop.IsExportedGrapeStalks = false;
            // A new plot is its own main plot.
            newPlot.PlotCrop.MainPlotId = newPlot.Id;
            newPlot.PlotCrop.PVPlotKindId = 1;
            newPlot.PlotCrop.AttachmentKind = AttachmentKind.NotApplicable;
        }

        /// <summary>
        /// Initializes spreading surface
        /// </summary> 
        /// <param name="newPlot">New Plot</param>
        /// <param name="SPEKinds">List of SPE Kinds</param>
        /// <param name="ZNTKinds">List of ZNT Kinds</param>
        private static void InitializeSpreadingSurfaces(Plot newPlot, SPEKindCollection SPEKinds, ZNTKindCollection ZNTKinds)
        {
            //Spreading surfaces
            newPlot.PlotSurfaces.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();
            int i = 1;
            foreach (SPEKind SPEKind in SPEKinds)
            {
                PlotSPESpreadingSurface plotSPESpreadingSurface = new PlotSPESpreadingSurface();
                plotSPESpreadingSurface.SPEKindName = SPEKind.Name;
                // SPE order is the position in the loaded collection, starting at 1; ZNT order
                // below is taken from the kind itself.
                plotSPESpreadingSurface.Order = i;
                // Every spreading surface starts equal to the plot surface, so this must run after
                // PlotSurfaces.Surface is set.
                plotSPESpreadingSurface.SpreadingSurface = newPlot.PlotSurfaces.Surface;
                i = i + 1;
                newPlot.PlotSurfaces.PlotSPESpreadingSurfaces.Add(plotSPESpreadingSurface);
            }

            newPlot.PlotSurfaces.PlotZNTSpreadingSurfaces = new PlotZNTSpreadingSurfaceCollection();

            foreach (ZNTKind ZNTKind in ZNTKinds)
            {
                PlotZNTSpreadingSurface plotZNTSpreadingSurface = new PlotZNTSpreadingSurface();
                plotZNTSpreadingSurface.ZNTKindId = ZNTKind.Id;
                plotZNTSpreadingSurface.Order = ZNTKind.Order;
                plotZNTSpreadingSurface.Name = ZNTKind.Name;
                plotZNTSpreadingSurface.SpreadingSurface = newPlot.PlotSurfaces.Surface;

                newPlot.PlotSurfaces.PlotZNTSpreadingSurfaces.Add(plotZNTSpreadingSurface);
            }
        }

        /// <summary>
        /// Gets the first picture
        /// </summary>
        /// <returns>BusinessResult with Id of the Main picture</returns>
        private static BusinessResult<Guid> GetMainPlotImageId()
        {
            BusinessResult<Guid> br = new BusinessResult<Guid>();
            BusinessResult businessResultImage;
            // The first non-null image for the plot concept is used; with none, the value is
            // Guid.Empty.
            ImageCollection imageCollection = new ImageLibraryService().LoadImagesByConcept(Concept.Plot, out businessResultImage);
            br.Merge(businessResultImage);

            br.Value = imageCollection
                .Where(image => image != null)
                .Select(item => item.Id)
                .FirstOrDefault();
            return br;
        }
        #endregion
    }
}
