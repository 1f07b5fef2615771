/*
 * Handles plot requests: most public methods create a fresh BusinessResult and hand the work to
 * the plot, islet, cadastral or rule data services, returning that result to the caller.
 * UpdateSurfaces and Update are the two write paths, and each runs its database work inside one
 * DataAccessSession that is completed only when the accumulated result is still successful.
 * UpdateSurfaces extends the requested surfaces to linked Lot plots, writes surface, ZNT and SPE
 * values, then reloads the changed plots so fertilizing data can be refreshed after the session
 * closes. Update adds, updates and deletes plots in that order, returning at the first failed step
 * without completing the session. It then uses a snapshot of the stored plots, taken before the
 * update, to recompute fertilizing actions, activity costs and action supports. AddImpl creates
 * Groundwork plots in a batch before all other plots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Parcels.Islet;



namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// Service Class for Plot
    /// </summary>
    public partial class InputPlotService : ServiceBase, IInputPlotService
    {
        /// <summary>
        /// Load the SPEKind from database
        /// </summary>
        public SPEKindCollection LoadSPEKinds(out BusinessResult businessResult)
        {
            // A new result is created on every call and passed down so the data service can record
            // its messages in it for the caller.
            businessResult = new BusinessResult();
            return PlotDalService.LoadSPEKinds(LoadingLevel.L0_ForList, null, businessResult);
        }

        /// <summary>
        /// Load plot ids on action list
        /// </summary>
        /// <param name="actionIds"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<System.Guid> LoadActionPlotIds(List<Guid> actionIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Only actionIds is checked here; the harvest-year lookups below forward farmIds
            // without any check.
            ParameterHelper.CheckNullParameter(actionIds, "actionIds");
            LoadPlotIdsParams loadPlotIdsParams = new LoadPlotIdsParams();
            loadPlotIdsParams.ActionIds = actionIds;
            return new PlotDalService().LoadPlotIds(loadPlotIdsParams, null, businessResult);
        }

        /// <summary>
        /// Get the last harvest year with plots related to the specified farm
        /// </summary>
        public Common.List.HarvestYear.HarvestYear GetLastHarvestYearWithPlots(List<Guid> farmIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return new PlotDalService().GetLastHarvestYearWithPlots(farmIds, businessResult);
        }

        /// <summary>
        /// Get the last harvest year with islets related to the specified farm
        /// </summary>
        public Common.List.HarvestYear.HarvestYear GetLastHarvestYearWithIslets(List<Guid> farmIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return new IsletDalService().GetLastHarvestYearWithIslets(farmIds, businessResult);
        }

        /// <summary>
        /// Test is the code is already used
        /// </summary>
        /// <param name="code">Plot code</param>
        /// <param name="isTrace">Is trace with code or not</param>
        /// <param name="farmId">Farm id</param>
        /// <param name="harverstYearId">Harvest year id</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>True : already use, False: code is free</returns>
        public bool CodeIsUsed(string code, bool isTrace, Guid farmId, Guid harverstYearId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The rule service decides whether the code is taken within the given farm and harvest
            // year; isTrace is forwarded unchanged.
            return PlotRuleService.CodeIsUsed(code, isTrace, farmId, harverstYearId, businessResult);
        }

        /// <summary>
        /// Load cadastral plots of the specified plot.
        /// </summary>
        /// <param name="plotId">Plot id</param>
        /// <returns>Result containing the loaded cadastral plots</returns>
        public BusinessResult<PlotCadastralPlotCollection> LoadPlotCadastralPlots(Guid plotId)
        {
            var br = new BusinessResult<PlotCadastralPlotCollection>();
            // Yield wraps the single id in a sequence, and UnitConversionMode.None loads the
            // values as stored; Load returns keyed entries, and only their Value parts are kept in
            // the collection built on the next line.
            var plotCadastralPlots = PlotCadastralPlotDalService.Load(null, br, plotId.Yield(), UnitConversionMode.None);
            br.Value = new PlotCadastralPlotCollection(plotCadastralPlots.Select(item => item.Value));
            return br;
        }

        /// <summary>
        /// Update plots' surfaces
        /// </summary>
        /// <param name="surfaces">List of plot ids with new surfaces</param>
        public BusinessResult UpdateSurfaces(IList<Tuple<Guid, PlotSurfaces>> surfaces)
        {
            // Stays null unless at least one plot has a positive surface; it carries the reloaded
            // plots out of the session so the fertilizing update runs after the session is
            // disposed.
            PlotCollection added = null;
            // Copies the input into a new list because linked Lot plots are appended to it below,
            // which leaves the caller's list unchanged.
            var plots = surfaces.ToList();

            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var unit = LoadUnitService.LoadPlotKindSurfaceUnit(Common.Parcels.PlotKindSurfaceUnitType.Thumb, session.Connection as Connect, out var loadPlotKindSurfaceUnitBr);
                // Defaults to 1 when no Thumb surface unit is configured, so surfaces are then
                // passed on without a conversion value.
                var factor = 1M;
                if (unit != null)
                {
                    factor = UnitHelperService.GetConvertionValue(unit.Id, session.Connection as Connect, loadPlotKindSurfaceUnitBr);
                }

                // The unit lookup and the conversion lookup both wrote into
                // loadPlotKindSurfaceUnitBr, so a single merge brings both sets of messages into
                // br.
                br.Merge(loadPlotKindSurfaceUnitBr);

                // Its DecimalNumber is passed to UpdateSurface as the decimal count for the
                // written surfaces.
                var plotKindSurfaceUnitResult = SettingsManager.GetPlotKindSurfaceUnitSettings(Common.Parcels.PlotKindSurfaceUnitType.Thumb, session.Connection as Connect);
                br.Merge(plotKindSurfaceUnitResult);

                // ToDictionary throws ArgumentException if the same plot id appears twice in the
                // input.
                var surfaceDictionary = plots.ToDictionary(item => item.Item1, item => item.Item2);

                // Each link pairs a requested plot (Item1) with a Lot-linked plot (Item2). For
                // example, if A is requested with surface 5 and a link (A, B) exists, B is
                // appended with a copy of A's surfaces; if B was requested itself, its own values
                // are kept.
                foreach (var link in PlotDalService.LoadLinkedPlotIds(plots.Select(item => item.Item1),
                    Common.Parcels.Plot.PVPlotKinds.Lot, session.Connection as Connect, br))
                {
                    if (surfaceDictionary.TryGetValue(link.Item1, out var surface))
                    {
                        if (!surfaceDictionary.ContainsKey(link.Item2))
                        {
                            // A clone is used so the flags reset below change only the copy and
                            // not the requested plot's surface objects.
                            var clone = surface.Clone();
                            if (clone.PlotZNTSpreadingSurfaces != null)
                            {
                                foreach (var znt in clone.PlotZNTSpreadingSurfaces)
                                {
                                    // Copied ZNT surfaces are marked as not calculated, and copied
                                    // SPE surfaces below are marked as user-entered.
                                    znt.IsCalculated = false;
                                }
                            }

                            if (clone.PlotSPESpreadingSurfaces != null)
                            {
                                foreach (var spe in clone.PlotSPESpreadingSurfaces)
                                {
                                    spe.IsSurfaceCalculated = Common.Parcels.Plot.SpeCalculationOrigin.ORIGIN_USER;
                                }
                            }

                            plots.Add(Tuple.Create(link.Item2, clone));
                        }
                    }
                }

                // Only plots whose surface is strictly positive get a surface write, so a surface
                // of 0 leaves the stored value untouched; the conversion factor goes along with
                // the values.
                PlotDalService.UpdateSurface(plots
                        .Where(item => item.Item2.Surface > 0M)
                        .Select(item => Tuple.Create(item.Item1, item.Item2.Surface)).ToList(), factor,
                    plotKindSurfaceUnitResult.Value.DecimalNumber, session.Connection as Connect, br);

                // ZNT rows are written for every plot carrying a ZNT collection, whatever its
                // surface, using a fixed factor of 1.
                PlotDalService.UpdateZnts(plots.Where(item => item.Item2.PlotZNTSpreadingSurfaces != null)
                        .Select(item => Tuple.Create(item.Item1, item.Item2.ZNTComputedWithSnas,
                            (IList<PlotZNTSpreadingSurface>)item.Item2.PlotZNTSpreadingSurfaces)).ToList(), 1M,
                    session.Connection as Connect, br);

                PlotDalService.UpdateSpes(plots.Where(item => item.Item2.PlotSPESpreadingSurfaces != null)
                        .Select(item => Tuple.Create(item.Item1, (IList<PlotSPESpreadingSurface>)item.Item2.PlotSPESpreadingSurfaces))
                        .ToList(), session.Connection,
                    br);

                // The modification date is set for every plot in the list, including appended
                // linked plots and plots whose surface was not written.
                PlotDalService.UpdateLastModificationUTCDate(plots.Select(item => item.Item1), session.Connection, br);

                // For plots of spreading unit thumb, we have to invalidate economic costs.
                var modifiedPlotIds = plots.Where(item => item.Item2.Surface > 0M).Select(item => item.Item1).ToList();
                // The id list uses the same positive-surface filter as the surface write, so
                // economics are invalidated exactly for the plots whose surface was written.
                if (modifiedPlotIds.Count != 0)
                {
                    PlotDalService.InvalidateEconomic(modifiedPlotIds, session.Connection as Connect, br);

                    // The plots are selected by exact id at list loading level, with
                    // RespectThreshold turned off.
                    PlotFilter filter = new PlotFilter
                    {
                        LoadingLevel = LoadingLevel.L0_ForList,
                        Ids = new HashSet<Guid>(modifiedPlotIds),
                        RespectThreshold = false
                    };

                    PlotCollection modified = new PlotCollection();
                    new PlotDalService().Load(
                        filter,
                        PlotInfoLevels.L2_InLite, // L2 for add economic
                        modified,
                        session.Connection as Connect,
                        br);
                    added = modified;
                }

                // When any earlier step recorded a failure, Complete is skipped and the session is
                // disposed uncompleted.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Runs after the session has been disposed, so this fertilizing update is not part of
            // the surface transaction; the function set is loaded with a null connection.
            if (added != null)
            {
                var functionManager = ComputeRightDalService.GetFunctions(null, br, false);
                UpdateFertiPlots(added, functionManager, br);
            }

            return br;
        }

        /// <inheritdoc/>
        public BusinessResult<PlotYieldHistory> InitializeYieldHistory(Guid? cropId, Guid harvestYearId, Guid farmId, Guid yieldUnitId)
        {
            BusinessResult<PlotYieldHistory> br = new BusinessResult<PlotYieldHistory>();
            BusinessResult subBr = new BusinessResult();
            // The data service writes into a separate untyped result, which is merged so its
            // messages reach the typed result being returned.
            br.Value = new PlotDalService().InitializeYieldHistory(cropId, harvestYearId, farmId, yieldUnitId, subBr);
            br.Merge(subBr);
            return br;
        }

        /// <summary>
        /// Add, update or delete plots.
        /// </summary>
        /// <param name="addedPlots">List of plots to add</param>
        /// <param name="addedMapObjects"> List of added map objects</param>
        /// <param name="updatedPlots">List of plots to update</param>
        /// <param name="updatedMapObjects"> List of updated map objects</param>
        /// <param name="infoLevels">Level of information you wish to update</param>
        /// <param name="deletedIds">List of plots to delete</param>
        /// <returns>The result of the operation</returns>
        public BusinessResult<List<PlotChange>> Update(
            List<Plot> addedPlots,
            List<PVMapObject> addedMapObjects,
            List<Plot> updatedPlots,
            List<PVMapObject> updatedMapObjects,
            PlotInfoLevels infoLevels,
            HashSet<Guid> deletedIds,
            bool excludePlotsHavingUsingWarning = false)
        {
            var br = new BusinessResult<List<PlotChange>>();

            // Loaded before the session opens; its errors go into br, but no early return follows
            // here.
            var sheetId = SheetDalService.LoadSheetId(Common.Concept.PLOT, br);
            // Collects changes made by code assignment, plot creation and crop-cycle start-date
            // computation; it becomes the returned value on success.
            var changes = new PlotChanges();
            Dictionary<Guid, Plot> unmodifiedPlots = null;

            FunctionManager functionManager;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, br))
            {
                // The same function set is later used to load the snapshot and to update
                // fertilizing data after the session.
                functionManager = ComputeRightDalService.GetFunctions(
                    session.Connection,
                    br,
                    false); // does not respect threshold
                if (addedPlots != null && addedPlots.Count > 0)
                {
                    // Codes are assigned before CheckPlots runs, so the checks see the final
                    // codes; every early return below leaves the session uncompleted.
                    PlotRuleService.UpdatePlotCodes(addedPlots, changes, session.Connection, br);
                    if (!br.IsSuccess)
                    {
                        return br;
                    }

                    PlotRuleService.CheckPlots(addedPlots, false, false, session.Connection, br);
                    if (!br.IsSuccess)
                    {
                        return br;
                    }

                    AddImpl(
                        addedPlots,
                        addedMapObjects,
                        sheetId,
                        changes,
                        session.Connection,
                        br);
                    if (!br.IsSuccess)
                    {
                        return br;
                    }
                }

                if (updatedPlots != null && infoLevels != PlotInfoLevels.None && updatedPlots.Count > 0)
                {


                    // Updates at L6_InCache level skip code assignment, plot checks and the
                    // credit-cost check and go directly to loading the snapshot.
                    if (infoLevels != PlotInfoLevels.L6_InCache)
                    {
                        PlotRuleService.UpdatePlotCodes(updatedPlots, changes, session.Connection, br);
                        if (!br.IsSuccess)
                        {
                            return br;
                        }

                        PlotRuleService.CheckPlots(updatedPlots, false, false, session.Connection, br);
                        if (!br.IsSuccess)
                        {
                            return br;
                        }

                        new PlotRuleService().CheckPlotUsedInOtherCreditCost(updatedPlots, session.Connection as Connect, br);
                        if (!br.IsSuccess)
                        {
                            return br;
                        }
                    }

                    // The stored state is loaded before UpdateImpl writes anything, and is kept
                    // after the session to compare old and new surface and farm.
                    unmodifiedPlots = PlotLoader
                        .LoadNoSync(
                            updatedPlots.Select(item => item.Id),
                            PlotInfoLevels.L5_InFertiAuto | PlotInfoLevels.L1_InMap | PlotInfoLevels.L6_InCache,
                            functionManager,
                            session.Connection,
                            br)
                        .ToDictionary(item => item.Id);
                    if (!br.IsSuccess)
                    {
                        return br;
                    }

                    UpdateImpl(
                        updatedPlots,
                        updatedMapObjects,
                        unmodifiedPlots,
                        infoLevels,
                        sheetId,
                        changes,
                        session.Connection,
                        br);
                    if (!br.IsSuccess)
                    {
                        return br;
                    }
                }

                // Called even when no plots were added or updated; excludePlotsHavingUsingWarning
                // is passed through as given.
                DeleteImpl(
                    deletedIds,
                    excludePlotsHavingUsingWarning,
                    session.Connection,
                    br);
                if (!br.IsSuccess)
                {
                    return br;
                }

                // Compute stating date of all new crop cycles
                if (addedPlots != null)
                {
                    // Only newly added plots with a crop cycle are included, and their start dates
                    // are computed after all adds, updates and deletes in the same session.
                    var addedCropCycle = addedPlots
                        .Where(item => item.CropCycle != null)
                        .Select(item => Tuple.Create(item.Id, item.CropCycle))
                        .ToList();
                    CropCycleStartDateComputer.Execute(addedCropCycle, changes, session.Connection, br);
                    if (!br.IsSuccess)
                    {
                        return br;
                    }
                }

                // Reached only when every step above left br successful.
                session.Complete();
            }

            // Non-null only when the update branch reached the snapshot load, so a call that only
            // adds or deletes plots skips the follow-up work.
            if (unmodifiedPlots != null)
            {
                // Compares the snapshot with the updated plots to choose which plots need their
                // fertilizing actions recomputed.
                var plotsTocalculate = Lanlavik.PV.Core.Fertilizing.FertilizingRule.GetPlotsForFertiActionComputation(unmodifiedPlots, updatedPlots).ToList();
                br.Merge(Lanlavik.PV.Core.Fertilizing.PlotFertiEngineHelperService.ComputeActionFromPlots(plotsTocalculate));
                if (!br.IsSuccess)
                {
                    return br;
                }

                // For plots whose surface changed, update activity costs (performance calculations)
                var plotsWithChangedSurface = updatedPlots.Where(item =>
                {
                    // Ids missing from the snapshot leave oldPlot null and are excluded; a plot
                    // whose surface goes from 10 to 12 is selected, one kept at 10 is not.
                    unmodifiedPlots.TryGetValue(item.Id, out var oldPlot);
                    return oldPlot != null && oldPlot.PlotSurfaces.Surface != item.PlotSurfaces.Surface;
                }).ToList();
                UpdateFertiPlots(plotsWithChangedSurface, functionManager, br);
                if (!br.IsSuccess)
                {
                    return br;
                }

                var plotsWithChangedFarmId = updatedPlots.Where(item =>
                {
                    unmodifiedPlots.TryGetValue(item.Id, out var oldPlot);
                    return oldPlot != null && oldPlot.PlotDescription.FarmId != item.PlotDescription.FarmId;
                }).ToList();
                // The supports of plots moved to another farm are deleted together with their
                // actions, with status Updated.
                var actionSupports = plotsWithChangedFarmId.Select(item => item.PlotDescription.SupportId).ToList();
                new InputActionService().DeleteActionSupports(actionSupports, null, DeleteKinds.DeleteSupportIncludingActions, ActionStatuses.Updated, out var clearBr);
                br.Merge(clearBr);
                if (!br.IsSuccess)
                {
                    return br;
                }
            }

            // Returned as a list of all changes recorded in the PlotChanges collection during the
            // session.
            br.Value = changes.ToList();
            return br;
        }

        private static void AddImpl(
            List<Plot> addedPlots,
            List<PVMapObject> addedMapObjects,
            Guid sheetId,
            PlotChanges changes,
            ConnectBase conn,
            BusinessResult br)
        {
            // Returns at once for a null or empty list, so nothing is created and no changes are
            // recorded.
            if (addedPlots.IsNullOrEmpty())
            {
                return;
            }

            // Plots with no yield history get an empty one before the adder runs.
            foreach (var plot in addedPlots.Where(item => item.PlotCrop.YieldHistory == null))
            {
                plot.PlotCrop.YieldHistory = new PlotYieldHistory();
            }

            // A single adder serves both batches, so the changes from both batches go into the
            // same collection under the same sheet id.
            var plotAdder = new PlotAdder(conn, br)
            {
                SheetId = sheetId,
                ConvMode = UnitConversionMode.None,
                Changes = changes
            };

            // Compute record range index of perennial plots before creating plot so that there
            // is no interference
            var perennialPlots = addedPlots
                .Where(item => item.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Groundwork)
                .ToList();
            // Groundwork plots are created first, and each of the two batches receives the full
            // list of added map objects.
            plotAdder.Execute(perennialPlots, addedMapObjects);

            // Creating other plots
            var otherPlots = addedPlots
                .Where(item => item.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Groundwork)
                .ToList();
            plotAdder.Execute(otherPlots, addedMapObjects);

        }
    }
}
