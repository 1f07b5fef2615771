/*
 * Updates a batch of plots in two database sessions that share one BusinessResult. The first
 * session extends the batch with related cadastral plots, loads the access rights and the stored
 * state of every plot, and collects dependent plots whose crop cycle start date must be
 * recomputed. The second session locks the rows and invalidates derived data. It then runs the
 * sub-updates selected by the info-level flags, writes each plot row through UpdatePlot,
 * recomputes crop cycle start dates and stamps modification dates. The stored plots (actualPlots)
 * are the old state that every comparison uses, and each session calls Complete only when the
 * result is still successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot.Source;
using Lanlavik.PV.Core.Tfi.Invalidater;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
	public partial class PlotDalService
	{

        /// <summary>
        /// Method to update plots 
        /// </summary>
        /// <param name="plotFilter">Query Filter</param>
        /// <param name="plots">Plot List</param>
        /// <param name="sheetId">id of the sheet where the plot is put</param>
        /// <param name="infoLevels">Information to insert inside Plots</param>
        /// <param name="connect">Connection to the database</param>
        /// <returns>A business result</returns>
        public BusinessResult UpdatePlots(PlotFilter plotFilter, List<Plot> plots, List<PVMapObject> mapObjects, Guid sheetId, PlotInfoLevels infoLevels, PlotChanges changes, Connect connect)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");
            ParameterHelper.CheckNullParameter(infoLevels, "infoLevels");
            ParameterHelper.CheckNullParameter(plotFilter, "plotFilter");
            SyncSqlQueryService.CheckSyncNullParameter(plotFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            var businessResult = new BusinessResult();

            // An empty batch returns a new result at once, without opening any session.
            if (plots.Count == 0)
            {
                return businessResult;
            }

            FunctionManager plotFunctionManager;
            List<Tuple<Guid, CropCycle>> dependantPlots;
            Dictionary<Guid, Plot> actualPlots;
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // These levels are always loaded for the stored plots, whatever the caller asked
                // for, so later steps can compare old map objects, crops, environment, PACs and
                // mileos with the incoming ones. TracabilityClosed and CropCycle are loaded only
                // when the caller's infoLevels contain them.
                var extraInfoLevels = PlotInfoLevels.MapObjects |
                                        PlotInfoLevels.PlotCrops |
                                        PlotInfoLevels.Environment |
                                        PlotInfoLevels.PACs |
                                        PlotInfoLevels.PlotMileos;

                extraInfoLevels |= infoLevels & PlotInfoLevels.TracabilityClosed;
                extraInfoLevels |= infoLevels & PlotInfoLevels.CropCycle;

                if (FunctionManagerServerHelper.GetSolutionCountryCode() == "ES")
                {
                    extraInfoLevels |= PlotInfoLevels.ActuallyDeclared;
                }

                // This can append plots to the caller's list, so every later step, including the
                // stored-state load, the row locks and the per-plot updates, also works on the
                // added plots. Quality and DocumentaryTrailMgtData are added to extraInfoLevels
                // only after this call, so this call does not include them.
                businessResult.Merge(AddUpdatingCadastralSecondaryPlots(plots, infoLevels | extraInfoLevels, session.Connection));

                // The function manager is kept outside the session because the rights checks for
                // functions 275, 238 and 305 and the crop date updater need it later.
                plotFunctionManager = ComputeRightDalService.GetFunctions(session.Connection as Connect, businessResult);

                if (plotFunctionManager.GetFunction("275").RightType != RightType.None)
                {
                    extraInfoLevels |= PlotInfoLevels.Quality;
                }

                if (plotFunctionManager.GetFunction("238").RightType != RightType.None)
                {
                    extraInfoLevels |= PlotInfoLevels.DocumentaryTrailMgtData;
                }

                var oldPlots = PlotLoader
                    .LoadNoSync(
                        plots.Select(item => item.Id),
                        extraInfoLevels,
                        plotFunctionManager,
                        session.Connection,
                        businessResult);

                // Plots that are not yet stored are missing from this dictionary.
                // UpdatePlotsDetails then skips them, and the map-object kind update checks
                // ContainsKey first. A duplicate Id makes ToDictionary throw.
                actualPlots = oldPlots.ToDictionary(item => item.Id);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }

                // The dependent plots are collected here, before anything is written, and their
                // start dates are recomputed near the end of the second session.
                dependantPlots = CropCycleStartDateComputer.ExecuteOnDependant(plots.Select(item => item.Id), session.Connection, businessResult);
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // Every plot in the batch, including added secondary plots, is locked before any
                // write, and invalidation below runs only if locking succeeded.
                LockPlotRows(new HashSet<Guid>(plots.Select(plot => plot.Id)), session.Connection as Connect, businessResult);

                // A null mapObjects list becomes an empty dictionary, so every plot then gets a
                // null map object. A duplicate map object Id makes ToDictionary throw.
                var dicMapObjects = mapObjects?.ToDictionary(mapObject => mapObject.Id) ?? new Dictionary<Guid, PVMapObject>();

                if (businessResult.IsSuccess)
                {
                    InvalidePlots(plotFilter, plots, session.Connection as Connect);
                    InvalidateEconomic(plots.Select(plot => plot.Id), session.Connection, businessResult);
                }

                if ((infoLevels & PlotInfoLevels.Environment) != 0)
                {
                    DeleteExcludedSpeAreaNotCalculatedAnymore(plots, actualPlots, session.Connection, businessResult);
                    DeleteExcludedZntAreaNotCalculatedAnymore(plots, actualPlots, session.Connection, businessResult);
                }

                // Runs for every call, whatever infoLevels holds. It compares each incoming plot
                // with its stored state.
                DeletePlantedGrapesWhenAttachmentKindChanged(plots, actualPlots, changes, session.Connection, businessResult);

                // Planted grapes are not updated in sync mode.
                if (plotFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                {
                    UpdatePlantedGrapes(plots, dicMapObjects, changes, session.Connection as Connect, businessResult);
                }

                if ((infoLevels & PlotInfoLevels.PlotCrops) != 0)
                {
                    // We need to reload the crop dates because the crop dates can be changed by the trigger TnD_DestructionDate.
                    // Use ApplicationCRUD to apply rules on the trigger. Note that we forced the trigger UtD_CropDates to do nothing.
                    var updatedPlots = CropDatesUpdater.Execute(plots, plotFunctionManager, session.Connection, businessResult);
                    // We need to override the crop attribute in changes because the crop dates can be changed by the trigger UtD_CropDates (on destruction date).
                    // Used for push changes (PV_PlotDal.PushChanges)
                    if (changes != null)
                    {
                        foreach (var newPlot in updatedPlots)
                        {
                            changes.Get(newPlot.Id).Crop = newPlot.PlotCrop;
                        }
                    }
                }

                // Pairs each plot with its map object by MapObjectId. When no match exists,
                // TryGetValue leaves mapObject null, and the pair still goes to
                // UpdatePlotsDetails, where a null map object means no map object update for that
                // plot.
                var plotMapObjects = plots.ConvertAll(plot =>
                {
                    dicMapObjects.TryGetValue(plot.MapObjectId, out PVMapObject mapObject);

                    return new PlotMapObject(plot, mapObject);
                });

                // Only pairs that found a map object take part in setting the object business
                // kind.
                SetObjectBusinessKind(plotMapObjects.Where(item => item.MapObject != null).ToList(), session.Connection, businessResult);

                if ((infoLevels & PlotInfoLevels.TracabilityClosed) != 0)
                {
                    UpdateTracabilityClosed(plots, actualPlots, session.Connection, businessResult);
                }

                if ((infoLevels & PlotInfoLevels.CropCycle) != 0)
                {
                    UpdateCropCycle(plots, actualPlots, session.Connection, businessResult);
                }

                if ((infoLevels & PlotInfoLevels.TracabilityValidation) != 0)
                {
                    UpdateTracabilityValidation(plots, actualPlots, session.Connection, businessResult);
                }

                if ((infoLevels & PlotInfoLevels.DocumentaryTrailMgtData) != 0)
                {
                    UpdatePlotPtAnalyzes(plots, session.Connection, businessResult);
                }

                UpdatePlotsDetails(
                    plotMapObjects,
                    actualPlots,
                    plotFilter,
                    sheetId,
                    infoLevels,
                    session.Connection as Connect,
                    businessResult);

                // After a failure in the per-plot updates, the method returns without calling
                // Complete on the second session.
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                // Only plots with a map object and a crop whose plot kind differs from the stored
                // one are sent. Each plot kind is converted to an object kind with
                // PVPlotKindToObjetKind. For example, if a stored plot kind is changed in the
                // batch, its map object gets the object kind of the new plot kind.
                new MapObjectDalService().UpdateObjectBusinessKindId(
                    plots
                        .Where(item => item.MapObjectId != Guid.Empty)
                        .Where(item => item.PlotCrop != null)
                        .Where(item => actualPlots.ContainsKey(item.Id) && actualPlots[item.Id].PlotCrop.PVPlotKindId != item.PlotCrop.PVPlotKindId)
                        .Select(item => Tuple.Create(item.MapObjectId, PVPlotKindToObjetKind((PVPlotKinds)item.PlotCrop.PVPlotKindId)))
                        .ToList(), SheetBusinessKindKind.Map, session.Connection, businessResult);

                if (infoLevels.HasFlag(PlotInfoLevels.CadastralSurveyResult))
                {
                    UpdatePlotCharacteristics(plots, businessResult, session);
                }

                if ((infoLevels & (PlotInfoLevels.CropCycle | PlotInfoLevels.PlotCrops)) != 0 &&
                    plotFunctionManager.GetFunction("305").RightType != RightType.None)
                {
                    // Runs only when crop or crop cycle data was requested and the right for
                    // function 305 is granted. A plot with a null CropCycle is passed with a new
                    // empty CropCycle, and changes receives the recomputed values.
                    CropCycleStartDateComputer.Execute(plots.ConvertAll(item => Tuple.Create(item.Id, item.CropCycle ?? new CropCycle())), changes, session.Connection, businessResult);
                }

                // This separate change set records which dependent plots had their start date
                // recomputed, so their modification date can be stamped too.
                var changesForOptimisticLock = new PlotChanges();

                CropCycleStartDateComputer.Execute(dependantPlots, changesForOptimisticLock, session.Connection, businessResult);

                // The batch Ids and the Ids of the changed dependants are merged into one set, so
                // each plot is stamped once. For example, a batch {A, B} with dependant changes
                // {B, C} stamps A, B and C.
                UpdateLastModificationUTCDate(new HashSet<Guid>(plots.Select(item => item.Id).Concat(changesForOptimisticLock.Select(item => item.Id))), session.Connection, businessResult);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Saves the cadastral survey characteristics only if loading the values to update
        /// succeeded. Both results are merged into the shared result.
        /// </summary>
        private static void UpdatePlotCharacteristics(List<Plot> plots, BusinessResult businessResult, DataAccessSession<SqlDataExceptionHandlerPlot> session)
        {
            businessResult.Merge(LoadPlotCharacteristicsToUpdate(plots, session.Connection));

            if (businessResult.IsSuccess)
            {
                businessResult.Merge(SavePlotCharacteristics(plots, session.Connection));
            }
        }

        /// <summary>
        /// Sends each pair to UpdatePlot together with its stored state. Plots with no stored state
        /// are skipped without any error, and the loop stops at the first failure, so later plots
        /// are not written.
        /// </summary>
        private void UpdatePlotsDetails(
            IEnumerable<PlotMapObject> plotMapObjects,
            Dictionary<Guid, Plot> actualPlots,
            PlotFilter plotFilter,
            Guid sheetId,
            PlotInfoLevels infoLevels,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plotMapObjects, "plotMapObjects");
            ParameterHelper.CheckNullParameter(actualPlots, "actualPlots");

            foreach (PlotMapObject plotMapObject in plotMapObjects)
            {
                Plot plot = plotMapObject.Plot;

                if (actualPlots.TryGetValue(plot.Id, out Plot actualPlot))
                {
                    PVMapObject mapObject = plotMapObject.MapObject;

                    UpdatePlot(plotFilter, plot, mapObject, sheetId, infoLevels, actualPlot, connect, businessResult);

                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when PlotCadastralPlots is requested. For each plot of kind P that no PC plot
        /// in the batch points to through MainPlotId, the referenced cadastral plots are listed and
        /// those whose Id is not already in the batch are appended. Candidates are collected first
        /// and added after the loop, because the batch list is searched inside the loop. After an
        /// error, no further plot is looked up.
        /// </summary>
        private static BusinessResult AddUpdatingCadastralSecondaryPlots(List<Plot> plots, PlotInfoLevels infoLevels, ConnectBase connect)
        {
            var businessResult = new BusinessResult();

            var updatingPlots = new List<Plot>();

            if (infoLevels.HasFlag(PlotInfoLevels.PlotCadastralPlots) && plots != null)
            {
                foreach (var plot in plots)
                {
                    if (plot?.PlotCrop?.PVPlotKindId == (int)PVPlotKinds.P &&
                        businessResult.IsSuccess &&
                        !plots.Any(item => item?.PlotCrop?.PVPlotKindId == (int)PVPlotKinds.PC && Equals(item?.PlotCrop?.MainPlotId, plot.Id)))
                    {
                        var referenceCadastralPlots = PlotRuleService.ListCadastralForSecondaryPlots(plot, infoLevels, connect, businessResult);

                        if (referenceCadastralPlots != null)
                        {
                            updatingPlots.AddRange(referenceCadastralPlots.Where(item => !plots.Select(item2 => item2.Id).Contains(item.Id)));
                        }
                    }
                }

                plots.AddRange(updatingPlots);
            }

            return businessResult;
        }

        /// <summary>
        /// TfiInvalidater gets a conversion factor: the plot unit conversion value in PlotArea
        /// conversion mode, otherwise 1.
        /// </summary>
        private void InvalidePlots(PlotFilter plotFilter, IEnumerable<Plot> plots, Connect connect)
        {
            if (plotFilter.UnitConversionMode == UnitConversionMode.PlotArea)
            {
                TfiInvalidater.Execute(plots, PlotUnitConversionValue(connect, new BusinessResult()), connect);
                return;
            }

            TfiInvalidater.Execute(plots, 1, connect);
        }

        /// <summary>
        /// Writes one plot inside its own DataAccessSession on the outer connection. It builds the
        /// UPDATE from the requested levels plus the levels implied by changes against the stored
        /// plot. It clears data tied to a farm change, updates the map object, growth stages and
        /// stock costs, runs the UPDATE and then the related data, and records the plot source.
        /// Each failure returns before Complete.
        /// </summary>
        private void UpdatePlot(PlotFilter plotFilter, Plot plot, PVMapObject mapObject, Guid sheetId, PlotInfoLevels plotInfoLevels, Plot oldPlot, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plot, "plot");
            ParameterHelper.CheckNullParameter(plotFilter, "plotFilter");
            SyncSqlQueryService.CheckSyncNullParameter(plotFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // A null result is replaced with a local one, so errors in that case are not reported
            // to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // A changed map object or destruction date adds MapObjects or PlotCrops even when
                // the caller did not request them. This widens both the query and the related-data
                // updates.
                PlotInfoLevels updatePlotInfoLevels = plotInfoLevels | GetUpdatePlotInfosLevels(plot, oldPlot);
                string updatePlotsQuery = GetUpdatePlotQuery(updatePlotInfoLevels, mapObject);

                InitUnitConversion(connect, businessResult);

                if (!businessResult.IsSuccess)
                {
                    return;
                }

                bool isFarmChanged = PlotRuleService.IsFarmChanged(plot, session.Connection, businessResult);

                // When the farm changed, fertilisation data and harvest invoice lines linked to
                // the plot are deleted before the row is written. If either delete fails, the plot
                // is left unwritten.
                if (businessResult.IsSuccess && isFarmChanged)
                {
                    DeleteFertiPlot(plot.Id, plotFilter, session.Connection, businessResult);
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }

                    HarvestInvoiceLineDalService.DeleteHarvestInvoiceLineLinkedToPlot(plot.Id, session.Connection, businessResult);
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                }

                // The map object is not written in sync mode or when the plot has none.
                if (plotFilter.FilterInfoLevels != FilterInfoLevels.Sync && mapObject != null)
                {
                    new MapObjectDalService().UpdateMapObjects(new List<PVMapObject> { mapObject }, sheetId, true, session.Connection, businessResult);
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                }

                DeleteGrowthStageOnActions(plot, session.Connection, businessResult);

                InvalidateStockAndCreditCost(plot, updatePlotInfoLevels, oldPlot, session.Connection, businessResult);

                using (SqlCommand command = session.Connection.CreateSqlCommand(updatePlotsQuery))
                {
                    SetUpdatePlotCommandParameters(command, plotFilter, plot, mapObject, updatePlotInfoLevels, session.Connection, businessResult);
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                    // No affected row means no stored plot has this Id. The method records an
                    // entity-not-found error and returns before the related data is updated or the
                    // session is completed.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        businessResult.AddError<Plot>(() => plot, BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorEntityNotExist");
                        return;
                    }

                    UpdatePlotData(plotFilter, plot, oldPlot, session.Connection as Connect, updatePlotInfoLevels, businessResult);
                }

                if (businessResult.IsSuccess)
                {
                    AddPlotSource(plot, session.Connection as Connect, businessResult);
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Records a plot source link only when the plot description holds a SourceId. Otherwise
        /// nothing is added.
        /// </summary>
        private static void AddPlotSource(Plot plot, ConnectBase connect, BusinessResult br)
        {
            if (plot.PlotDescription.SourceId.HasValue)
            {
                new PlotSourceAdder()
                {
                    Connect = connect,
                    BR = br,
                    PlotSources = [new() { PlotId = plot.Id, SourceId = plot.PlotDescription.SourceId.Value }]
                }.Execute();
            }
        }

        /// <summary>
        /// Returns None when either plot is null. MapObjects is set when the map object Ids differ,
        /// and PlotCrops when both crops exist and their destruction dates differ. For example, the
        /// same map object with a new destruction date gives PlotCrops only. If either crop is
        /// null, only the map object check counts.
        /// </summary>
        private static PlotInfoLevels GetUpdatePlotInfosLevels(Plot oldPlot, Plot newPlot)
        {
            PlotInfoLevels updatedPlotInfoLevels = PlotInfoLevels.None;

            if (newPlot == null || oldPlot == null)
            {
                return updatedPlotInfoLevels;
            }

            if (!GuidHelper.IsEqual(newPlot.MapObjectId, oldPlot.MapObjectId))
            {
                updatedPlotInfoLevels = PlotInfoLevels.MapObjects;
            }

            if (newPlot.PlotCrop == null || oldPlot.PlotCrop == null)
            {
                return updatedPlotInfoLevels;
            }

            if (!DateHelper.IsEqualTo(newPlot.PlotCrop.DestructionDate, oldPlot.PlotCrop.DestructionDate))
            {
                updatedPlotInfoLevels |= PlotInfoLevels.PlotCrops;
            }

            return updatedPlotInfoLevels;
        }

        /// <summary>
        /// Each block runs only when all bits of its flag are present. Environment, cadastral
        /// plots, map object and fertilisation-method updates do not check IsSuccess first, while
        /// the later blocks run only while the result is still successful.
        /// </summary>
        private void UpdatePlotData(PlotFilter plotFilter, Plot plot, Plot oldPlot, Connect connectLocal, PlotInfoLevels plotInfoLevels, BusinessResult businessResult)
        {
            if ((plotInfoLevels & PlotInfoLevels.Environment) == PlotInfoLevels.Environment)
            {
                UpdatePlotEnvironment(plotFilter, plot, connectLocal, businessResult);
            }

            if ((plotInfoLevels & PlotInfoLevels.PlotCadastralPlots) == PlotInfoLevels.PlotCadastralPlots)
            {
                UpdatePlotCadastralPlots(plotFilter, plot, connectLocal, businessResult);
            }

            if ((plotInfoLevels & PlotInfoLevels.PACs) == PlotInfoLevels.PACs && businessResult.IsSuccess && plot.PlotPAC != null)
            {
                UpdatePlotPAC(plot, connectLocal, businessResult);
            }

            if ((plotInfoLevels & PlotInfoLevels.Quality) == PlotInfoLevels.Quality && businessResult.IsSuccess && plot.PlotPER != null)
            {
                UpdatePlotPER(plot, connectLocal, businessResult);
            }

            if ((plotInfoLevels & PlotInfoLevels.MapObjects) == PlotInfoLevels.MapObjects)
            {
                // When map objects are in scope, the OAD phyto data compares the new plot with the
                // stored one, and the plot description is then rewritten.
                OADPhytoDalService.Update(plot, oldPlot, connectLocal, businessResult);
                businessResult.Merge(UpdatePlotDescription(plot, connectLocal));
            }

            if ((plotInfoLevels & PlotInfoLevels.IsSecondaryRefersMain) == PlotInfoLevels.IsSecondaryRefersMain)
            {
                UpdatePlotFertiMethods(plot, connectLocal, businessResult);
            }

            if ((plotInfoLevels & PlotInfoLevels.PlotMileos) == PlotInfoLevels.PlotMileos && businessResult.IsSuccess)
            {
                // When the incoming plot has mileos they are merged, in sync mode when the filter
                // is Sync. When it has none but the stored plot had some, the stored ones are
                // deleted.
                if (plot.PlotMileos != null)
                {
                    businessResult.Merge(MergePlotMileos(plot, plotFilter.FilterInfoLevels == FilterInfoLevels.Sync, connectLocal));
                }
                else if (oldPlot.PlotMileos != null)
                {
                    DeletePlotMileos(new HashSet<Guid> { plot.Id }, connectLocal, businessResult);
                }
            }

            if (businessResult.IsSuccess)
            {
                // Runs whatever the levels, for the plot's SupportId, as long as the result is
                // still successful.
                businessResult.Merge(ResetActionPersistence(plot.PlotDescription.SupportId, connectLocal));
            }

            if ((plotInfoLevels & PlotInfoLevels.ActuallyDeclared) == PlotInfoLevels.ActuallyDeclared && businessResult.IsSuccess)
            {
                // ActuallyDeclared is added by UpdatePlots only when the solution country code is
                // "ES", unless the caller passes it.
                CuadernoPlotDal.Merge(new List<Plot> { plot }, connectLocal, businessResult);
            }

            if ((plotInfoLevels & PlotInfoLevels.PlotCrops) == PlotInfoLevels.PlotCrops && businessResult.IsSuccess)
            {
                // With crop data in scope, the Wanaka order plot is deleted when the crop differs
                // from the stored one.
                businessResult.Merge(WanakaOrderDalService.DeleteOrderPlotIfPlotCropChanged(plot, oldPlot, connectLocal));
            }
        }
    }
}
