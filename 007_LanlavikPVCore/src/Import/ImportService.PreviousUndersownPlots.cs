/*
 * Imports previous and undersown plots, secondary objects and exclusion causes one item at a time.
 * Each item gets its own BusinessResult, so a failing item is reported and the loop moves on to
 * the next one. Plots are first completed from the main plot named by PlotCrop.MainPlotId. The
 * main plot's map object is put into the shared addedMapObjects list for that plot's save and
 * taken out again afterwards. Checks run next, then the plot is added or updated on the secondary
 * sheet, whose Id is loaded once, on first use. The out counters count only items whose own result
 * has no violations.
 */
#region references

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;

#endregion

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Service d'import(MWC)
    /// </summary>
    public partial class ImportService : ServiceBase, IImportService
    {

        #region methods private

        /// <summary>
        /// Completes each plot from its main plot, fills FertiCropId from the crop lookup, runs the
        /// update checks and saves the plot with UpdatePlots. Because addedMapObjects is reassigned
        /// locally, a list created here when null was passed does not reach the caller.
        /// </summary>
        private BusinessResult UpdateSecondaryPlot(List<Plot> plots, List<PVMapObject> addedMapObjects, out int imported)
        {
            // result gathers everything returned. businessResult only carries the rights loading.
            // addedBusinessResult is recreated for each plot.
            BusinessResult result = new BusinessResult();
            BusinessResult businessResult = new BusinessResult();
            BusinessResult addedBusinessResult = new BusinessResult();
            PlotDalService plotsDal = new PlotDalService();
            List<PVMapObject> mapObjectsForPlot;
            PVMapObject plotMapObject = null;
            PVMapObject tempMapObject = null;
            // Guid.Empty means the secondary sheet Id has not been loaded yet. It is loaded for
            // the first plot that passes its checks and then reused.
            Guid sheetId = Guid.Empty;

            imported = 0;

            PlotRule plotRule = new PlotRule();

            /// 3 On crée les parcelles
            if (plots != null && plots.Count > 0)
            {
                List<FunctionPV> functions = LoadRightPlot(result, businessResult);

                foreach (Plot plotToImport in plots)
                {
                    // A fresh result per plot keeps one plot's violations from blocking the plots
                    // after it.
                    addedBusinessResult = new BusinessResult();

                    // Complétion de la parcelle à partir de la principale.
                    Plot plot = UpdatePlotWithInfoMainPlot(plotToImport, out plotMapObject);
                    // Messages from the crop lookup go into addedBusinessResult, so a lookup
                    // violation also stops this plot from being saved.
                    plot.PlotCrop.FertiCropId = GetFertiCropId(plot.PlotCrop.CropId, addedBusinessResult);

                    addedMapObjects = AddedMapObjectsTreatments(addedMapObjects, plotMapObject);

                    // Check et sauvegarde.
                    UpdatePlotsChecks(result, plotRule, addedBusinessResult, functions, plot);
                    // Only addedBusinessResult decides the save. The botanical species and yield
                    // unit checks write into result, so they are reported but do not block the
                    // save.
                    if (!addedBusinessResult.HasViolations())
                    {
                        mapObjectsForPlot = new List<PVMapObject>();

                        // plotToImport and plot are the same instance, since
                        // UpdatePlotWithInfoMainPlot returns its argument, so any MapObjectId set
                        // there is used for the lookup.
                        tempMapObject = MapObjectTreatments(addedMapObjects, mapObjectsForPlot, tempMapObject, plotToImport);

                        if (sheetId == Guid.Empty)
                            sheetId = SheetDalService.LoadSheetId(Lanlavik.PV.Common.Concept.SecondarySheet, result);

                        PlotFilter filterPlot = new PlotFilter { LoadingLevel = LoadingLevel.ShortLabel };

                        if (addedMapObjects == null)
                            addedMapObjects = new List<PVMapObject>();

                        // Messages from UpdatePlots go into result and not into
                        // addedBusinessResult, so they do not change the count on the next line.
                        result.Merge(plotsDal.UpdatePlots(filterPlot, new PlotCollection { plot }, addedMapObjects, sheetId, PlotInfoLevels.LocationPlot | PlotInfoLevels.Loan | PlotInfoLevels.AttachedObject, null, null));

                        if (!addedBusinessResult.HasViolations())
                            imported++;

                        result.Merge(addedBusinessResult);
                    }
                    else
                        ErrorsTreatment(result, addedBusinessResult);
                    // Removing the main plot's map object keeps it from being sent along with the
                    // following plots.
                    if (plotMapObject != null)
                        addedMapObjects.Remove(plotMapObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null without a query when cropId is null or empty. Otherwise it loads the local
        /// crop with that Id and returns its FertiCropId, merging the lookup messages into the
        /// caller's result.
        /// </summary>
        private static Guid? GetFertiCropId(Guid? cropId, BusinessResult result)
        {
            if (GuidHelper.IsNullOrEmpty(cropId))
            {
                return null;
            }

            LookupCropFilter cropFilter = new LookupCropFilter
            {
                LoadingLevel = LoadingLevel.ShortLabel,
                DataKinds = DataKinds.Local,
                CropInfoLevels = LookupCropInfoLevels.Instances,
                IdsToLoad = new HashSet<Guid>(new[] { cropId.Value })
            };

            BusinessResult businessResult;
            LoadListService listService = new LoadListService();

            IEnumerable<LookupCrop> lstLookup = listService.LoadCrops(cropFilter, default, out businessResult);
            result.Merge(businessResult);

            // FirstOrDefault returns null when no crop matches the Id, and the result is then
            // null as well.
            return lstLookup?.FirstOrDefault()?.FertiCropId;
        }

        #endregion

        #region methods public
        /// <see cref="IImportService.ImportPreviousUndersownPlots"/>
        public BusinessResult ImportPreviousUndersownPlots(List<Plot> addedPlots, List<PVMapObject> addedMapObjects, List<Plot> updatedPlots, out int reallyImported, out int reallyUpdated)
        {
            // Adds the new plots one by one, then always passes updatedPlots and the current
            // addedMapObjects to UpdatePreviousUndersownPlot, even when addedPlots is empty.
            // reallyUpdated comes from that call.
            BusinessResult result = new BusinessResult();
            List<PVMapObject> mapObjectsForPlot;
            PVMapObject tempMapObject = null;
            BusinessResult addedBusinessResult = new BusinessResult();
            Guid sheetId = Guid.Empty;
            reallyImported = 0;
            PlotRule plotRule = new PlotRule();

            // 3 On crée les parcelles
            if (addedPlots != null && addedPlots.Count > 0)
            {
                BusinessResult businessResult = new BusinessResult();

                // LoadRightPlot merges businessResult into result before returning.
                List<FunctionPV> functions = LoadRightPlot(result, businessResult);
                foreach (Plot item in addedPlots)
                {
                    // A new collection and result per plot means each AddPlots call saves exactly
                    // one plot and keeps its violations separate.
                    PlotCollection plotsToImport = new PlotCollection();
                    BusinessResult br = new BusinessResult();

                    PVMapObject plotMapObject;
                    var plotItem = UpdatePlotWithInfoMainPlot(item, out plotMapObject);

                    addedMapObjects = AddedMapObjectsTreatments(addedMapObjects, plotMapObject);

                    // With AddPlotsChecks, the rule service checks run only when CheckPlot
                    // reported nothing.
                    AddPlotsChecks(result, plotRule, br, functions, plotItem);

                    if (!br.HasViolations())
                    {
                        mapObjectsForPlot = new List<PVMapObject>();

                        tempMapObject = MapObjectTreatments(addedMapObjects, mapObjectsForPlot, tempMapObject, plotItem);

                        if (br.HasViolations() == false)
                        {
                            if (sheetId == Guid.Empty)
                            {
                                // addedBusinessResult is shared across the loop and is merged into
                                // result only here, on the single sheet lookup.
                                sheetId = SheetDalService.LoadSheetId(Concept.SecondarySheet, addedBusinessResult);
                                result.Merge(addedBusinessResult);
                            }

                            plotsToImport.Add(plotItem);

                            // AddPlots writes its messages into br, so a failed save keeps
                            // reallyImported from going up.
                            PlotDalService.AddPlots(plotsToImport, addedMapObjects, sheetId, Common.List.Unit.UnitConversionMode.Unknown, null, br, true);

                            if (!br.HasViolations())
                                reallyImported++;
                        }
                        // Merged whether or not the save succeeded. Plots that fail their checks
                        // go through ErrorsTreatment instead, which drops repeated messages.
                        result.Merge(br);
                    }
                    else
                        ErrorsTreatment(result, br);
                    // Keeps the main plot's map object from being passed along with later plots.
                    if (plotMapObject != null)
                        addedMapObjects.Remove(plotMapObject);
                }
            }

            result.Merge(UpdatePreviousUndersownPlot(updatedPlots, addedMapObjects, out reallyUpdated));

            return result;
        }

        /// <see cref="IImportService.UpdatePreviousUndersownPlot"/>
        public BusinessResult UpdatePreviousUndersownPlot(List<Plot> plots, List<PVMapObject> addedMapObjects, out int importedCount)
        {
            // Same steps as UpdateSecondaryPlot, without the FertiCropId lookup. importedCount
            // counts plots whose checks pass.
            BusinessResult result = new BusinessResult();
            BusinessResult businessResult = new BusinessResult();
            BusinessResult addedBusinessResult = new BusinessResult();
            PlotDalService plotsDal = new PlotDalService();
            List<PVMapObject> mapObjectsForPlot;
            PVMapObject tempMapObject = null;
            Guid sheetId = Guid.Empty;

            importedCount = 0;

            PlotRule plotRule = new PlotRule();

            /// 3 On crée les parcelles
            if (plots != null && plots.Count > 0)
            {
                List<FunctionPV> functions = LoadRightPlot(result, businessResult);

                result.Merge(businessResult);

                foreach (Plot plotToImport in plots)
                {
                    // Reset for each plot so a violation is charged only to the plot that caused
                    // it.
                    addedBusinessResult = new BusinessResult();

                    // Complétion de la parcelle à partir de la principale.
                    PVMapObject plotMapObject;
                    Plot plot = UpdatePlotWithInfoMainPlot(plotToImport, out plotMapObject);
                    addedMapObjects = AddedMapObjectsTreatments(addedMapObjects, plotMapObject);

                    // Check et sauvegarde.
                    UpdatePlotsChecks(result, plotRule, addedBusinessResult, functions, plot);
                    if (!addedBusinessResult.HasViolations())
                    {
                        mapObjectsForPlot = new List<PVMapObject>();

                        // Matches the list entry whose Id equals the plot's MapObjectId. The main
                        // plot completion may have just set that Id.
                        tempMapObject = MapObjectTreatments(addedMapObjects, mapObjectsForPlot, tempMapObject, plotToImport);

                        // Messages from the sheet lookup go straight into result and do not block
                        // the plot.
                        if (sheetId == Guid.Empty)
                            sheetId = SheetDalService.LoadSheetId(Concept.SecondarySheet, result);

                        PlotFilter filterPlot = new PlotFilter { LoadingLevel = LoadingLevel.ShortLabel };

                        // Unlike UpdateSecondaryPlot, a null addedMapObjects is not replaced with
                        // an empty list here. So null reaches UpdatePlots when no list was given
                        // and no main map object was loaded.
                        result.Merge(plotsDal.UpdatePlots(filterPlot, new PlotCollection { plot }, addedMapObjects, sheetId, PlotInfoLevels.LocationPlot | PlotInfoLevels.Loan | PlotInfoLevels.AttachedObject, null, null));

                        if (!addedBusinessResult.HasViolations())
                            importedCount++;

                        result.Merge(addedBusinessResult);
                    }
                    else
                        ErrorsTreatment(result, addedBusinessResult);
                    if (plotMapObject != null)
                        addedMapObjects.Remove(plotMapObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies each violation into the overall result with AddError and its own ErrorKind,
        /// skipping messages already copied in this call. For example, violations with messages A,
        /// B, A give two errors, A and B. Messages already present in businessResult before the
        /// call are not compared.
        /// </summary>
        private static void ErrorsTreatment(BusinessResult businessResult, BusinessResult addedBusinessResult)
        {
            // Supression des erreurs en doublon
            List<string> stackMessageError = new List<string>();
            var violations = addedBusinessResult.AllViolations();
            foreach (var item in violations)
            {
                if (!stackMessageError.Contains(item.Message))
                {
                    businessResult.AddError(item.ErrorKind, item.Message);
                    stackMessageError.Add(item.Message);
                }
            }
        }

        /// <summary>
        /// Creates the list when it is null and a map object must be added. It adds the object only
        /// if no entry has the same Id. With a null plotMapObject the list comes back as it was,
        /// which may be null.
        /// </summary>
        private static List<PVMapObject> AddedMapObjectsTreatments(List<PVMapObject> addedMapObjects, PVMapObject plotMapObject)
        {
            if (plotMapObject != null)
            {
                if (addedMapObjects == null)
                {
                    addedMapObjects = new List<PVMapObject>();
                }
                if (!addedMapObjects.Any(item => item.Id == plotMapObject.Id))
                {
                    addedMapObjects.Add(plotMapObject);
                }
            }
            return addedMapObjects;
        }

        /// <summary>
        /// Whenever addedMapObjects is not null, the incoming tempMapObject is replaced by the
        /// match on plot.MapObjectId, or by null if there is none. A match is also appended to
        /// mapObjects.
        /// </summary>
        private static PVMapObject MapObjectTreatments(List<PVMapObject> addedMapObjects, List<PVMapObject> mapObjects, PVMapObject tempMapObject, Plot plot)
        {
            if (addedMapObjects != null)
            {
                tempMapObject = addedMapObjects.FirstOrDefault(mo => mo.Id == plot.MapObjectId);
                if (tempMapObject != null)
                {
                    mapObjects.Add(tempMapObject);
                }
            }

            return tempMapObject;
        }

        /// <summary>
        /// All four checks always run. CheckPlot and CheckPlots write into addedBusinessResult,
        /// which decides the save. The two crop checks write into businessResult.
        /// </summary>
        private static void UpdatePlotsChecks(BusinessResult businessResult, PlotRule plotRule, BusinessResult addedBusinessResult, List<FunctionPV> functions, Plot updatedPlot)
        {
            addedBusinessResult.Merge(plotRule.CheckPlot(updatedPlot, functions));

            PlotRuleService.CheckPlots(new PlotCollection { updatedPlot }, false, true, null, addedBusinessResult);

            // PlotCollection can be assigned to List<Plot>, so a one-plot collection serves both
            // check calls.
            List<Plot> plots = new PlotCollection {updatedPlot};
            PlotRuleService.CheckCropBotanicalSpeciesAndCropDestinationAssociation(plots, businessResult);
            PlotRuleService.CheckCropYieldUnitKind(new PlotCollection {updatedPlot}, businessResult);
        }

        /// <summary>
        /// Unlike UpdatePlotsChecks, the rule service checks are skipped once addedBusinessResult
        /// holds a violation after CheckPlot.
        /// </summary>
        private static void AddPlotsChecks(BusinessResult businessResult, PlotRule plotRule, BusinessResult addedBusinessResult, List<FunctionPV> functions, Plot plot)
        {
            addedBusinessResult.Merge(plotRule.CheckPlot(plot, functions));

            if (!addedBusinessResult.HasViolations())
            {
                PlotRuleService.CheckPlots(new PlotCollection { plot }, false, true, null, addedBusinessResult);

                List<Plot> plots = new PlotCollection {plot};
                PlotRuleService.CheckCropBotanicalSpeciesAndCropDestinationAssociation(plots, businessResult);
                PlotRuleService.CheckCropYieldUnitKind(new PlotCollection {plot}, businessResult);
            }
        }

        /// <summary>
        /// Loads the function manager, merges brCheck into businessResult and returns a list of at
        /// most one function.
        /// </summary>
        private static List<FunctionPV> LoadRightPlot(BusinessResult businessResult, BusinessResult brCheck)
        {
            // 1 seulement ACCÈS PLANIFICATION
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, brCheck, false);

            businessResult.Merge(brCheck);

            List<FunctionPV> functions = new List<FunctionPV>();

            // The pattern test leaves the list empty when the lookup gives null or an object that
            // is not a FunctionPV.
            if (functionManager.GetFunction("183") is FunctionPV access)
                functions.Add(access);


            PlotHelperService plotHelperService = new PlotHelperService();
            plotHelperService.SetFunctionManager(functionManager);

            return functions;
        }

        /// <summary>
        /// Returns the same instance it was given. When the main plot is found, name, soil
        /// analysis, soil kind, islet and city are copied from it. The irrigation kind is copied
        /// only when the plot has none.
        /// </summary>
        private Plot UpdatePlotWithInfoMainPlot(Plot plotToAdd, out PVMapObject plotMapObject)
        {
            BusinessResult br = new BusinessResult();
            // Stays null when the main plot is missing or has no map object.
            plotMapObject = null;

            // Chargement de la parcelle principale avec les informations suivantes : PlotPhyto/PlotExploitation/PlotSheepGoat/plotCattle
            PlotFilter filter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.ShortLabel,
                Ids = new HashSet<Guid>(new[] { plotToAdd.PlotCrop.MainPlotId })
            };

            // FirstOrDefault gives null when no plot has MainPlotId. The plot is then returned
            // unchanged.
            Plot mainPlot = ((IEnumerable<Plot>)new PlotDalService().LoadPlots(filter, PlotInfoLevels.PlotWithOutPublicExtension, br)).FirstOrDefault();

            if (mainPlot != null)
            {
                plotToAdd.PlotDescription.Name = mainPlot.PlotDescription.Name;
                plotToAdd.PlotDescription.SoilAnalysisId = mainPlot.PlotDescription.SoilAnalysisId;
                plotToAdd.PlotDescription.SoilKindId = mainPlot.PlotDescription.SoilKindId;
                plotToAdd.PlotDescription.IsletId = mainPlot.PlotDescription.IsletId;
                if (!plotToAdd.PlotDescription.IrrigationKindId.HasValue)
                    plotToAdd.PlotDescription.IrrigationKindId = mainPlot.PlotDescription.IrrigationKindId;
                plotToAdd.PlotDescription.CityId = mainPlot.PlotDescription.CityId;

                // A plot without its own map object gets a new MapObjectId, and the main plot's
                // map object is loaded for it.
                if (GuidHelper.IsNullOrEmpty(plotToAdd.MapObjectId) && !GuidHelper.IsNullOrEmpty(mainPlot.MapObjectId))
                {
                    plotToAdd.MapObjectId = Guid.NewGuid();

                    plotMapObject = MapObjectDalService.LoadMapObject(mainPlot.MapObjectId, null, br);
                }
                // Also loads the main plot's map object when the plot already had its own
                // MapObjectId, or when the first load gave null.
                if (plotMapObject == null && !GuidHelper.IsNullOrEmpty(mainPlot.MapObjectId))
                    plotMapObject = MapObjectDalService.LoadMapObject(mainPlot.MapObjectId, null, br);

                // Le temporaire est différent des autres types de parcelle.
                if (plotToAdd.PlotCrop.PVPlotKindId == (byte)PlotKinds.TemporaryGrassLand)
                {
                    // Temporary grassland takes the main plot's PlotSurfaces. Its EDI code is the
                    // main code plus "#", so "ABC" becomes "ABC#".
                    plotToAdd.PlotSurfaces = mainPlot.PlotSurfaces;
                    plotToAdd.PlotDescription.EDICode = mainPlot.PlotDescription.EDICode + "#";
                }
                else
                {
                    // Other plot kinds take the organic conduct and merge their spreading surfaces
                    // into the main plot's.
                    plotToAdd.PlotDescription.OrganicAgricultureConductId = mainPlot.PlotDescription.OrganicAgricultureConductId;
                    UpdateSpreadingSurfaceWithInfoMainPlot(plotToAdd, mainPlot);
                }
                UpdateDatePlot(plotToAdd, mainPlot);
            }

            return plotToAdd;
        }

        /// <summary>
        /// Writes the plot's SPE surfaces with Order 1, 2 and 3 into the main plot's entries at
        /// index 0, 1 and 2, then gives the plot the main plot's list. For example, if the plot has
        /// only Order 2 with value 5, main entry 1 gets 5 and the others keep the main values. The
        /// main list must hold an entry at each index used.
        /// </summary>
        private static void UpdateSpreadingSurfaceWithInfoMainPlot(Plot plotToAdd, Plot mainPlot)
        {
            if (plotToAdd.PlotSurfaces.PlotSPESpreadingSurfaces != null)
            {
                PlotSPESpreadingSurface plotSpreadingSurface1 = plotToAdd.PlotSurfaces.PlotSPESpreadingSurfaces.FirstOrDefault(item => item.Order == 1);
                if (plotSpreadingSurface1 != null)
                {
                    mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces[0].SpreadingSurface = plotSpreadingSurface1.SpreadingSurface;
                }

                PlotSPESpreadingSurface plotSpreadingSurface2 = plotToAdd.PlotSurfaces.PlotSPESpreadingSurfaces.FirstOrDefault(item => item.Order == 2);
                if (plotSpreadingSurface2 != null)
                {
                    mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces[1].SpreadingSurface = plotSpreadingSurface2.SpreadingSurface;
                }

                PlotSPESpreadingSurface plotSpreadingSurface3 = plotToAdd.PlotSurfaces.PlotSPESpreadingSurfaces.FirstOrDefault(item => item.Order == 3);
                if (plotSpreadingSurface3 != null)
                {
                    mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces[2].SpreadingSurface = plotSpreadingSurface3.SpreadingSurface;
                }
            }

            // From here the plot uses the main plot's list, which holds the merged values.
            plotToAdd.PlotSurfaces.PlotSPESpreadingSurfaces = mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces;
            // ZNT surfaces come from the main plot only when the plot has none.
            if (plotToAdd.PlotSurfaces.PlotZNTSpreadingSurfaces == null)
            {
                plotToAdd.PlotSurfaces.PlotZNTSpreadingSurfaces =
                    mainPlot.PlotSurfaces.PlotZNTSpreadingSurfaces;
            }
        }

        /// <see cref="IImportService.ImportSecondaryObjects"/>
        public BusinessResult ImportSecondaryObjects(List<SecondaryObject> addedSecondaryObjects, List<PVMapObject> addedMapObjects, Guid activeSheetId, RightLinkLevel saveLevelSecondaryObject, out int reallyImported)
        {
            // Checks each secondary object at the given save level and pairs it with the entry in
            // addedMapObjects that has its MapObjectId. The map object is saved on activeSheetId
            // with the object's business kind. addedMapObjects must hold such an entry for every
            // object that passes the check.
            BusinessResult result = new BusinessResult();
            BusinessResult addedBusinessResult = new BusinessResult();
            SecondaryObjectDalService secondaryObjectDalService = new SecondaryObjectDalService();
            SecondaryObjectRule secondaryObjectRule = new SecondaryObjectRule();

            reallyImported = 0;

            if (addedSecondaryObjects != null && addedSecondaryObjects.Count > 0)
            {
                foreach (SecondaryObject current in addedSecondaryObjects)
                {
                    SecondaryObject secondaryObjectToAdd = current;
                    // A fresh result per object keeps one object's violations from affecting the
                    // others.
                    addedBusinessResult = new BusinessResult();
                    // Check 

                    secondaryObjectRule.CheckSecondaryObject(secondaryObjectToAdd, saveLevelSecondaryObject, addedBusinessResult);

                    if (!addedBusinessResult.HasViolations())
                    {
                        SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject
                        {
                            SecondaryObject = secondaryObjectToAdd,
                            MapObject = addedMapObjects.FirstOrDefault(mapObject => mapObject.Id == secondaryObjectToAdd.MapObjectId)
                        };

                        secondaryObjectMapObject.MapObject.SheetId = activeSheetId;
                        secondaryObjectMapObject.MapObject.ObjectBusinessKindId =
                            secondaryObjectMapObject.SecondaryObject.ObjectBusinessKindId;

                        // Set before Add so the DAL's messages land in this object's result, which
                        // decides the count.
                        secondaryObjectDalService.Br = addedBusinessResult;

                        secondaryObjectDalService.Add(new[] { secondaryObjectMapObject }, saveLevelSecondaryObject);

                        if (!addedBusinessResult.HasViolations())
                        {
                            reallyImported++;
                        }
                    }

                    // Every per-object result is merged as it stands, without the message
                    // deduplication used for plots.
                    result.Merge(addedBusinessResult);
                }
            }

            return result;
        }

        /// <see cref="IImportService.ImportExclusionCauses"/>
        public BusinessResult ImportExclusionCauses(List<ExclusionCauseMapObject> sendAddedWithMapObject, out int reallyImported)
        {
            // Validates each exclusion cause and saves it with its map object on the exclusion
            // causes sheet. Only causes saved without violations are counted.
            BusinessResult result = new BusinessResult();
            BusinessResult addedBusinessResult = new BusinessResult();
            BusinessResult brCheck = new BusinessResult();
            ExclusionCauseDalService exclusionCauseDalService = new ExclusionCauseDalService();

            reallyImported = 0;

            // Loaded once before the loop, even when the list is empty. A failed lookup is
            // reported and no cause is saved.
            Guid sheetId = SheetDalService.LoadSheetId(Concept.ExclusionCausesSheet, brCheck);

            if (sendAddedWithMapObject != null && sendAddedWithMapObject.Count > 0)
            {
                // The sheet lookup messages are reported only when there is something to import.
                result.Merge(brCheck);
                foreach (ExclusionCauseMapObject item in sendAddedWithMapObject)
                {
                    addedBusinessResult = new BusinessResult();
                    // Check 

                    ExclusionCauseRule.Validate(addedBusinessResult, item.Cause, RightLinkLevel.ModuleAll);

                    // A failed sheet lookup blocks every save. Each cause is still validated, so
                    // its own errors are reported too.
                    if (!addedBusinessResult.HasViolations() && !brCheck.HasViolations())
                    {
                        // item.MapObject must not be null, since it receives the sheet Id and the
                        // cause's business kind before the save.
                        item.MapObject.SheetId = sheetId;
                        item.MapObject.ObjectBusinessKindId = item.Cause.ObjectBusinessKindId;

                        List<ExclusionCauseMapObject> addedWithMapObject = new List<ExclusionCauseMapObject> { item };
                        // A new Br for each save keeps earlier causes' messages out of this
                        // cause's result.
                        exclusionCauseDalService.Br = new BusinessResult();

                        exclusionCauseDalService.Add(addedWithMapObject);

                        addedBusinessResult.Merge(exclusionCauseDalService.Br);

                        if (!addedBusinessResult.HasViolations())
                        {
                            reallyImported++;
                        }
                    }

                    result.Merge(addedBusinessResult);
                }
            }

            return result;
        }
        #endregion

    }
}
