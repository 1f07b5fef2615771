using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.Progiciel.Data;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System.Transactions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;

namespace Lanlavik.PV.Core.Map.Secondary
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// The class has no fields and every copy helper is static, so each call creates its own DAL
    /// services, sessions and BusinessResult, and nothing is shared between calls.
    /// </summary>
    public class InputSecondaryObjectService : ServiceBase, IInputSecondaryObjectService
    {
        /// <summary>
        /// Returns the number of secondary objects matching filter, as computed by
        /// SecondaryObjectDalService.Count. Unlike DetailedCount and GetIds it does not look up
        /// filter.SheetRightLinkLevel first, so whatever level the caller put in the filter is used
        /// as given.
        /// </summary>
        public BusinessResult<int> Count(SecondaryObjectFilter filter)
        {
            var br = new BusinessResult<int>();

            // The session and the DAL service share br, so any error the DAL records makes
            // br.IsSuccess false and keeps Complete from running below.
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                br.Value = service.Count(filter);

                // Complete is reached only on success; on failure the session is disposed without
                // it and br, carrying the errors, is still returned to the caller.
                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Counts matching secondary objects broken down by geometry type. The sheet's right link
        /// level is looked up on the same connection and written into the caller's filter before
        /// counting, so the filter object passed in is modified.
        /// </summary>
        public BusinessResult<GeometryTypeCount> DetailedCount(SecondaryObjectFilter filter)
        {
            var br = new BusinessResult<GeometryTypeCount>();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                // Set before the count so the DAL receives the level that belongs to
                // filter.SheetId; the lookup uses the session connection and reports its errors
                // into the same br.
                filter.SheetRightLinkLevel = SheetDalService.GetRightLinkLevel(dataSession.Connection as Connect, br, filter.SheetId);

                br.Value = service.DetailedCount(filter);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Returns the ids of matching secondary objects; nbToLoad is passed through unchanged to
        /// the DAL, null included. Like DetailedCount, it overwrites filter.SheetRightLinkLevel
        /// from filter.SheetId before querying.
        /// </summary>
        public BusinessResult<List<Guid>> GetIds(SecondaryObjectFilter filter, int? nbToLoad)
        {
            var br = new BusinessResult<List<Guid>>();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                filter.SheetRightLinkLevel = SheetDalService.GetRightLinkLevel(dataSession.Connection as Connect, br, filter.SheetId);

                br.Value = service.GetIds(filter, nbToLoad);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Loads full secondary objects matching filter. The caller's SheetRightLinkLevel is used
        /// as given, and br.Value is a list, never null, even when the load fails.
        /// </summary>
        public BusinessResult<List<SecondaryObject>> Load(SecondaryObjectFilter filter)
        {
            var br = new BusinessResult<List<SecondaryObject>>();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                // Created before the load because the DAL fills the list passed to it instead of
                // returning one.
                br.Value = new List<SecondaryObject>();

                service.Load(filter, br.Value);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Inserts the given secondary objects with their map objects at the given right link level
        /// inside one session, so Complete covers the whole list or is skipped for all of it.
        /// </summary>
        public BusinessResult Add(IList<SecondaryObjectMapObject> secObjects, RightLinkLevel level)
        {
            var br = new BusinessResult();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                service.Add(secObjects, level);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Same session pattern as Add, but calls the DAL Update for the whole list at the given
        /// level.
        /// </summary>
        public BusinessResult Update(IList<SecondaryObjectMapObject> secObjects, RightLinkLevel level)
        {
            var br = new BusinessResult();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                service.Update(secObjects, level);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Deletes secondary objects matching filter; nbToDelete is forwarded unchanged to the DAL.
        /// </summary>
        public BusinessResult Delete(SecondaryObjectFilter filter, int? nbToDelete)
        {
            var br = new BusinessResult();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                service.Delete(filter,nbToDelete);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Turns each source secondary object into a new plot on the destination farm and harvest
        /// year. Shared data (harvest year, plot icon, surface unit and its conversion value, SPE
        /// and ZNT kinds, function rights) is loaded once. Each item then gets a plot initialized
        /// through PlotRule, a city, a converted surface, an EDI code, a name and spreading
        /// surfaces, and is checked with CheckPlot. Nothing is written until every item passes;
        /// then all plots are added in one AddPlots call.
        /// </summary>
        private static CopyToResult CopyToPlots(List<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult businessResult)
        {
            var result = new CopyToResult();
            var loadService = new LoadListService();

            var filter = new LookupHarvestYearFilter()
            {
                LoadingLevel = LoadingLevel.Medium,
                IdsToLoad = new HashSet<Guid>() { settings.DestinationHarvestYearId }
            };
            // Each loader hands back its own BusinessResult through br, which is merged into
            // businessResult and checked before the next step.
            BusinessResult br;
            // First throws if no harvest year comes back for DestinationHarvestYearId; the year's
            // YearId is used later for plot initialization and estimated dates.
            var harvestYear = loadService.LoadHarvestYears(filter, out br).First();
            businessResult.Merge(br);
            if (!businessResult.IsSuccess)
                return result;

            var imageLibraryService = new ImageLibraryService();

            var images = imageLibraryService.LoadImagesByConcept(Concept.SIG_Plot, out br);
            businessResult.Merge(br);
            if (!businessResult.IsSuccess)
                return result;

            // Picks the plot icon whose IdResource equals the given key; First throws
            // InvalidOperationException when no image of the SIG_Plot concept has it.
            var plotImageId = images.Where(image => image.IdResource == "IconeParcellePrincipale").Select(image => image.Id).First();

            var unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Surface1, null, out br);
            businessResult.Merge(br);
            if (businessResult.IsSuccess == false)
                return result;

            // Divisor applied to MapObject.Area in the loop. It stays 1 when no Surface1 unit is
            // configured, so the raw area is kept; with a conversion value of 10000, an area of
            // 25000 becomes a surface of 2.5.
            decimal cf = 1;
            if (unit != null)
                cf = UnitHelperService.GetConvertionValue(unit.Id, null, businessResult);


            // SPE and ZNT kinds are loaded once here and copied into every plot's spreading
            // surfaces inside the loop.
            var spes = PlotDalService.LoadSPEKinds(LoadingLevel.Medium, null, businessResult);
            if (!businessResult.IsSuccess)
                return result;

            var zntKinds = new ZNTKindDalService().LoadZNTKinds(true, null, businessResult);
            if (!businessResult.IsSuccess)
                return result;

            List<PlotMapObject> plotMapObjects = new List<PlotMapObject>();

            // Starts false and becomes true only if some non-trace item has no name and gets a
            // generated one.
            result.NameGenerated = false;
            // Holds the last EDI code assigned in this batch, stripped of '#' and '$', so a
            // colliding code can be incremented from it.
            var code = string.Empty;
            // The function set is loaded once and read both for the init parameters and for the
            // "31" right check made for each item.
            var fm = ComputeRightDalService.GetFunctions(null, businessResult);
            if (businessResult.IsSuccess == false)
                return result;

            // Only functions that exist in fm are collected; this list is what CheckPlot receives
            // for every plot.
            var functions = new List<FunctionPV>();

            // A missing function leaves its variable null, which the loop treats the same as a
            // function whose RightType is None.
            var pacfunction = fm.GetFunction("183") as FunctionPV;
            if (pacfunction != null)
                functions.Add(pacfunction);

            var pacmanagedfunction = fm.GetFunction("138") as FunctionPV;
            if (pacmanagedfunction != null)
                functions.Add(pacmanagedfunction);

            var perfunction = fm.GetFunction("275") as FunctionPV;
            if (perfunction != null)
                functions.Add(perfunction);

            var cityService = new CityPVDalService();

            var plotRule = new PlotRule();
            // The loop only builds and checks plots in memory; any failure returns before
            // AddPlots, so nothing from the batch is stored.
            foreach (SecondaryObjectMapObject item in src)
            {
                PlotMapObject plotMapObject = new PlotMapObject();
                plotMapObject.Plot = new Plot();

                // initialize plot due to dependency between rights and plot properties
                var parameters = new InitPlotParameters();
                // Rights on pacfunction, pacmanagedfunction and perfunction switch on the matching
                // init parameters. IsPACManaged is explicitly reset to false first, while
                // SpecificAreaKind and IsPERManaged keep the InitPlotParameters defaults when the
                // right is absent.
                if (pacfunction != null && pacfunction.RightType != RightType.None)
                    parameters.SpecificAreaKind = SpecificAreaKind.Injected;

                parameters.IsPACManaged = false;
                if (pacmanagedfunction != null)
                    if (pacmanagedfunction.RightType != RightType.None)
                        parameters.IsPACManaged = true;
                if (perfunction != null && perfunction.RightType != RightType.None)
                    parameters.IsPERManaged = true;

                // Trace kind only when GenerateTrace is true; the same choice is repeated for
                // PVPlotKindId further down.
                parameters.PVPlotKind = settings.GenerateTrace == true
                                            ? PVPlotKinds.Trace
                                            : PVPlotKinds.Plot;

                parameters.FarmId = settings.DestinationFarmId;
                parameters.HarvestYear = harvestYear.YearId;

                // m² by default
                if (unit != null)
                    parameters.SurfaceUnitId = unit.Id;
                // SIEX management is switched on only when the solution country code equals the FR
                // code.
                parameters.IsSIEXManaged = FunctionManagerServerHelper.GetSolutionCountryCode() == CountryCode.FR.ToString();

                // Runs before the explicit assignments below, so those assignments take precedence
                // over whatever defaults it sets.
                plotRule.InitializeDefaultValues(plotMapObject.Plot, parameters);

                plotMapObject.Plot.Id = Guid.NewGuid();
                // InitializeDefaultValues may leave PlotDescription null; a new one is created so
                // the description fields can be assigned.
                if (plotMapObject.Plot.PlotDescription == null)
                    plotMapObject.Plot.PlotDescription = new PlotDescription();
                plotMapObject.Plot.PlotDescription.FarmId = settings.DestinationFarmId;
                plotMapObject.Plot.PlotDescription.HarvestYearId = settings.DestinationHarvestYearId;

                // Recomputed for each item though it depends only on fm; true when function "31"
                // allows creation or adding from the referential, and passed to the city lookup.
                var right = FunctionManagerServerHelper.IsRightTypeCreation(fm, "31") ||
                            FunctionManagerServerHelper.IsRightTypeAddFromReferential(fm, "31");
                // The city is derived from the item's map object for the destination farm; the
                // returned id is stored as a string.
                plotMapObject.Plot.PlotDescription.CityId = cityService.GetCityIdForPlot(item.MapObject, settings.DestinationFarmId, right, businessResult).ToString();
                if (!businessResult.IsSuccess)
                    return result;

                plotMapObject.Plot.PlotSurfaces.Surface = (decimal)item.MapObject.Area / cf;

                plotMapObject.Plot.PlotDescription.ImageId = plotImageId;
                plotMapObject.Plot.PlotDescription.Comment = item.SecondaryObject.Comment;
                // Each plot gets its own new SupportId, and below it is set as its own MainPlotId.
                plotMapObject.Plot.PlotDescription.SupportId = Guid.NewGuid();

                plotMapObject.Plot.PlotCrop.MainPlotId = plotMapObject.Plot.Id;
                plotMapObject.Plot.PlotCrop.PVPlotKindId = settings.GenerateTrace == true ? (int)PVPlotKinds.Trace : (int)PVPlotKinds.Plot;

                // Estimated dates depend on the harvest year and the solution country code.
                PlotRule.InitializeEstimatedDates(plotMapObject.Plot.PlotCrop, harvestYear.YearId, FunctionManagerServerHelper.GetSolutionCountryCode());

                // The code is checked against plots already built in this batch, since none of
                // them is stored before AddPlots.
                var newCode = PlotDalService.GetNewPlotCode(plotMapObject.Plot, null, businessResult);
                if (!businessResult.IsSuccess)
                    return result;

                // First use of newCode in the batch: store it as is and remember it without '#'
                // and '$'. On a collision the remembered code is parsed and incremented. Example:
                // newCode "#12" is kept for the first plot and code becomes "12"; a second plot
                // getting "#12" receives "13" and a third "14". Convert.ToInt32 throws
                // FormatException if the stripped code is not numeric, and with an empty code the
                // EDICode from initialization is kept.
                if (plotMapObjects.FirstOrDefault(f => f.Plot.PlotDescription.EDICode == newCode) == null)
                {
                    plotMapObject.Plot.PlotDescription.EDICode = newCode;
                    code = newCode;
                    code = code.Replace("#", "");
                    code = code.Replace("$", "");
                }
                else
                {
                    if (code.IsNullOrEmpty() == false)
                    {
                        var nb = Convert.ToInt32(code, CultureInfo.InvariantCulture);
                        code = (nb + 1).ToString(CultureInfo.InvariantCulture);
                        plotMapObject.Plot.PlotDescription.EDICode = code;
                    }
                }

                // Only non-trace plots can set NameGenerated; trace plots keep an empty name
                // instead of a generated one.
                if (string.IsNullOrEmpty(item.SecondaryObject.Name) &&
                    settings.GenerateTrace == false)
                {
                    result.NameGenerated = true;
                }

                if (settings.GenerateTrace == false)
                {   
                    // An unnamed plot gets the resource label, a space and the plot's EDICode,
                    // which is why the code is assigned before the name.
                    plotMapObject.Plot.PlotDescription.Name = string.IsNullOrEmpty(item.SecondaryObject.Name) == false
                                                ? item.SecondaryObject.Name
                                                : ApplicationResources.Instance.GetString(@"Core.Parcels.Plot.InputPlotForm.Field")
                                                        + " "
                                                        + plotMapObject.Plot.PlotDescription.EDICode;
                }
                else
                {
                    // trace name, codes, etc are always generated
                    plotMapObject.Plot.PlotDescription.Name = string.IsNullOrEmpty(item.SecondaryObject.Name) == false
                                                ? item.SecondaryObject.Name
                                                : string.Empty;
                }

                // Init spe kinds
                plotMapObject.Plot.PlotSurfaces.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();
                // SPE surfaces are numbered 1, 2, 3 and so on in the order LoadSPEKinds returned
                // them, and each starts with the full plot surface.
                var order = 1;
                foreach (var speKind in spes)
                {
                    var speSPE = new PlotSPESpreadingSurface();
                    speSPE.SPEKindName = speKind.Name;
                    speSPE.Order = order;
                    speSPE.SpreadingSurface = plotMapObject.Plot.PlotSurfaces.Surface;
                    plotMapObject.Plot.PlotSurfaces.PlotSPESpreadingSurfaces.Add(speSPE);
                    order++;
                }

                // Init znt kinds
                plotMapObject.Plot.PlotSurfaces.PlotZNTSpreadingSurfaces = new PlotZNTSpreadingSurfaceCollection();
                // ZNT surfaces keep each kind's own Order instead of a counter, and also start
                // with the full plot surface.
                foreach (var zntKind in zntKinds)
                {
                    var plotKindZNT = new PlotZNTSpreadingSurface();
                    plotKindZNT.ZNTKindId = zntKind.Id;
                    plotKindZNT.Order = zntKind.Order;
                    plotKindZNT.Name = zntKind.Name;
                    plotKindZNT.SpreadingSurface = plotMapObject.Plot.PlotSurfaces.Surface;
                    plotMapObject.Plot.PlotSurfaces.PlotZNTSpreadingSurfaces.Add(plotKindZNT);
                }

                // The source MapObject instance is reused: its Id becomes the plot's new
                // MapObjectId and it moves to the destination kind and sheet, so the caller's
                // source list sees these changes.
                plotMapObject.Plot.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                plotMapObject.Plot.MapObjectId = Guid.NewGuid();
                plotMapObject.MapObject = item.MapObject;
                plotMapObject.MapObject.Id = plotMapObject.Plot.MapObjectId;
                plotMapObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                plotMapObject.MapObject.SheetId = settings.DestinationSheetId;

                // Checked for each plot with the functions collected above; the first failing plot
                // stops the whole copy.
                businessResult.Merge(plotRule.CheckPlot(plotMapObject.Plot, functions));
                if (!businessResult.IsSuccess)
                    return result;

                plotMapObjects.Add(plotMapObject);
            }

            // One batch insert of all plots and their map objects on the destination sheet, using
            // the default UnitConversionMode.
            PlotDalService.AddPlots(plotMapObjects.Select(item => item.Plot).ToList(), plotMapObjects.Select(item => item.MapObject).ToList(), settings.DestinationSheetId, default(UnitConversionMode), null, businessResult, true);
            if (!businessResult.IsSuccess)
                return result;

            // Both id lists follow source order, one entry per copied item.
            result.CopiedMapObjectIds = plotMapObjects.Select(item => item.Plot.MapObjectId).ToList();
            result.CopiedIds = plotMapObjects.Select(item => item.Plot.Id).ToList();

            return result;
        }

        /// <summary>
        /// Turns each source object into a new islet on the destination farm and harvest year,
        /// using the first SIG_Islet image and IsletRule defaults. Codes are assigned afterwards to
        /// the whole batch through IsletRuleService, with AN codes as well when function "239"
        /// carries a right, and then all islets are added in one AddIslets call. NameGenerated is
        /// always reported true here.
        /// </summary>
        private static CopyToResult CopyToIslets(IList<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            result.NameGenerated = true;

            var dalService = new IsletDalService();
            var cityPVDalService = new CityPVDalService();
            var rule = new IsletRule();

            // Returns an empty result at once if br already holds a failure passed in by the
            // caller.
            if (!br.IsSuccess)
                return result;

            var functionManager = ComputeRightDalService.GetFunctions(null, br);

            // Computed once for the batch and passed to each city lookup.
            var right = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "31") ||
                            FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "31");

            bool fISLA = functionManager.GetFunction("239").RightType != RightType.None;

            var iletImageLibraryService = new ImageLibraryService();
            BusinessResult imageBr;
            var iletImages = iletImageLibraryService.LoadImagesByConcept(Concept.SIG_Islet, out imageBr);
            br.Merge(imageBr);
            if (!br.IsSuccess)
                return result;

            var islets = new List<IsletMapObject>();
            foreach (var item in src)
            {
                var isletMapObject = new IsletMapObject();
                isletMapObject.Islet = new Islet();

                var cityId = cityPVDalService.GetCityIdForPlot(item.MapObject, settings.DestinationFarmId, right, br);
                if (!br.IsSuccess)
                    return result;

                // iletImages[0] must exist, since an empty image list makes this indexer throw.
                // The kind is Trace when GenerateTrace is true, otherwise Islet.
                rule.InitializeDefaultValues(isletMapObject.Islet, settings.DestinationFarmId, settings.DestinationHarvestYearId, cityId.ToString(), iletImages[0].Id, settings.GenerateTrace == true ? PVIsletKinds.Trace : PVIsletKinds.Islet);

                // The name is copied as is, null or empty included; no label is generated for
                // islets.
                isletMapObject.Islet.Name = item.SecondaryObject.Name;
                isletMapObject.Islet.Comment = item.SecondaryObject.Comment;
                isletMapObject.Islet.MapObjectId = Guid.NewGuid();
                isletMapObject.MapObject = item.MapObject;
                isletMapObject.MapObject.Id = isletMapObject.Islet.MapObjectId;
                isletMapObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                isletMapObject.MapObject.SheetId = settings.DestinationSheetId;

                islets.Add(isletMapObject);
            }

            // code pour l'import sinon code par défaut  #,$#... sans EDI code spécifique et rien de sélectionné
            IsletRuleService.AssignCode(islets.Select(item => item.Islet), null, null, br);

            // Runs after AssignCode, over the same islet sequence, only when fISLA is true.
            if (fISLA)
            {
                IsletRuleService.AssignANCode(islets.Select(item => item.Islet), null, null, br);
            }

            // AddIslets returns its own BusinessResult, which is merged into br before the check.
            br.Merge(dalService.AddIslets(islets.Select(item => item.Islet).ToList(), islets.Select(item => item.MapObject).ToList(), settings.DestinationSheetId, null));
            if (!br.IsSuccess)
                return result;

            result.CopiedMapObjectIds = islets.Select(item => item.Islet.MapObjectId).ToList();
            result.CopiedIds = islets.Select(item => item.Islet.Id).ToList();

            return result;
        }

        /// <summary>
        /// Turns each source object into a new soil analysis for the destination farm group.
        /// Default units for every measured element are resolved through GetDefaultUnit from
        /// analysis data loaded once; each analysis is initialized by SoilAnalysisRule, named,
        /// checked for uniqueness, and all are added in one AddSoilAnalyses call.
        /// </summary>
        private static CopyToResult CopyToSoilAnalysis(IList<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            result.NameGenerated = false;

            var analysisDalService = new SoilAnalysisDalService();
            // Counts only unnamed items, numbering their generated names from 1.
            int cpt = 0;
            var analysisDatas = analysisDalService.LoadAnalysisDatas(br);
            if (!br.IsSuccess)
                return result;

            BusinessResult tmpBr;
            var soilImages = new ImageLibraryService().LoadImagesByConcept(Concept.SIG_SoilAnalysis, out tmpBr);
            br.Merge(tmpBr);
            // First throws if no SIG_SoilAnalysis image was loaded; the same image id is used for
            // every analysis.
            Guid imageId = soilImages.First().Id;

            var soilAnalysisMapObjects = new List<SoilAnalysisMapObject>();
            var pageRule = new SoilAnalysisRule();
            var ruleService = new SoilAnalysisRuleService();
            foreach (var item in src)
            {
                var soilAnalysisMapObject = new SoilAnalysisMapObject();
                soilAnalysisMapObject.SoilAnalysis = new Common.Analysis.SoilAnalysis.SoilAnalysis();

                soilAnalysisMapObject.SoilAnalysis.Id = Guid.NewGuid();

                // A new parameter set per item. AnalysisDate reads DateTime.Now each time, so
                // items in one batch can get slightly different dates; CollectDate and the
                // micronutrient method ids are left null.
                var initParameters = new SoilAnalysisInitialization()
                {
                    FarmGroupId = settings.DestinationFarmGroupId,
                    AnalysisDate = DateTime.Now,
                    CollectDate = null,
                    ImageId = imageId,
                    ClayUnitId = GetDefaultUnit(GranulometricAnalysisDatas.Clay.StringValueOf(), analysisDatas),
                    CoarseSandUnitId = GetDefaultUnit(GranulometricAnalysisDatas.CoarseSand.StringValueOf(), analysisDatas),
                    CoarseSiltUnitId = GetDefaultUnit(GranulometricAnalysisDatas.CoarseSilt.StringValueOf(), analysisDatas),
                    CobbleUnitId = GetDefaultUnit(GranulometricAnalysisDatas.Pebble.StringValueOf(), analysisDatas),
                    FineSandUnitId = GetDefaultUnit(GranulometricAnalysisDatas.FineSand.StringValueOf(), analysisDatas),
                    FineSiltUnitId = GetDefaultUnit(GranulometricAnalysisDatas.FineSilt.StringValueOf(), analysisDatas),
                    GravelUnitId = GetDefaultUnit(GranulometricAnalysisDatas.Gravel.StringValueOf(), analysisDatas),
                    CalciumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Calcium.StringValueOf(), analysisDatas),
                    CECSaturationUnitId = GetDefaultUnit(ElementsAnalysisDatas.CECSaturation.StringValueOf(), analysisDatas),
                    CECUnitId = GetDefaultUnit(ElementsAnalysisDatas.CEC.StringValueOf(), analysisDatas),
                    FreeCaCO3UnitId = GetDefaultUnit(ElementsAnalysisDatas.FreeCaCO3.StringValueOf(), analysisDatas),
                    MagnesiumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Magnesium.StringValueOf(), analysisDatas),
                    OrganicMatterUnitId = GetDefaultUnit(ElementsAnalysisDatas.OrganicMatter.StringValueOf(), analysisDatas),
                    PhosphorusUnitId = GetDefaultUnit(ElementsAnalysisDatas.Phosphorus.StringValueOf(), analysisDatas),
                    PotassiumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Potassium.StringValueOf(), analysisDatas),
                    SodiumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Sodium.StringValueOf(), analysisDatas),
                    SulfurUnitId = GetDefaultUnit(ElementsAnalysisDatas.Sulfur.StringValueOf(), analysisDatas),
                    TotalCaCO3UnitId = GetDefaultUnit(ElementsAnalysisDatas.TotalCaCO3.StringValueOf(), analysisDatas),
                    TotalCarbonUnitId = GetDefaultUnit(ElementsAnalysisDatas.TotalCarbon.StringValueOf(), analysisDatas),
                    TotalNitrogenUnitId = GetDefaultUnit(ElementsAnalysisDatas.TotalNitrogen.StringValueOf(), analysisDatas),
                    NitricNUnitId = GetDefaultUnit(ElementsAnalysisDatas.NitricN.StringValueOf(), analysisDatas),
                    AmmoniacalNUnitId = GetDefaultUnit(ElementsAnalysisDatas.AmmoniaN.StringValueOf(), analysisDatas),
                    MineralNUnitId = GetDefaultUnit(ElementsAnalysisDatas.MineralN.StringValueOf(), analysisDatas),
                    OrganicNUnitId = GetDefaultUnit(ElementsAnalysisDatas.OrganicN.StringValueOf(), analysisDatas),
                    PhosphorusMethodId = 4, //Default= Olsen-Dabin : 4  
                    AluminumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Aluminum.StringValueOf(), analysisDatas),
                    ArsenicUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Arsenic.StringValueOf(), analysisDatas),
                    BoronUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Boron.StringValueOf(), analysisDatas),
                    CadmiumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Cadmium.StringValueOf(), analysisDatas),
                    ChromiumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Chromium.StringValueOf(), analysisDatas),
                    CopperUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Copper.StringValueOf(), analysisDatas),
                    IronUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Iron.StringValueOf(), analysisDatas),
                    LeadUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Lead.StringValueOf(), analysisDatas),
                    ManganeseUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Manganese.StringValueOf(), analysisDatas),
                    MercuryUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Mercury.StringValueOf(), analysisDatas),
                    MolybdenumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf(), analysisDatas),
                    NickelUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Nickel.StringValueOf(), analysisDatas),
                    SeleniumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Selenium.StringValueOf(), analysisDatas),
                    ZincUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Zinc.StringValueOf(), analysisDatas),
                    BoronMethodId= null,
                    CopperMethodId = null, 
                    IronMethodId = null, 
                    ManganeseMethodId = null, 
                    MolybdenumMethodId = null , 
                    ZincMethodId = null 
                };

                pageRule.InitializeDefaultValues(soilAnalysisMapObject.SoilAnalysis, initParameters);

                // Example: source names "A", "", "" give "A", then the label followed by 1, then
                // the label followed by 2, since the counter skips named items.
                if (!string.IsNullOrEmpty(item.SecondaryObject.Name))
                {
                    soilAnalysisMapObject.SoilAnalysis.Description.Name = item.SecondaryObject.Name;
                }
                else
                {
                    // to avoid exceed name constraint size, first initialize name to item number
                    cpt++;
                    soilAnalysisMapObject.SoilAnalysis.Description.Name = ApplicationResources.Instance.GetString(@"Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.Analysis") + " " + cpt.ToString(CultureInfo.InvariantCulture);
                }
                soilAnalysisMapObject.SoilAnalysis.Description.Comment = item.SecondaryObject.Comment;

                soilAnalysisMapObject.SoilAnalysis.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                soilAnalysisMapObject.SoilAnalysis.MapObjectId = Guid.NewGuid();
                soilAnalysisMapObject.MapObject = item.MapObject;
                soilAnalysisMapObject.MapObject.Id = soilAnalysisMapObject.SoilAnalysis.MapObjectId;
                soilAnalysisMapObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                soilAnalysisMapObject.MapObject.SheetId = settings.DestinationSheetId;

                // Unicity analysis date
                ruleService.CheckSoilAnalysisUnicity(soilAnalysisMapObject.SoilAnalysis, br);
                // A uniqueness failure on any item stops the copy before anything is stored.
                if (!br.IsSuccess)
                    return result;

                soilAnalysisMapObjects.Add(soilAnalysisMapObject);
            }

            // A new empty SoilAnalysisFilter is passed along with the batch; br carries any insert
            // error.
            analysisDalService.AddSoilAnalyses(new SoilAnalysisFilter(), soilAnalysisMapObjects.Select(item => item.SoilAnalysis).ToList(), soilAnalysisMapObjects.Select(item => item.MapObject).ToList(), settings.DestinationSheetId, br);
            if (!br.IsSuccess)
                return result;

            result.CopiedMapObjectIds = soilAnalysisMapObjects.Select(item => item.SoilAnalysis.MapObjectId).ToList();
            result.CopiedIds = soilAnalysisMapObjects.Select(item => item.SoilAnalysis.Id).ToList();
            return result;
        }

        /// <summary>
        /// Parses the analysis data code as an invariant integer and returns the DefaultUnitId of
        /// the first analysis data with that Id. Convert.ToInt32 throws FormatException for a
        /// non-numeric code and First throws InvalidOperationException when nothing matches, so
        /// CopyToSoilAnalysis fails with an exception and not with a br error.
        /// </summary>
        private static Guid GetDefaultUnit(string analysisDataCode, AnalysisDataCollection analysisDatas)
        {
            var id = Convert.ToInt32(analysisDataCode, CultureInfo.InvariantCulture);
            return analysisDatas.Where(analysisData => analysisData.Id == id).Select(analysisData => analysisData.DefaultUnitId).First();
        }

        /// <summary>
        /// Copies source objects into new secondary objects of the destination kind, keeping name
        /// and comment, and adds them in one DAL call at a right link level chosen from the
        /// destination farm group.
        /// </summary>
        private static CopyToResult CopyToSecondaryObjects(IList<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            result.NameGenerated = false;

            // A null or empty DestinationFarmGroupId gives Group level and any other value gives
            // Farm level; only at Farm level is the farm group id stored on each object.
            var level = GuidHelper.IsNullOrEmpty(settings.DestinationFarmGroupId) ? RightLinkLevel.Group : RightLinkLevel.Farm;

            var secSrc = new List<SecondaryObjectMapObject>();
            foreach (SecondaryObjectMapObject item in src)
            {
                SecondaryObjectMapObject secSecObject = new SecondaryObjectMapObject();
                secSecObject.SecondaryObject = new SecondaryObject();
                secSecObject.SecondaryObject.Id = Guid.NewGuid();
                secSecObject.SecondaryObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                secSecObject.SecondaryObject.Name = item.SecondaryObject.Name;
                secSecObject.SecondaryObject.Comment = item.SecondaryObject.Comment;
                secSecObject.SecondaryObject.FarmGroupId = level == RightLinkLevel.Farm ? settings.DestinationFarmGroupId : null;
                secSecObject.SecondaryObject.MapObjectId = Guid.NewGuid();
                secSecObject.MapObject = item.MapObject;
                secSecObject.MapObject.Id = secSecObject.SecondaryObject.MapObjectId;
                secSecObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                secSecObject.MapObject.SheetId = settings.DestinationSheetId;

                secSrc.Add(secSecObject);
            }
            // All copies are added together at the chosen level; ids are reported only if br is
            // still successful afterwards.
            new SecondaryObjectDalService { Br = br }.Add(secSrc, level);
            if (!br.IsSuccess)
                return result;

            result.CopiedMapObjectIds = secSrc.Select(item => item.SecondaryObject.MapObjectId).ToList();
            result.CopiedIds = secSrc.Select(item => item.SecondaryObject.Id).ToList();               

            return result;
        }

        /// <summary>
        /// Turns each source object into a new cadastral plot on the destination farm, with a city
        /// from its map object, a locality from its name or a numbered label, and a surface
        /// converted from the map object area into the cadastral surface unit. When external
        /// variables and mappings are both given, row i of externalVariables goes to the plot built
        /// from src[i], so both lists must share one order and externalVariables needs at least
        /// src.Count rows.
        /// </summary>
        private static CopyToResult CopyToCadastralPlots(List<SecondaryObjectMapObject> src, List<string[]> externalVariables, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            result.NameGenerated = false;

            var cityService = new CityPVDalService();

            // The target unit comes back as its own BusinessResult, whose Value is used for every
            // surface conversion below.
            BusinessResult<Common.List.Unit.Unit> convertedToUnit = CadastralPlotDalService.GetUnit(null, PlotKindSurfaceUnitType.CadastralPlotSurface);
            br.Merge(convertedToUnit);
            if (!br.IsSuccess)
                return result;

            int itemCount = 0;
            var functionManager = ComputeRightDalService.GetFunctions(null, br);

            var right = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "31") ||
                            FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "31");
            // Function "237" is handed to CadastralPlotRule for each plot.
            Function usage = functionManager.GetFunction("237");
            var cadastralPlotMapObjects = new List<CadastralPlotMapObject>();

            // An indexed loop, because i also selects the matching row of externalVariables.
            for (var i = 0; i < src.Count; i++)
            {
                var item = src[i];
                CadastralPlotMapObject cadastralPlotMapObject = new CadastralPlotMapObject();
                cadastralPlotMapObject.CadastralPlot = new CadastralPlot();

                var cityID = cityService.GetCityIdForPlot(item.MapObject, settings.DestinationFarmId, right, br);
                if (!br.IsSuccess)
                    return result;

                CadastralPlotRule.InitializeDefaultValues(cadastralPlotMapObject.CadastralPlot, settings.DestinationFarmId, cityID.ToString(), settings.GenerateTrace, usage);
                cadastralPlotMapObject.CadastralPlot.Id = Guid.NewGuid();
                // Example: names "North", "", "" give "North", then the label followed by 1, then
                // by 2; NameGenerated turns true at the first unnamed item.
                if (!string.IsNullOrEmpty(item.SecondaryObject.Name))
                {
                    cadastralPlotMapObject.CadastralPlot.Locality = item.SecondaryObject.Name;
                }
                else
                {
                    itemCount++;
                    cadastralPlotMapObject.CadastralPlot.Locality = ApplicationResources.Instance.GetString(@"Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlot") + " " + itemCount.ToString(CultureInfo.InvariantCulture);
                    result.NameGenerated = true;
                }

                // The map object area is converted from the reference unit into the
                // CadastralPlotSurface unit, and the Value of that conversion is stored.
                cadastralPlotMapObject.CadastralPlot.Surface = UnitHelper.ConvertFromReferenceUnit(convertedToUnit.Value, Convert.ToDecimal(item.MapObject.Area)).Value;

                cadastralPlotMapObject.CadastralPlot.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                cadastralPlotMapObject.CadastralPlot.MapObjectId = Guid.NewGuid();
                cadastralPlotMapObject.MapObject = item.MapObject;
                cadastralPlotMapObject.MapObject.Id = cadastralPlotMapObject.CadastralPlot.MapObjectId;
                cadastralPlotMapObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                cadastralPlotMapObject.MapObject.SheetId = settings.DestinationSheetId;

                if (externalVariables != null && settings.ExternalVarMappings != null)
                {
                    // The internal var codes are passed in ExternalVarMappings order together with
                    // row i.
                    CadastralPlotRule.SetVariables(cadastralPlotMapObject.CadastralPlot, settings.ExternalVarMappings.Select(item => item.InternalVarCode).ToList(), externalVariables[i]);
                }

                cadastralPlotMapObjects.Add(cadastralPlotMapObject);
            }

            CadastralPlotDalService dalService = new CadastralPlotDalService();
            // One batch insert; its BusinessResult is merged into br before the ids are reported.
            BusinessResult tmpBr = dalService.AddCadastralPlots(new CadastralPlotFilter(), cadastralPlotMapObjects.Select(item => item.CadastralPlot).ToList(), cadastralPlotMapObjects.Select(item => item.MapObject).ToList(), settings.DestinationSheetId);

            br.Merge(tmpBr);
            if (!br.IsSuccess)
                return result;

            result.CopiedMapObjectIds = cadastralPlotMapObjects.Select(item => item.CadastralPlot.MapObjectId).ToList();
            result.CopiedIds = cadastralPlotMapObjects.Select(item => item.CadastralPlot.Id).ToList();

            return result;
        }

        /// <summary>
        /// Copies objects the caller already holds, with optional external variable rows that only
        /// the cadastral branch uses. The CopyToResult from Copy becomes br.Value, and the
        /// NotSupportedException Copy throws for an unhandled destination sheet kind reaches the
        /// caller.
        /// </summary>
        public BusinessResult<CopyToResult> CopySecondaryObjects(List<SecondaryObjectMapObject> source, List<string[]> externalVariables, CopyToSettings settings)
        {
            var br = new BusinessResult<CopyToResult>();
            br.Value = Copy(source, externalVariables, settings, br);
            return br;
        }

        /// <summary>
        /// Loads the objects with the given ids from the source sheet, at that sheet's right link
        /// level, then copies them. br.Value starts as an empty CopyToResult, which is what the
        /// caller gets when loading reports violations or finds nothing.
        /// </summary>
        public BusinessResult<CopyToResult> CopySecondaryObjects(HashSet<Guid> ids, CopyToSettings copyToSettings)
        {
            var br = new BusinessResult<CopyToResult>();

            br.Value = new CopyToResult();

            var sheetRightLinkLevel = SheetDalService.GetRightLinkLevel(null, br, copyToSettings.SourceSheetId);

            var sourceSecObjects = new List<SecondaryObjectMapObject>();
            var dalService = new SecondaryObjectDalService() { Br = br };
            dalService.Load(new SecondaryObjectFilter() { SheetRightLinkLevel = sheetRightLinkLevel, SheetId = copyToSettings.SourceSheetId, Ids = ids }, sourceSecObjects);
            // Nothing loaded, whatever the cause, ends the call here with the empty result,
            // without calling Copy.
            if (br.HasViolations() || sourceSecObjects.Count == 0)
                return br;

            br.Value = Copy(sourceSecObjects, null, copyToSettings, br);
            
            return br;
        }

        /// <summary>
        /// Loads the destination object business kind, reshapes geometries where needed, then
        /// dispatches on the destination sheet kind. First throws InvalidOperationException if the
        /// kind with DestinationObjectBusinessKindId is not returned.
        /// </summary>
        private static CopyToResult Copy(List<SecondaryObjectMapObject> source, List<string[]> externalVariables, CopyToSettings settings, BusinessResult br)
        {
            var objectBusinessKind = ObjectBusinessKindDalService.LoadNoSync(
                            new ObjectBusinessKindFilter()
                            {
                                LoadingLevel = LoadingLevel.Medium,
                                Ids = new HashSet<Guid>() { settings.DestinationObjectBusinessKindId }
                            }, true, null, br).First(item => item.Id == settings.DestinationObjectBusinessKindId);

            foreach (SecondaryObjectMapObject item in source)
            {
                // Reshaping happens only when the destination expects polygons and the source
                // geometry is another type accepted by IsPolygonCompatible; other mismatches pass
                // through unchanged.
                if (item.MapObject.GeometryType != objectBusinessKind.GeometryType && objectBusinessKind.GeometryType == GeometryType.Polygon)
                {
                    if (IsPolygonCompatible(item.MapObject.GeometryType))
                    {
                        // Only the first contour from GetContours becomes the polygon's points, so
                        // any further contours are dropped. The source MapObject's Wkb and
                        // GeometryType are rewritten in place.
                        var sf = (Surface)GeometryBase.FromWKB(item.MapObject.Wkb, item.MapObject.SrsId);
                        var polygon = new Lanlavik.IC.Core.Geometries.Polygon(item.MapObject.SrsId);
                        polygon.Points.AddRange(sf.GetContours().First());                      
                        item.MapObject.GeometryType = GeometryType.Polygon;
                        item.MapObject.Wkb = polygon.ToWKB();
                    }
                }
            }


            // Only Secondary_Mixed overrides GenerateTrace, from whether the destination kind is a
            // trace sheet; the other branches use the value the caller set.
            switch (settings.DestinationSheetKindKind)
            {
                case SheetBusinessKindKind.Secondary_Mixed:
                    settings.GenerateTrace = objectBusinessKind.ObjectKind == ObjectKind.TraceSheet;
                    return CopyToCadastralPlots(source, externalVariables, settings, br);
                case SheetBusinessKindKind.Secondary_Sampling:
                case SheetBusinessKindKind.Secondary_SheetId:
                case SheetBusinessKindKind.Secondary_Observation:
                    return CopyToSecondaryObjects(source, settings, br);
                case SheetBusinessKindKind.Secondary_ExclusionCause:
                    return CopyToExclusionCause(source, settings, br);
                case SheetBusinessKindKind.Secondary_Plot:
                    return CopyToPlots(source, settings, br);
                case SheetBusinessKindKind.Secondary_Islet:
                    return CopyToIslets(source, settings, br);
                case SheetBusinessKindKind.Secondary_SoilAnalysis:
                    return CopyToSoilAnalysis(source, settings, br);
                case SheetBusinessKindKind.Secondary_EmbedZone:
                    return CopyToSIE(source, settings, br);
                case SheetBusinessKindKind.Secondary_SpreadingUnit:
                    return CopyToSpreadingUnit(source, settings, br);
            }

            // Any destination sheet kind without a branch above ends here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// True only for Surface, Triangle, Ring and Rectangle, the types Copy converts into a
        /// single Polygon; every other type, Polygon included, gives false.
        /// </summary>
        private static bool IsPolygonCompatible(GeometryType geometryType)
        {
            switch (geometryType)
            {
                case GeometryType.Surface: return true;                  
                case GeometryType.Triangle: return true;
                case GeometryType.Ring: return true;
                case GeometryType.Rectangle: return true;
            }            

            return false;
        }

        /// <summary>
        /// Hands the building of spreading units to SpreadingUnitCopier, which also reports through
        /// nameGenerated whether it invented names, then adds them in a data session of its own.
        /// Ids are filled in and the session completed only when the add succeeds.
        /// </summary>
        private static CopyToResult CopyToSpreadingUnit(IList<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            var nameGenerated = false;
            var unitSpreadingMapObjets = SpreadingUnitCopier.InitializeUnitSpreadingsFromSecondaryObjets(src, settings, ref nameGenerated);
            // The copier's BusinessResult is merged first; a failure returns before any session is
            // opened.
            br.Merge(unitSpreadingMapObjets);
            if (!br.IsSuccess)
                return result;

            result.NameGenerated = nameGenerated;
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SpreadingUnitDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                service.Add(unitSpreadingMapObjets.Value);

                if (br.IsSuccess)
                {
                    result.CopiedMapObjectIds = unitSpreadingMapObjets.Value.Select(item => item.MapObject.Id).ToList();
                    result.CopiedIds = unitSpreadingMapObjets.Value.Select(item => item.SpreadingUnit.Id).ToList();
                    dataSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Turns each source object into a new SIE on the destination farm and harvest year. The
        /// area is computed from the geometry and converted into the Surface1 unit, the length is
        /// stored as computed, and the kind comes from the first SieToPlot kind linked to the
        /// destination object business kind. All SIEs are added through one DAL call on a
        /// connection opened here.
        /// </summary>
        private static CopyToResult CopyToSIE(List<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            result.NameGenerated = false;

            var service = new SIEDalService();
            service.Br = br;

            var sieKindSheet = new LookupSIEKindFilter
            {
                LoadingLevel = LoadingLevel.Deep,
                SIEKindSheet = SIEKindSheet.SieToPlot
            };

            var sieKinds = service.LoadSIEKinds(sieKindSheet);

            BusinessResult<Common.List.Unit.Unit> convertedToUnit = Lanlavik.PV.Core.List.Unit.UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Surface1, null);
            br.Merge(convertedToUnit);
            if (!br.IsSuccess)
                return result;

            var sieMapObjects = new List<SIEMapObject>();
            foreach (SecondaryObjectMapObject item in src)
            {
                SIEMapObject sieMapObject = new SIEMapObject();
                sieMapObject.Sie = new Common.Map.SIE.SIE();

                sieMapObject.Sie.Id = Guid.NewGuid();
                sieMapObject.Sie.Name = item.SecondaryObject.Name;
                sieMapObject.Sie.Comment = item.SecondaryObject.Comment;
                sieMapObject.Sie.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                sieMapObject.Sie.FarmId = settings.DestinationFarmId;
                sieMapObject.Sie.HarvestYearId = settings.DestinationHarvestYearId;

                // Looked up per item though the key is the same for the whole batch; with no
                // matching kind, SIEKindId and IAEKindId keep their default values.
                var sieKindSrc = sieKinds.FirstOrDefault(sK => sK.ObjectBusinessKindId == settings.DestinationObjectBusinessKindId);
                if (sieKindSrc != null)
                {
                    sieMapObject.Sie.SIEKindId = sieKindSrc.Id;
                    sieMapObject.Sie.IAEKindId = sieKindSrc.DefaultIAEKindId;
                }

                sieMapObject.Sie.MapObjectId = Guid.NewGuid();

                // Area and length come from the WKB geometry itself, not from MapObject.Area as in
                // the plot and cadastral copies.
                var gb = GeometryBase.FromWKB(item.MapObject.Wkb, item.MapObject.SrsId);

                // Input and plan values start equal: PlanSurface copies InputSurface, and both
                // lengths use the same unconverted Length() value.
                sieMapObject.Sie.InputSurface = UnitHelper.ConvertFromReferenceUnit(convertedToUnit.Value, Convert.ToDecimal(gb.Area())).Value;
                sieMapObject.Sie.PlanSurface = sieMapObject.Sie.InputSurface;

                sieMapObject.Sie.InputLength = Convert.ToDecimal(gb.Length());
                sieMapObject.Sie.PlanLength = Convert.ToDecimal(gb.Length());

                sieMapObject.MapObject = item.MapObject;

                sieMapObject.MapObject.Id = sieMapObject.Sie.MapObjectId;
                sieMapObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                
                sieMapObject.MapObject.SheetId = settings.DestinationSheetId;

                sieMapObjects.Add(sieMapObject);
            }

            // The connection is opened here and disposed right after the add; errors go into br,
            // which is checked after disposal.
            using (var connect = new Connect())
            {
                connect.Open();
                new SIEDalService { Connect = connect, Br = br }.Add(sieMapObjects);
            }

            if (!br.IsSuccess)
                return result;

            result.CopiedMapObjectIds = sieMapObjects.Select(item => item.Sie.MapObjectId).ToList();
            result.CopiedIds = sieMapObjects.Select(item => item.Sie.Id).ToList();

            return result;
        }

        /// <summary>
        /// Turns each source object into an exclusion cause of the destination kind, copying name
        /// and comment and setting the destination farm group as given, null included, then adds
        /// all of them in one DAL call on a connection of its own.
        /// </summary>
        private static CopyToResult CopyToExclusionCause(IList<SecondaryObjectMapObject> src, CopyToSettings settings, BusinessResult br)
        {
            var result = new CopyToResult();
            result.NameGenerated = false;

            var excCauseMapObjects = new List<ExclusionCauseMapObject>();
            foreach (SecondaryObjectMapObject item in src)
            {
                ExclusionCauseMapObject excCauseMapObject = new ExclusionCauseMapObject();
                excCauseMapObject.Cause = new ExclusionCause();

                excCauseMapObject.Cause.Id = Guid.NewGuid();
                excCauseMapObject.Cause.Name = item.SecondaryObject.Name;
                excCauseMapObject.Cause.Comment = item.SecondaryObject.Comment;
                excCauseMapObject.Cause.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                excCauseMapObject.Cause.FarmGroupId = settings.DestinationFarmGroupId;
                excCauseMapObject.Cause.MapObjectId = Guid.NewGuid();
                excCauseMapObject.MapObject = item.MapObject;
                excCauseMapObject.MapObject.Id = excCauseMapObject.Cause.MapObjectId;
                excCauseMapObject.MapObject.ObjectBusinessKindId = settings.DestinationObjectBusinessKindId;
                excCauseMapObject.MapObject.SheetId = settings.DestinationSheetId;

                excCauseMapObjects.Add(excCauseMapObject);
            }

            using (var connect = new Connect())
            {
                connect.Open();
                new ExclusionCauseDalService { Connect = connect, Br = br }.Add(excCauseMapObjects);
            }
            if (!br.IsSuccess)
                return result;

            result.CopiedMapObjectIds = excCauseMapObjects.Select(item => item.Cause.MapObjectId).ToList();
            result.CopiedIds = excCauseMapObjects.Select(item => item.Cause.Id).ToList();

            return result;
        }

        /// <summary>
        /// Same as Load except that br.Value is a SecondaryObjectCollection, which the DAL fills in
        /// place.
        /// </summary>
        public BusinessResult<List<SecondaryObject>> LoadData(SecondaryObjectFilter filter)
        {
            var br = new BusinessResult<List<SecondaryObject>>();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                br.Value = new SecondaryObjectCollection();

                service.Load(filter, br.Value);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Writes the given entities back through the DAL Update at Farm level in one session. When
        /// entities.IsNullOrEmpty() is true it returns null rather than a BusinessResult, so
        /// callers must be ready for a null result.
        /// </summary>
        public BusinessResult MergeData(List<SecondaryObject> entities, SecondaryObjectFilter filter)
        {
            BusinessResult br = null;
            if (entities.IsNullOrEmpty())
                return br;

            br = new BusinessResult();

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new SecondaryObjectDalService()
                {
                    Connect = dataSession.Connection as Connect,
                    Br = br
                };

                service.Update(entities, RightLinkLevel.Farm);

                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }
    }
}
