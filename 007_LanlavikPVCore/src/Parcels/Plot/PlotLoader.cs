/*
 * Loads plot records from SQL Server into Plot objects in two ways: a synchronisation path that
 * returns deleted ids or added and updated plots, capped by a plot threshold and recorded through
 * the sync context, and an on-demand path that loads plots matching a PlotFilter. Each path builds
 * one main query through PlotQueryBuilder, and the PlotInfoLevels flags decide which column groups
 * it selects. Each row is read into a Plot by shared Read* methods that take columns by name, so
 * every Add* field list must stay in step with its reader. After the main reader, batch queries
 * keyed by the collected plot ids attach sections such as ZNT surfaces, specifications, actions,
 * Mileos data, characteristics, traceability and crop cycles. Instance methods share Connect, Br
 * and FunctionManager, which must be set before use, and most failures are merged into a
 * BusinessResult.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.List.ZNT;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Characteristic;
    using Lanlavik.PV.Core.Fertilizing;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.List.ZNT;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.Rights;
    using Microsoft.Data.SqlClient;

    /// <summary>
    ///  <para tag="cg-service-summary">Ce service permet de charger les parcelles</para>
    /// </summary>
    public class PlotLoader
    {
        /// <summary>
        /// Connection used by every instance query and handed to the static helpers;
        /// GetAddedUpdatedSync and LoadNoSync create their commands on it directly, so it must be
        /// set before they are called.
        /// </summary>
        public Progiciel.Data.Connect Connect { get; set; }
        /// <summary>
        /// Accumulates messages from every sub-load; several steps check IsSuccess or HasViolations
        /// on it to decide whether to commit a session or stop, so an earlier failure can also
        /// suppress later work.
        /// </summary>
        public BusinessResult Br { get; set; }
        /// <summary>
        /// Source of access rights, read through numbered function codes, and handed to the action
        /// loader so that it applies the same rights.
        /// </summary>
        public FunctionManager FunctionManager { get; set; }

        /// <summary>
        /// Turns a SyncFilter into criteria on the builder, and the order of the checks matters.
        /// Explicit ids are the only criterion when present. A delete sync adds nothing after the
        /// reset. Otherwise trace plots are dropped unless requested, harvest years restrict the
        /// set, and farm groups are assigned either from the filter or as an empty list.
        /// </summary>
        private static void SetFilterSyncPlots(PlotQueryBuilder qb, SyncFilter filter)
        {
            // The reset runs before any criterion is set here, so nothing it does can undo the
            // assignments below.
            PlotFilterHelper.ResetFilter(qb);

            // With explicit ids, the method returns at once: the trace, harvest-year and
            // farm-group rules below do not apply, and the ids alone select the rows.
            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
                return;
            }

            // In a delete sync, only the reset state is kept, so GetDeletedSync queries without
            // any kind, year or farm-group restriction beyond what the reset leaves.
            if (SyncSqlQueryService.CurrentSyncContext.SyncAction == SyncAction.Delete)
            {
                return;
            }

            if (!filter.LoadTrace)
            {
                // Clears only the Trace bit with AND NOT and keeps every other kind; for example,
                // Plot|Trace becomes Plot, and a value without Trace is unchanged.
                qb.Kinds &= ~PVPlotKinds.Trace;
            }

            if (filter.HaveHarvestYearIds)
            {
                qb.HarvestYearIds = filter.HarvestYearIds;
            }

            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
                // Returning here keeps the filter's farm groups; falling through would overwrite
                // them with the empty list below.
                return;
            }

            // When the filter carries no farm groups, an empty list is assigned rather than
            // leaving the builder's value, so the builder decides what an empty list selects.
            qb.FarmGroupIds = new List<Guid>();  
        }

        /// <summary>
        /// Returns the ids of plots selected by the sync filter, reading only PV.Plot.Id. The row
        /// count is capped by the plot threshold, and the ids are recorded with SaveLastEntityId
        /// for the sync context. The session commits only when Br still reports success.
        /// </summary>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            // Uses the same keyword prefix as MakeQueryBuilderSync, so both sync queries are built
            // the same way.
            PlotQueryBuilder qb = new PlotQueryBuilder() {KeywordsPrefix = "@"};

            qb.Fields.Set("PV.Plot.Id");

            SetFilterSyncPlots(qb, filter);

            // Build must come after the fields and filter are set, because qb.Query is read from
            // the built builder just below.
            qb.Build();

            List<Guid> ids = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    // The threshold is read on the session's own connection. The same value caps
                    // the rows in CompleteQuery and is passed to SaveLastEntityId, so both use one
                    // batch size.
                    int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Plot, session.Connection as Progiciel.Data.Connect, Br);

                    // Builder parameters are attached before CompleteQuery amends the command with
                    // the PV.Plot Id key and the threshold cap.
                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.Plot", "Id", thresholdValue, null);

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        // Ids are collected in the order the completed query returns them; no
                        // de-duplication is done here.
                        while (r.Read())
                        {
                            ids.Add(r.GetValue<Guid>("Id"));
                        }
                    }

                    // Records the ids read in this batch against the threshold, so the sync
                    // context holds the last entity of this call.
                    SyncSqlQueryService.SaveLastEntityId(ids, thresholdValue);

                    // Only a successful Br commits the session; otherwise the session is disposed
                    // without Complete.
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Builds the added-or-updated plots for a sync. Lookup data for the Environment section,
        /// the threshold, the query, conversion factors and rights are prepared once. One pass over
        /// the reader then creates a Plot per row and fills its row-based sections. Batch loads for
        /// the whole list run afterwards, and the last entity id is saved. Unlike LoadNoSync, this
        /// path has no history loader, no fertilisation or analysis row reads, and no crop-history
        /// complement.
        /// </summary>
        public List<Plot> GetAddedUpdatedSync(PlotFilter filter, PlotInfoLevels infoLevels)
        {
            SPEKindCollection speKinds = null;
            Dictionary<Guid, ZNTKind> zntKinds = null;
            PlotSettings plotSettings = null;

            // SPE kinds, ZNT kinds and plot settings are needed by every row and by ReadZnts, so
            // they are loaded once here. They stay null when Environment is not requested, and
            // every Environment read is skipped under the same flag.
            if (infoLevels.HasFlag(PlotInfoLevels.Environment))
            {
                speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Standard, Connect, Br);

                // The ZNT kinds are keyed by Id so that ReadZnts can resolve each surface's kind
                // directly; a repeated Id in the list would make ToDictionary throw.
                zntKinds = new ZNTKindDalService().LoadZNTKinds(true, Connect, Br).ToDictionary(item => item.Id);

                plotSettings = GetPlotSettings(Br);
            }

            // The threshold is read once; it is both the row cap given to CompleteQuery and the
            // batch value given to SaveLastEntityId at the end.
            int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Plot, Connect, Br);

            PlotQueryBuilder qb = MakeQueryBuilderSync(filter.SyncFilter, infoLevels);
            int maxRecord = thresholdValue;
            // Divisor for plot surfaces. It is zero when values are not converted or no conversion
            // can be found, and the readers treat zero as a special case.
            decimal plotUnitConversionValue = GetPlotUnitConversion(filter);
            // Reference-unit factors for yields; the dictionary is null unless the filter asks for
            // converted values.
            Dictionary<Guid, decimal> unitConversions = GetUnitConversions(filter);
            // Each right is looked up once per call rather than per row. Any right type other than
            // NoAccess counts as granted.
            bool haveReadPlotProductionModePermission = FunctionManager.GetFunction("138").RightType != RightType.NoAccess;
            bool haveWineryGenerationPermission = FunctionManager.GetFunction("275").RightType != RightType.NoAccess;

            List<Plot> plots = new List<Plot>();

            using (SqlCommand cmd = Connect.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                // Caps the number of rows at the threshold. Unlike GetDeletedSync, this command is
                // created on Connect directly, outside a DataAccessSession.
                SqlQueryService.CompleteQuery(cmd, "PV.Plot", "Id", maxRecord);
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    Plot plot = null;
                    while (r.Read())
                    {
                        // The Id goes through the sync helper rather than GetGuidFromDataReader,
                        // so it is read the same way as entity ids elsewhere in the sync context.
                        Guid itemId = SyncSqlQueryService.GetEntityId<Guid>(r, "Id");

                        // A new Plot with an empty PlotCrop is created and listed before any
                        // section is read, so later readers can use PlotCrop without checking for
                        // null.
                        plot = new Plot();
                        plot.PlotCrop = new PlotCrop();
                        plots.Add(plot);

                        // The kind is read first because the PAC, PER, crop-yield and Cuaderno
                        // readers branch on it.
                        PVPlotKinds kinds = (PVPlotKinds) SqlQueryService.GetIntFromDataReader(r, "PVPlotKindId");

                        plot.Id = itemId;
                        plot.MapObjectId = SqlQueryService.GetGuidFromDataReader(r, "MapObjectId");
                        plot.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(r, "ObjectBusinessKindId");
                        plot.PlotHistory = new PlotHistory();
                        // YearCode is the stored YearId minus one; for example, a YearId of 10
                        // gives 9. The history code later compares item years against this value.
                        plot.PlotHistory.YearCode = SqlQueryService.GetIntFromDataReader(r, "YearId") - 1;

                        // The order matters: ReadCropInfo sets YieldUnitId, which
                        // ReadYieldHistoryInfo uses below.
                        ReadPlotInfo(r, infoLevels, filter, plotUnitConversionValue, plot, kinds);
                        ReadEnvironmentInfo(r, infoLevels, filter, speKinds, plotUnitConversionValue, plotSettings, plot);
                        ReadCropInfo(r, infoLevels, filter, unitConversions, plot, kinds);

                        if (haveReadPlotProductionModePermission)
                        {
                            // PAC data is read only when the right is granted. ReadPlotPACData
                            // itself also returns null without the PacInfo flag or for any kind
                            // other than Plot.
                            plot.PlotPAC = ReadPlotPACData(r, infoLevels, kinds);
                        }

                        // In the sync path, PER data is read only for rows whose kind is exactly
                        // Plot. LoadNoSync has no kind check at this point.
                        if (haveWineryGenerationPermission && kinds == PVPlotKinds.Plot)
                        {
                            plot.PlotPER = ReadPERInfo(r, infoLevels);
                        }
                            
                        // Must follow ReadCropInfo, because each past yield is converted with
                        // PlotCrop.YieldUnitId. When CropInfo was not requested, the unit is null
                        // and the yields pass through unconverted.
                        ReadYieldHistoryInfo(r, infoLevels, filter, unitConversions, plot);

                        // Reading the Cuaderno section also runs a cover-kind query for this plot
                        // through ReadCoverKinds, while the main reader is still open.
                        ReadCuadernoInfo(r, infoLevels, kinds, plot);
                    }
                }

                // The batch sections below run after the main reader has been disposed, each with
                // one query over the whole list of plots.
                if (infoLevels.HasFlag(PlotInfoLevels.CadastralPlots))
                {
                    ReadCadastralPlots(plots, filter.UnitConversionMode);
                }

                if (infoLevels.HasFlag(PlotInfoLevels.Environment))
                {
                    ReadSpecifications(plots);
                    // ZNT surfaces are divided by the plot conversion value in converted mode and
                    // by one otherwise, so unconverted values pass through unchanged. If converted
                    // mode found no conversion, the divisor is zero and LoadZnts sets the surfaces
                    // to zero.
                    ReadZnts(plots, zntKinds, filter.UnitConversionMode == UnitConversionMode.ConvertedValues ? plotUnitConversionValue : decimal.One);
                }

                if (infoLevels.HasFlag(PlotInfoLevels.Action))
                {
                    ReadActions(plots, filter);
                }

                if (infoLevels.HasFlag(PlotInfoLevels.PlotInfo))
                {
                    OADPhytoDalService.Read(plots, Br, Connect);
                }

                if (infoLevels.HasFlag(PlotInfoLevels.Results))
                {
                    // These loaders build their own BusinessResult; merging it is how their errors
                    // reach Br.
                    Br.Merge(ReadPlotResults(plots, Connect));
                }

                if (infoLevels.HasFlag(PlotInfoLevels.PlotMileos))
                {
                    Br.Merge(ReadPlotMileos(plots, Connect));
                }

                if (infoLevels.HasFlag(PlotInfoLevels.PlotCharacteristics))
                {
                    Br.Merge(ReadPlotCharacteristics(plots, Connect));
                }

                if (infoLevels.HasFlag(PlotInfoLevels.TracabilityClose))
                {
                    LoadTracabilityClose(plots);
                }

                if (infoLevels.HasFlag(PlotInfoLevels.CropCycle))
                {
                    LoadCropCycle(plots);
                }

                // The id of every plot built, including those with failed complements, is saved
                // against the threshold for the sync context.
                SyncSqlQueryService.SaveLastEntityId(plots, item => item.Id, thresholdValue);
            }

            return plots;
        }

        /// <summary>
        /// Materialises the plots once and lets the fertilisation helper load the result data for
        /// them.
        /// </summary>
        private static BusinessResult ReadPlotResults(IEnumerable<Plot> plots, Progiciel.Data.Connect connect)
        {
            return PlotFertiEngineHelperService.GetPlotResult(plots.ToList(), connect);
        }

        /// <summary>
        /// Adds the base columns that every sync row read needs: Id, kind, YearId, MapObjectId and
        /// ObjectBusinessKindId. The no-sync builder selects the Id under the alias PlotId instead,
        /// so the two paths read the Id under different names.
        /// </summary>
        public static void AddMainFields(PlotQueryBuilder qb)
        {
            qb.Fields.Add(
                          "PV.Plot.Id",
                          "PV.Plot.PVPlotKindId",
                          "PV.HarvestYear.YearId",
                          "PV.Plot.MapObjectId",
                          "PV.MapObject.ObjectBusinessKindId"
                         );
        }

        /// <summary>
        /// Entry point that loads the given ids at the standard level with the threshold off,
        /// through a temporary loader that shares the given connection, result and rights. The
        /// connection is converted with as, so a connection of any other type leaves Connect null.
        /// </summary>
        public static List<Plot> LoadNoSync(IEnumerable<Guid> ids, PlotInfoLevels infoLevels, FunctionManager functionManager, ConnectBase conn, BusinessResult br)
        {
            List<Plot> result = new List<Plot>();
            PlotFilter filter = new PlotFilter
                                {
                                    LoadingLevel = LoadingLevel.Standard,
                                    Ids = ids.ToHashSet(),
                                    // On ne veut pas "couper" si le seuil est atteint, car ce seuil concerne les syncho et pas les chargements 'On demmande des parcelles donc on veut forcément les parcelles demandées' 
                                    RespectThreshold = false
                                };

            // A throwaway loader carries the state that the instance overload needs; the plots
            // land in result, which is returned even when Br reports errors.
            new PlotLoader
            {
                Connect = conn as Progiciel.Data.Connect,
                Br = br,
                FunctionManager = functionManager
            }.LoadNoSync(filter, infoLevels, result);

            return result;
        }

        /// <summary>
        /// Appends the plots matching the filter to dst. The count before loading is kept so that
        /// the complements run only on plots added by this call, not on entries already in dst. A
        /// SqlException is analysed into Br and ends the call before the complements, and the plots
        /// already appended stay in dst.
        /// </summary>
        public void LoadNoSync(PlotFilter filter, PlotInfoLevels infoLevels, ICollection<Plot> dst)
        {
            Lanlavik.PV.Common.Parcels.Plot.SPEKindCollection speKinds = null;
            Dictionary<Guid, ZNTKind> zntKinds = null;
            PlotSettings plotSettings = null;
            // Same lookups as the sync path; they stay null without the Environment flag, and the
            // readers that use them are skipped under the same flag.
            if (infoLevels.HasFlag(PlotInfoLevels.Environment))
            {
                speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Standard, Connect, Br);

                zntKinds = new ZNTKindDalService().LoadZNTKinds(true, Connect, Br).ToDictionary(item => item.Id);

                plotSettings = GetPlotSettings(Br);
            }

            PlotQueryBuilder qb = MakeQueryBuilderNoSync(filter, infoLevels);
            decimal plotUnitConversionValue = GetPlotUnitConversion(filter);
            Dictionary<Guid, decimal> unitConversions = GetUnitConversions(filter);
            // Here PAC reading needs both the PacInfo flag and a right, checked under a different
            // function code than the sync path.
            bool haveReadPlotProductionModePermission = 
                (infoLevels.HasFlag(PlotInfoLevels.PacInfo) && FunctionManager.GetFunction("241").RightType != RightType.NoAccess);
            // PER reading needs the Per flag and the same right as the sync path, with no kind
            // restriction.
            bool haveWineryGenerationPermission = 
                (infoLevels.HasFlag(PlotInfoLevels.Per) && FunctionManager.GetFunction("275").RightType != RightType.NoAccess);
            // The count of entries in dst before this call starts marks where the newly loaded
            // plots begin.
            int initCollectionCount = dst.Count;
            try
            {
                // The history loader is given a null connection and opens its own scope,
                // connection and command only when a plot first needs history. Disposing it at the
                // end of this block completes and releases them.
                using (PlotHistoryLoader currentHistoryLoader = new PlotHistoryLoader(null))
                {
                    using (SqlCommand cmd = Connect.CreateSqlCommand(qb.Query))
                    {
                        qb.CopyParams(cmd.Parameters);
                        // No CompleteQuery here; any row cap and starting id come from
                        // SetThreshold on the builder.
                        using (SqlDataReader r = cmd.ExecuteReader())
                        {
                            Plot plot = null;
                            while (r.Read())
                            {
                                
                                plot = new Plot();
                                // Each plot is appended to dst as soon as it is created, so the
                                // complements find it by its position after initCollectionCount.
                                dst.Add(plot);

                                PVPlotKinds kinds = (PVPlotKinds) SqlQueryService.GetIntFromDataReader(r, "PVPlotKindId");
                                // PlotCrop gets the kind immediately, so code that filters on
                                // PVPlotKindId works even when neither CropInfo nor PlotInfo is
                                // requested.
                                plot.PlotCrop = new PlotCrop { PVPlotKindId = (int) kinds };

                                // MakeQueryBuilderNoSync selects the Id under the alias PlotId.
                                plot.Id = SqlQueryService.GetGuidFromDataReader(r, "PlotId");
                                plot.MapObjectId = SqlQueryService.GetGuidFromDataReader(r, "MapObjectId");
                                plot.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(r, "ObjectBusinessKindId");

                                plot.PlotHistory = new PlotHistory();
                                plot.PlotHistory.YearCode = SqlQueryService.GetIntFromDataReader(r, "YearId") - 1;

                                ReadPlotInfo(r, infoLevels, filter, plotUnitConversionValue, plot, kinds);
                                ReadEnvironmentInfo(r, infoLevels, filter, speKinds, plotUnitConversionValue, plotSettings, plot);
                                ReadCropInfo(r, infoLevels, filter, unitConversions, plot, kinds);

                                if (haveReadPlotProductionModePermission)
                                {
                                    plot.PlotPAC = ReadPlotPACData(r, infoLevels, kinds);
                                }

                                if (haveWineryGenerationPermission)
                                {
                                    plot.PlotPER = ReadPERInfo(r, infoLevels);
                                }

                                ReadYieldHistoryInfo(r, infoLevels, filter, unitConversions, plot);
                                // Runs after ReadPlotInfo, because the history query takes
                                // PreviousPlotId and HarvestYearId from PlotDescription and keeps
                                // the YearCode set above.
                                currentHistoryLoader.Execute(plot, infoLevels, filter, unitConversions, plotUnitConversionValue);

                                // Fertilisation values and analysis ids are read only in this
                                // no-sync path, and only when their columns were added under the
                                // same flags.
                                ReadFertiInfo(r, infoLevels, kinds, plot);

                                ReadCuadernoInfo(r, infoLevels, kinds, plot);
                                ReadPlotPtAnalyzes(r, infoLevels, plot);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                (new SqlDataExceptionHandlerPlot()).Analyze(ex, Br);
                // After an SQL error, the complements are skipped and Br holds the analysed error.
                return;
            }

            // Example: if dst held 3 plots and this call added 5, Skip(3) returns exactly those 5.
            List<Plot> loaded = dst.Skip(initCollectionCount).ToList();
            LoadNoSyncComplements(filter, infoLevels, zntKinds, plotUnitConversionValue, loaded);
        }

        /// <summary>
        /// Copies the leaf and irrigation-water analysis ids when ParameterizationAnalyzes is set;
        /// these columns are selected only under that flag by AddPlotPtAnalysisInfo. An existing
        /// PlotPtAnalysis object is kept and overwritten.
        /// </summary>
        private static void ReadPlotPtAnalyzes(IDataReader r, PlotInfoLevels infoLevels, Plot plot)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.ParameterizationAnalyzes))
            {
                return;
            }

            plot.PlotPtAnalysis ??= new PlotPtAnalysis();

            plot.PlotPtAnalysis.LeafAnalysisId = SqlQueryService.GetNullableGuidFromDataReader(r, "LeafAnalysisId");
            plot.PlotPtAnalysis.IrrigationWaterAnalysisId = SqlQueryService.GetNullableGuidFromDataReader(r, "IrrigationWaterAnalysisId");
        }

        /// <summary>
        /// Runs the batch sections on the plots of one no-sync call. The last action modification
        /// is always loaded, whatever the flags. Crop history is loaded only here and not in the
        /// sync path. The crop cycle is computed rather than read from PV.PlotCropCycle as the sync
        /// path does.
        /// </summary>
        private void LoadNoSyncComplements(PlotFilter filter, PlotInfoLevels infoLevels, Dictionary<Guid, ZNTKind> zNTKinds, decimal plotUnitConversionValue, List<Plot> loaded)
        {
            // Runs for every load with no flag check, so each loaded plot ends with a
            // LastActionModification or null.
            LoadLastActionModifications(loaded);

            if (infoLevels.HasFlag(PlotInfoLevels.CroppingHistory))
            {
                // Must run after the row loop, because it reads PreviousPlotId from each
                // PlotDescription.
                LoadCropHistory(loaded);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.TracabilityClose))
            {
                LoadTracabilityClose(loaded);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.CropCycle))
            {
                // Plots whose PVPlotKindId is 16 are left out and keep their CropCycle unset.
                List<Plot> filteredPlots = loaded.Where(item => item.PlotCrop.PVPlotKindId != 16).ToList();

                // Each remaining plot gets its own new CropCycle first, so the computer is handed
                // the same objects the plots hold, paired with their ids.
                filteredPlots.ForEach(item => item.CropCycle = new CropCycle());

                // SetAllCropCycleProperties is switched on before Execute, and the whole filtered
                // list goes in one call.
                new CropCycleStartDateComputer(Connect, Br) {SetAllCropCycleProperties = true}.Execute(filteredPlots.Select(item => Tuple.Create(item.Id, item.CropCycle)).ToList());
            }


            if (infoLevels.HasFlag(PlotInfoLevels.CadastralPlots))
            {
                // The conversion mode is passed through so that the cadastral loader converts its
                // own values in the same way.
                ReadCadastralPlots(loaded, filter.UnitConversionMode);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Environment))
            {
                ReadSpecifications(loaded);
                // ZNT surfaces are divided by the plot conversion value in converted mode and by
                // one otherwise, as in the sync path.
                ReadZnts(loaded, zNTKinds, filter.UnitConversionMode == UnitConversionMode.ConvertedValues ? plotUnitConversionValue : decimal.One);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.GrapeVariety))
            {
                // Planted grapes are loaded only in this path; the sync path does not read them.
                ReadPlantedGrapes(loaded);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Action))
            {
                ReadActions(loaded, filter);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PlotInfo))
            {
                OADPhytoDalService.Read(loaded, Br, Connect);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Results))
            {
                Br.Merge(ReadPlotResults(loaded, Connect));
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PlotMileos))
            {
                Br.Merge(ReadPlotMileos(loaded, Connect));
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PlotCharacteristics))
            {
                Br.Merge(ReadPlotCharacteristics(loaded, Connect));
            }

            if (infoLevels.HasFlag(PlotInfoLevels.TracabilityValidation))
            {
               // Traceability validation is loaded only here, after every other section.
               LoadTracabilityValidation(loaded);
            }
        }

        /// <summary>
        /// Gives every plot a validation object: the loaded one, or an empty new one when the plot
        /// has none. Unlike TracabilityClose and LastActionModification, which become null when
        /// missing, this never leaves null.
        /// </summary>
        private void LoadTracabilityValidation(IEnumerable<Plot> plots)
        {
            // The loaded rows are keyed by plot id for the lookup below; rows judged empty are
            // already left out by the loader.
            Dictionary<Guid, TracabilityValidation> datas = LoadTracabilityValidation(plots.Select(item => item.Id), Connect, Br).ToDictionary(item => item.Item1, item => item.Item2);

            foreach (Plot plot in plots)
            {
                if (datas.TryGetValue(plot.Id, out TracabilityValidation data))
                {
                    plot.TracabilityValidation = data;
                }
                else
                {
                    plot.TracabilityValidation = new TracabilityValidation();
                }
            }
        }

        /// <summary>
        /// Drives the query from the id table with a left join, so each requested id produces rows
        /// even without stored validation, with IsValid falling back to 0. Rows whose data is empty
        /// are dropped, so a plot with no row and a plot with an empty row look the same to the
        /// caller.
        /// </summary>
        private static List<Tuple<Guid, TracabilityValidation>> LoadTracabilityValidation(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            List<Tuple<Guid, TracabilityValidation>> datas = new List<Tuple<Guid, TracabilityValidation>>();

            const string sql = @"
SELECT
    P.Id,
    ISNULL(PTV.IsValid, 0) AS IsValid,
    PTV.UserId,
	PTV.ValidationDate,
	PTV.IsValid
FROM @PlotIds P
   LEFT OUTER JOIN PV.PlotTKTracabilityValidation PTV ON PTV.DomainId = @DomainId AND P.Id = PTV.PlotId
;";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    // Both queries scope the data to the current domain through the @DomainId
                    // parameter and limit it to the table-valued @PlotIds list.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid plotId = r.GetValue<Guid>("Id");
                            TracabilityValidation data = new TracabilityValidation
                                                         {
                                                             ValidationDate = SqlQueryService.GetNullableDateFromDataReader(r, "ValidationDate", DateTimeKind.Utc),
                                                             UserId = SqlQueryService.GetNullableGuidFromDataReader(r, "UserId"),
                                                             IsValid = SqlQueryService.GetBoolFromDataReader(r, "IsValid")
                                                         };

                            // Only validations with some content are returned; callers replace the
                            // missing ones with a new empty object.
                            if (!data.IsEmpty())
                            {
                                datas.Add(Tuple.Create(plotId, data));
                            }
                        }
                    }

                    // Commits only while br reports success; the list is returned either way.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return datas;
        }

        /// <summary>
        /// Reads one Mileos record per plot into a dictionary, attaches the rain corrections to
        /// those same objects, then assigns them to the plots that have data. Plots without a row
        /// keep their current PlotMileos. A fresh BusinessResult is returned for the caller to
        /// merge.
        /// </summary>
        private static BusinessResult ReadPlotMileos(IEnumerable<Plot> plots, Progiciel.Data.Connect connect)
        {
            BusinessResult br = new BusinessResult();
            Dictionary<Guid, PlotMileos> datas = new Dictionary<Guid, PlotMileos>();

            const string sql = @"
SELECT 
   PlotId,
   Raising30PercentDate,
   ActiveGrowthDate,
   StabilizedGrowthDate,
   HaulmSenescenceDate,
   HaulmStrippingDate,
   WeatherStationConstructor,
   StationConstructorCode,
   MileosPlotId,
   ObservationDate,
   MileosTechnicianId
FROM PV.PlotMileos PM
WHERE PM.DomainId = @DomainId AND PM.PlotId IN (SELECT Id FROM @PlotIds) 
";
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The ids are taken straight from the plots; repeated plots send their id
                    // repeatedly, and the IN clause still matches each row once.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plots.Select(x => x.Id)));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // The data object is read before the PlotId of the same row; both come
                            // from the current row.
                            PlotMileos data = ReadPlotMileosData(r);
                            Guid plotId = SqlQueryService.GetGuidFromDataReader(r, "PlotId");
                            // Dictionary.Add throws if the query returns the same PlotId twice, so
                            // one Mileos row per plot and domain is assumed.
                            datas.Add(plotId, data);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Runs after the first session is disposed and passes only the ids that have a Mileos
            // row, so every correction it reads belongs to an object already in the dictionary.
            br.Merge(ReadPlotMileosRainCorrection(datas, connect));

            foreach (Plot plot in plots)
            {
                // The dictionary lookup leaves plots without Mileos data untouched rather than
                // setting them to null.
                if (datas.ContainsKey(plot.Id))
                {
                    plot.PlotMileos = datas[plot.Id];
                }
            }

            return br;
        }

        /// <summary>
        /// Appends rain corrections to the matching PlotMileos, and the ORDER BY puts the newest
        /// correction first in each list. Only plots that already have a Mileos record are queried,
        /// and an empty dictionary sends an empty id table.
        /// </summary>
        private static BusinessResult ReadPlotMileosRainCorrection(Dictionary<Guid, PlotMileos> datas, Progiciel.Data.Connect connect)
        {
            BusinessResult br = new BusinessResult();

            const string sql = @"
SELECT 
    PlotId,
    CorrectionDate,
    BeforeTreatment,
    AfterTreatment
FROM PV.PlotMileosRainCorrection PMRC
WHERE PMRC.DomainId = @DomainId AND PMRC.PlotId IN (SELECT Id FROM @PlotIds) 
ORDER BY CorrectionDate DESC
";
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", datas.Keys));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid plotId = SqlQueryService.GetGuidFromDataReader(r, "PlotId");
                            // The query filters on the dictionary's own keys, so every PlotId it
                            // returns has an entry and the indexer finds it.
                            PlotMileos data = datas[plotId];
                            PlotMileosRainCorrection correction = new PlotMileosRainCorrection  
                                                                  {
                                                                      Date = SqlQueryService.GetDateFromDataReader(r, "CorrectionDate", DateTimeKind.Unspecified),
                                                                      BeforeTreatment = SqlQueryService.GetNullableDecimalFromDataReader(r, "BeforeTreatment"),
                                                                      AfterTreatment = SqlQueryService.GetNullableDecimalFromDataReader(r, "AfterTreatment")
                                                                  };
                            data.RainCorrections.Add(correction);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }

        ///<summary>
        /// Méthode mutualisée.
        /// </summary>
        public static PlotSettings GetPlotSettings(BusinessResult br)
        {
            // Loads the production-level settings and merges the loader's result into br; the cast
            // relies on LoadSettings returning a PlotSettings at this level.
            var result = (PlotSettings) new PlotSettingsDalService().LoadSettings(PVContextLevel.Production, out var baseBr);
            br.Merge(baseBr);

            return result;
        }

        /// <summary>
        /// Loads every action linked to the plots and gives each plot clones of its own actions.
        /// Distinct drops repeats under Plot's equality before keying by Id, and two distinct
        /// objects with one Id would make ToDictionary throw. An action linked to two plots is
        /// cloned once for each.
        /// </summary>
        private void ReadActions(IEnumerable<Plot> plots, PlotFilter filter)
        {
            Dictionary<Guid, Plot> dicPlots = plots.Distinct().ToDictionary(item => item.Id);

            // An empty plot list returns before any action query is made.
            if (dicPlots.Count == 0)
            {
                return;
            }

            // Every plot gets an empty collection before the load, so a plot without actions, or a
            // load that reports violations, ends with an empty collection rather than null.
            foreach (Plot plot in dicPlots.Values)
            {
                plot.Actions = new ActionCollection();
            }

            // The action filter is derived from the plot filter, restricted to the plot ids
            // collected above.
            ActionFilter actionFilter = ActionHelper.GetActionFilter(filter, dicPlots.Keys.ToList());

            ActionDalService aDalService = new ActionDalService();
            aDalService.SetFunctionManager(FunctionManager);

            // Actions are loaded deep, with detail, plot links and action data, so ActionPlots is
            // filled for the mapping below.
            ActionCollection actions = aDalService.LoadActionsWithDependencies(null, LoadingLevel.Deep, ActionInfoLevels.DETAIL | ActionInfoLevels.Plot | ActionInfoLevels.Action, actionFilter, Connect, Br);

            // On violations, the plots keep the empty collections set above and no action is
            // assigned.
            if (Br.HasViolations())
            {
                return;
            }

            foreach (Lanlavik.PV.Common.Action.Action action in actions)
            {
                foreach (ActionPlot item in action.ActionPlots)
                {
                    // Links to plots outside this load are ignored by the TryGetValue lookup.
                    if (dicPlots.TryGetValue(item.PlotId, out Plot plot))
                    {
                        // Each plot receives its own clone, so changing one plot's action does not
                        // change another plot's copy.
                        plot.Actions.Add(action.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Sets the row cap and starting id on the no-sync builder. The defaults are no starting id
        /// and a MaxRecord of -1, which is kept when the filter is null or does not respect the
        /// threshold. When it does, the plot threshold becomes the cap and the filter's
        /// LastLoadedId the starting id.
        /// </summary>
        private void SetThreshold(PlotQueryBuilder qb, PlotFilter filter)
        {
            qb.MinId = null;
            qb.MaxRecord = -1;

            if (filter == null)
            {
                return;
            }

            if (filter.RespectThreshold)
            {
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.Plot, Connect, Br);
                qb.MinId = filter.LastLoadedId;
            }
        }

        /// <summary>
        /// Returns the divisor applied to plot surfaces. It is zero, a value the readers treat as
        /// no conversion, when the filter is not in converted mode, when no plot surface unit is
        /// set, or when br already reports a failure. That failure may come from an earlier step,
        /// not only from the unit load.
        /// </summary>
        public static decimal GetPlotUnitConversion(FilterBase filter, Progiciel.Data.Connect connect, BusinessResult br)
        {
            if (filter.UnitConversionMode != UnitConversionMode.ConvertedValues)
            {
                return decimal.Zero;
            }

            Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, connect, out var subBr);
            br.Merge(subBr);

            if (unit == null || !br.IsSuccess)
            {
                return decimal.Zero;
            }

            // A fresh sub-result is used so that only the conversion call's messages are merged,
            // and the unit load's messages are not merged a second time.
            subBr = new BusinessResult();
            decimal conversionValue = UnitHelperService.GetConvertionValue(unit.Id, connect, subBr);
            br.Merge(subBr);

            return conversionValue;
        }

        private decimal GetPlotUnitConversion(PlotFilter filter)
        {
            return GetPlotUnitConversion(filter, Connect, Br);
        }

        /// <summary>
        /// Loads the reference-unit factors for plot usage, but only in converted mode; otherwise
        /// the result is null, and the yield converters are then reached only in original mode,
        /// where they are not called.
        /// </summary>
        public static Dictionary<Guid, decimal> GetUnitConversions(FilterBase filter, ConnectBase connect, BusinessResult br)
        {
            Dictionary<Guid, decimal> dic = null;

            if (filter.UnitConversionMode != UnitConversionMode.ConvertedValues)
            {
                return dic;
            }

            // The conversion load reports into its own result, which is then merged so that its
            // messages reach the caller's br.
            BusinessResult subBr = new BusinessResult();
            dic = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Plot, connect, subBr);
            br.Merge(subBr);

            return dic;
        }

        private Dictionary<Guid, decimal> GetUnitConversions(PlotFilter filter)
        {
            return GetUnitConversions(filter, Connect, Br);
        }

        /// <summary>
        /// Columns read by ReadPlotInfo. Besides PV.Plot they include PV.MapObject.MapSurface and
        /// two PV.PlotDescription groups, so the builder's joins must cover those tables. Each name
        /// here has to match the string ReadPlotInfo asks for.
        /// </summary>
        public static void AddPlotInfo(PlotQueryBuilder qb)
        {
            qb.Fields.Add(
                          "PV.Plot.Name",
                          "PV.Plot.Code",
                          "PV.Plot.TraceabilityCode",
                          "PV.Plot.ExternalId",
                          "PV.Plot.Comment",
                          "PV.Plot.CityId",
                          "PV.Plot.FarmId",
                          "PV.Plot.SoilAnalysisId",
                          "PV.Plot.OADFertilizingId",
                          "PV.Plot.SoilKindId",
                          "PV.Plot.ImageId",
                          "PV.Plot.IsletId",
                          "PV.Plot.HarvestYearId",
                          "PV.Plot.PreviousPlotId",
                          "PV.Plot.SupportId",
                          "PV.Plot.SensitiveAreaId",
                          "PV.Plot.ProtectionKindId",
                          "PV.Plot.IrrigationKindId",
                          "PV.Plot.AdviceModeId",
                          "PV.Plot.SpecificAreaKindId",
                          "PV.Plot.WaterPointName",
                          "PV.Plot.IsWaterPointIncluded",
                          "PV.Plot.WaterPointDistance",
                          "PV.Plot.HoldingReference",
                          "PV.Plot.FertilizerDiaryComment",
                          "PV.Plot.PhytoDiaryComment",
                          "PV.Plot.BlockNumber",
                          "PV.Plot.BloomingDate",
                          "PV.Plot.IsPlowing",
                          "PV.Plot.PlannedRotation",
                          "PV.Plot.NCropNeed",
                          "PV.Plot.NFarmLaborMineralisation",
                          "PV.Plot.NGreenFertilizer",
                          "PV.Plot.ProductionKindId",
                          "PV.Plot.NIrrigation",
                          "PV.Plot.SoilConservation", 
                          "PV.Plot.PhytoPreventiveMeasure",
                          "PV.Plot.Surface",
                          "PV.Plot.SurfaceUnitId",
                          "PV.MapObject.MapSurface", 
                          "PV.Plot.RemainsAnalysisDate", 
                          "PV.Plot.CorrectedRemains",
                          "PV.Plot.ZNTReductionResident",
                          "PV.Plot.ZNTReductionAqua",
                          "PV.Plot.IsDrained",
                          "PV.Plot.PlotsGroup",
                          "PV.PlotDescription.XCoordinate",
                          "PV.PlotDescription.YCoordinate",
                          "PV.PlotDescription.FarmingPracticeId",
                          "PV.PlotDescription.OrganicAgricultureConductId"
                         );
        }

        /// <summary>
        /// Fills the description, surfaces and plot kind from the current row when PlotInfo is set.
        /// Missing sub-objects are created and their fields overwritten. Surfaces are converted
        /// according to the filter's mode and the divisor. ZNT reduction modes fall back to their
        /// normal values when the column is null.
        /// </summary>
        public static void ReadPlotInfo(SqlDataReader r, PlotInfoLevels infoLevels, FilterBase filter, decimal plotUnitConversionValue, Plot plot, PVPlotKinds pvPlotKinds)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.PlotInfo))
            {
                return;
            }

            plot.PlotDescription ??= new PlotDescription();
            plot.PlotSurfaces ??= new PlotSurfaces();
            plot.PlotCrop ??= new PlotCrop();

            plot.PlotDescription.Name = SqlQueryService.GetStringFromDataReader(r, "Name");
            plot.PlotDescription.EDICode = SqlQueryService.GetStringFromDataReader(r, "Code");
            plot.PlotDescription.TraceabilityCode = SqlQueryService.GetStringFromDataReader(r, "TraceabilityCode");
            plot.PlotDescription.ExternalId = SqlQueryService.GetStringFromDataReader(r, "ExternalId");
            plot.PlotDescription.Comment = SqlQueryService.GetStringFromDataReader(r, "Comment");
            // CityId is kept as text: the nullable Guid is converted with ToString.
            plot.PlotDescription.CityId = SqlQueryService.GetNullableGuidFromDataReader(r, "CityId").ToString();
            plot.PlotDescription.FarmId = SqlQueryService.GetGuidFromDataReader(r, "FarmId");
            plot.PlotDescription.SoilAnalysisId = SqlQueryService.GetNullableGuidFromDataReader(r, "SoilAnalysisId");
            plot.PlotDescription.OADFertilizingId = SqlQueryService.GetNullableGuidFromDataReader(r, "OADFertilizingId");
            plot.PlotDescription.SoilKindId = SqlQueryService.GetNullableGuidFromDataReader(r, "SoilKindId");
            plot.PlotDescription.ImageId = SqlQueryService.GetGuidFromDataReader(r, "ImageId");
            plot.PlotDescription.IsletId = SqlQueryService.GetNullableGuidFromDataReader(r, "IsletId");
            plot.PlotDescription.HarvestYearId = SqlQueryService.GetGuidFromDataReader(r, "HarvestYearId");
            plot.PlotDescription.PreviousPlotId = SqlQueryService.GetNullableGuidFromDataReader(r, "PreviousPlotId");
            plot.PlotDescription.SupportId = SqlQueryService.GetGuidFromDataReader(r, "SupportId");
            // Only a stored value of exactly 1 marks a sensitive area; 0, 2 or any other value
            // gives false.
            plot.PlotDescription.IsSensitiveArea = SqlQueryService.GetIntFromDataReader(r, "SensitiveAreaId") == 1;
            plot.PlotDescription.ProtectionKindId = SqlQueryService.GetNullableIntFromDataReader(r, "ProtectionKindId");
            plot.PlotDescription.IrrigationKindId = SqlQueryService.GetNullableIntFromDataReader(r, "IrrigationKindId");
            plot.PlotDescription.AdviceModeId = SqlQueryService.GetNullableIntFromDataReader(r, "AdviceModeId");
            plot.PlotDescription.SpecificAreaKindId = SqlQueryService.GetNullableIntFromDataReader(r, "SpecificAreaKindId");
            plot.PlotDescription.WaterPointName = SqlQueryService.GetStringFromDataReader(r, "WaterPointName");
            short? isWaterPointIncluded = SqlQueryService.GetNullableSmallIntFromDataReader(r, "IsWaterPointIncluded");
            // A null column stays null. A value is turned into invariant text and mapped to
            // BooleanResponse by EnumValueOf; for example, 1 is looked up as the text "1".
            plot.PlotDescription.IsWaterPointIncluded = isWaterPointIncluded.HasValue ? EnumHelperPV.EnumValueOf<BooleanResponse?>(isWaterPointIncluded.Value.ToString(CultureInfo.InvariantCulture)) : null;
            plot.PlotDescription.WaterPointDistance = SqlQueryService.GetNullableDecimalFromDataReader(r, "WaterPointDistance");
            plot.PlotDescription.HoldingReference = SqlQueryService.GetStringFromDataReader(r, "HoldingReference");
            plot.PlotDescription.FertilizerDiaryComment = SqlQueryService.GetStringFromDataReader(r, "FertilizerDiaryComment");
            plot.PlotDescription.PhytoDiaryComment = SqlQueryService.GetStringFromDataReader(r, "PhytoDiaryComment");
            plot.PlotDescription.BlockNumber = SqlQueryService.GetStringFromDataReader(r, "BlockNumber");
            plot.PlotDescription.BloomingDate = SqlQueryService.GetNullableDateFromDataReader(r, "BloomingDate", DateTimeKind.Unspecified);
            plot.PlotDescription.PlotsGroup = SqlQueryService.GetStringFromDataReader(r, "PlotsGroup");
            plot.PlotDescription.IsDrained = SqlQueryService.GetBoolFromDataReader(r, "IsDrained");
            // A null id stays null; any other integer is cast to FarmingPractice with no range
            // check.
            plot.PlotDescription.FarmingPracticeId =
                SqlQueryService.GetNullableIntFromDataReader(r, "FarmingPracticeId") is { } value ?
                (FarmingPractice) value :
                null;
            // IsPlowing is computed by PlotRule from the plot instead of read from the column.
            // Because it runs mid-fill, it sees the fields assigned above it and the previous
            // values of those assigned below.
            plot.PlotDescription.IsPlowing = PlotRule.IsPlowing(plot);
            plot.PlotDescription.PlannedRotation = SqlQueryService.GetStringFromDataReader(r, "PlannedRotation");
            plot.PlotDescription.NCropNeed = SqlQueryService.GetNullableDecimalFromDataReader(r, "NCropNeed");
            plot.PlotDescription.NFarmLaborMineralisation = SqlQueryService.GetNullableDecimalFromDataReader(r, "NFarmLaborMineralisation");
            plot.PlotDescription.NGreenFertilizer = SqlQueryService.GetNullableDecimalFromDataReader(r, "NGreenFertilizer");
            plot.PlotDescription.ProductionKindId = SqlQueryService.GetNullableIntFromDataReader(r, "ProductionKindId");
            plot.PlotDescription.NIrrigation = SqlQueryService.GetNullableDecimalFromDataReader(r, "NIrrigation");
            plot.PlotDescription.SoilConservation = SqlQueryService.GetStringFromDataReader(r, "SoilConservation");
            plot.PlotDescription.PhytoPreventiveMeasure = SqlQueryService.GetStringFromDataReader(r, "PhytoPreventiveMeasure");
            plot.PlotDescription.RemainsAnalysisDate = SqlQueryService.GetNullableDateFromDataReader(r, "RemainsAnalysisDate", DateTimeKind.Unspecified);
            plot.PlotDescription.CorrectedRemains = SqlQueryService.GetNullableIntFromDataReader(r, "CorrectedRemains");
            int? intAqua = SqlQueryService.GetNullableIntFromDataReader(r, "ZntReductionAqua");
            // A null reduction falls back to TravailNormal; a stored value is mapped through its
            // text form, and the resident reduction below follows the same rule.
            plot.PlotSurfaces.ZntReductionAqua = intAqua != null ? EnumHelperPV.EnumValueOf<ZNTReductionAqua>(intAqua.ToString()) : ZNTReductionAqua.TravailNormal;
            int? intResident = SqlQueryService.GetNullableIntFromDataReader(r, "ZntReductionResident");
            plot.PlotSurfaces.ZntReductionResident = intResident != null ? EnumHelperPV.EnumValueOf<ZNTReductionResident>(intResident.ToString()) : ZNTReductionResident.TravailNormal;
            plot.PlotDescription.Longitude = SqlQueryService.GetNullableDecimalFromDataReader(r, "XCoordinate");
            plot.PlotDescription.Latitude = SqlQueryService.GetNullableDecimalFromDataReader(r, "YCoordinate");
            // Same pattern as FarmingPractice, but read as a small int: null stays null, and a
            // value is cast to the enum.
            plot.PlotDescription.OrganicAgricultureConductId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "OrganicAgricultureConductId") is { } idValue ? (OrganicAgricultureConduct) idValue : null;

            // Three cases: divide by the conversion value when it is non-zero and values are
            // converted, keep the stored value in original mode, otherwise zero. Example: 25000
            // with a divisor of 10000 gives 2.5. A null surface, or converted mode with a zero
            // divisor, gives zero rather than the raw value.
            decimal? surface = SqlQueryService.GetNullableDecimalFromDataReader(r, "Surface");
            // Il est possible que la surface ne soit pas convertie: confère "GetPlotSurface"
            if (plotUnitConversionValue != decimal.Zero && surface.HasValue && (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues))
            {
                plot.PlotSurfaces.Surface = surface.Value / plotUnitConversionValue;
            }
            else if (filter != null && surface.HasValue && filter.UnitConversionMode == UnitConversionMode.OriginalValues)
            {
                plot.PlotSurfaces.Surface = surface.Value;
            }
            else
            {
                plot.PlotSurfaces.Surface = decimal.Zero;
            }
            
            // A null MapSurface is read as -1, which marks no value and leads to a null
            // PlanSurface. After the cast the value is never null, so only the -1 check decides.
            surface = (decimal) SqlQueryService.GetDoubleFromDataReader(r, "MapSurface", -1);
            if (surface.HasValue && surface != -1)
            {
                // Il est possible que la surface ne soit pas convertie: confère "GetPlotSurface"
                if (plotUnitConversionValue != decimal.Zero && (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues))
                {
                    // Example: a map surface of 12000 with a divisor of 10000 gives 1.2. In
                    // converted mode with a zero divisor, neither branch assigns, and PlanSurface
                    // keeps its previous value.
                    plot.PlotSurfaces.PlanSurface = surface.Value / plotUnitConversionValue;
                }
                else if (filter != null && filter.UnitConversionMode == UnitConversionMode.OriginalValues)
                {
                    plot.PlotSurfaces.PlanSurface = surface;
                }
            }
            else
            {
                plot.PlotSurfaces.PlanSurface = null;
            }

            // The surface unit is read in every mode, whether or not the surface itself was
            // converted.
            plot.PlotSurfaces.SurfaceUnitId = SqlQueryService.GetGuidFromDataReader(r, "SurfaceUnitId");
            
            // The kind is stored on PlotCrop again here, with the same value ReadCropInfo writes.
            plot.PlotCrop.PVPlotKindId = (int) pvPlotKinds;
        }

        /// <summary>
        /// Columns read by ReadCropInfo and the yield readers. The harvest name is aliased
        /// CropName, and ISNULL gives IsPerennial a 0 instead of a null so the small-int read
        /// always has a value.
        /// </summary>
        public static void AddCropInfo(PlotQueryBuilder qb)
        {
            qb.Fields.Add(
                          "PV.Plot.CropId",
                          "PV.Crop.FertiCropId",
                          "PV.Crop.AspectId",
                          "PV.Harvest.Name AS CropName",
                          "ISNULL(PV.Crop.IsPerennial,0) AS IsPerennial",
                          "PV.Harvest.BotanicalSpeciesId",
                          "PV.Plot.CropDestinationId",
                          "PV.Plot.DestructionDate",
                          "PV.Plot.EstimatedDestructionDate",
                          "PV.Plot.EstimatedHarvestDate",
                          "PV.Plot.EstimatedSowingDate",
                          "PV.Plot.HarvestingDate",
                          "PV.Plot.IsHarvestingDateLocked",
                          "PV.Plot.SowingDate",
                          "PV.Plot.IsSowingDateLocked",
                          "PV.Plot.VarietyId",
                          "PV.Plot.YieldUnitId",
                          "PV.Plot.ObjectiveYield",
                          "PV.Plot.RealizedYield",
                          "PV.Plot.RealizedYieldUnitId",
                          "PV.Plot.IsRealizedYieldLocked",
                          "PV.Plot.MainPlotId",
                          "PV.Plot.DestructionModeId",
                          "PV.Plot.RegrowthId",
                          "PV.Plot.ResiduesId",
                          "PV.Plot.AttachmentKindId",
                          "PV.Plot.IsGrazedByDairyCows",
                          "PV.Plot.NextCropId",
                          "PV.Plot.ResidueYield",
                          "PV.Plot.ResidueYieldUnitId",
                          "PV.Plot.IsExportedGrapeStalks"
                         );
        }


        /// <summary>
        /// Fills PlotCrop from the current row when CropInfo is set. Objective, realized and
        /// residue yields are read only for Plot and Nursery rows, and all other kinds have the
        /// yields and their units cleared to null. Must run before ReadYieldHistoryInfo, which uses
        /// YieldUnitId.
        /// </summary>
        public static void ReadCropInfo(SqlDataReader r, PlotInfoLevels infoLevels, FilterBase filter, 
                                        Dictionary<Guid, decimal> unitConversions, Plot plot, PVPlotKinds pvPlotKinds)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.CropInfo))
            {
                return;
            }

            plot.PlotCrop ??= new PlotCrop();
            
            plot.PlotCrop.PVPlotKindId = (int) pvPlotKinds;
            plot.PlotCrop.CropId = SqlQueryService.GetNullableGuidFromDataReader(r, "CropId");
            plot.PlotCrop.FertiCropId = SqlQueryService.GetNullableGuidFromDataReader(r, "FertiCropId");
            plot.PlotCrop.AspectId = SqlQueryService.GetNullableGuidFromDataReader(r, "AspectId");
            plot.PlotCrop.CropName = SqlQueryService.GetStringFromDataReader(r, "CropName");
            plot.PlotCrop.IsCropPerennial = SqlQueryService.GetSmallIntFromDataReader(r, "IsPerennial");
            plot.PlotCrop.BotanicalSpeciesId = SqlQueryService.GetIntFromDataReader(r, "BotanicalSpeciesId");
            plot.PlotCrop.CropDestinationId = SqlQueryService.GetNullableIntFromDataReader(r, "CropDestinationId");
            plot.PlotCrop.DestructionDate = SqlQueryService.GetNullableDateFromDataReader(r, "DestructionDate", DateTimeKind.Unspecified);
            plot.PlotCrop.EstimatedDestructionDate = SqlQueryService.GetNullableDateFromDataReader(r, "EstimatedDestructionDate", DateTimeKind.Unspecified);
            plot.PlotCrop.EstimatedHarvestingDate = SqlQueryService.GetNullableDateFromDataReader(r, "EstimatedHarvestDate", DateTimeKind.Unspecified);
            plot.PlotCrop.EstimatedSowingDate = SqlQueryService.GetNullableDateFromDataReader(r, "EstimatedSowingDate", DateTimeKind.Unspecified);
            plot.PlotCrop.HarvestingDate = SqlQueryService.GetNullableDateFromDataReader(r, "HarvestingDate", DateTimeKind.Unspecified);
            plot.PlotCrop.IsHarvestingDateLocked = SqlQueryService.GetSmallIntFromDataReader(r, "IsHarvestingDateLocked");
            plot.PlotCrop.IsSowingDateLocked = SqlQueryService.GetSmallIntFromDataReader(r, "IsSowingDateLocked");
            plot.PlotCrop.SowingDate = SqlQueryService.GetNullableDateFromDataReader(r, "SowingDate", DateTimeKind.Unspecified);
            plot.PlotCrop.VarietyId = SqlQueryService.GetNullableGuidFromDataReader(r, "VarietyId");
            // The stored integer is cast straight to AttachmentKind, with no range check.
            plot.PlotCrop.AttachmentKind = (AttachmentKind) SqlQueryService.GetIntFromDataReader(r, "AttachmentKindId");

            // The pattern matches exactly Plot or exactly Nursery; a combined flag value such as
            // Plot|Nursery matches neither and takes the else branch.
            if (pvPlotKinds is PVPlotKinds.Plot or PVPlotKinds.Nursery)
            {
                // The objective yield is read first because ReadRealizedYieldInfo falls back to
                // the YieldUnitId it sets.
                ReadObjectiveYieldInfo(r, filter, unitConversions, plot);
                ReadRealizedYieldInfo(r, filter, unitConversions, plot);
                ReadResidueYieldInfo(r, filter, unitConversions, plot);
            }
            else
            {
                // Other kinds get null yields and units even when the columns hold values.
                plot.PlotCrop.ObjectiveYield = null;
                plot.PlotCrop.YieldUnitId = null;
                plot.PlotCrop.RealizedYield = null;
                plot.PlotCrop.RealizedYieldUnitId = null;
                plot.PlotCrop.ResidueYield = null;
                plot.PlotCrop.ResidueYieldUnitId = null;
            }

            // The lock flag, the main plot and the remaining fields are read for every kind,
            // outside the yield branch.
            plot.PlotCrop.IsRealizedYieldLocked = SqlQueryService.GetSmallIntFromDataReader(r, "IsRealizedYieldLocked");
            plot.PlotCrop.MainPlotId = SqlQueryService.GetGuidFromDataReader(r, "MainPlotId");
            plot.PlotCrop.DestructionModeId = SqlQueryService.GetNullableIntFromDataReader(r, "DestructionModeId");
            plot.PlotCrop.RegrowthId = SqlQueryService.GetNullableIntFromDataReader(r, "RegrowthId");
            plot.PlotCrop.ResiduesId = SqlQueryService.GetNullableIntFromDataReader(r, "ResiduesId");
            plot.PlotCrop.IsGrazedByDairyCows = SqlQueryService.GetBoolFromDataReader(r, "IsGrazedByDairyCows");
            plot.PlotCrop.NextCropId = SqlQueryService.GetNullableGuidFromDataReader(r, "NextCropId");
            plot.PlotCrop.IsExportedGrapeStalks = SqlQueryService.GetBoolFromDataReader(r, "IsExportedGrapeStalks");
        }

        /// <summary>
        /// With a yield unit, the value is converted from the reference unit in converted mode, or
        /// with a null filter, and kept as stored in original mode. Without a unit, only
        /// non-negative values are kept: -1 gives null, 0 stays 0, and null stays null because the
        /// comparison is false.
        /// </summary>
        private static void ReadObjectiveYieldInfo(SqlDataReader dataReader, FilterBase filter, Dictionary<Guid, decimal> unitConversions, Plot plot)
        {
            plot.PlotCrop.YieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "YieldUnitId");
            decimal? objectiveYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYield");

            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty())
            {
                if (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                {
                    plot.PlotCrop.ObjectiveYield = CommonUnitRuleDalService.ConvertFromReferenceUnit(plot.PlotCrop.YieldUnitId.Value, objectiveYield, unitConversions);
                }
                else if (filter.UnitConversionMode == UnitConversionMode.OriginalValues)
                {
                    plot.PlotCrop.ObjectiveYield = objectiveYield;
                }
            }
            else
            {
                plot.PlotCrop.ObjectiveYield = objectiveYield >= decimal.Zero ? objectiveYield : null;
            }
        }

        /// <summary>
        /// The realized unit falls back to the objective YieldUnitId, so ReadObjectiveYieldInfo
        /// must run first. Conversion happens only when both a unit and a value exist; otherwise
        /// the non-negative rule applies, as for the objective yield.
        /// </summary>
        private static void ReadRealizedYieldInfo(SqlDataReader dataReader, FilterBase filter, Dictionary<Guid, decimal> unitConversions, Plot plot)
        {
            plot.PlotCrop.RealizedYieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "RealizedYieldUnitId");

            if (plot.PlotCrop.RealizedYieldUnitId.IsNullOrEmpty())
            {
                // Example: a null realized unit with an objective unit set means both yields share
                // the objective unit.
                plot.PlotCrop.RealizedYieldUnitId = plot.PlotCrop.YieldUnitId;
            }

            decimal? realizedYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RealizedYield");

            if (!plot.PlotCrop.RealizedYieldUnitId.IsNullOrEmpty() && realizedYield.HasValue)
            {
                if (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                {
                    plot.PlotCrop.RealizedYield = CommonUnitRuleDalService.ConvertFromReferenceUnit(plot.PlotCrop.RealizedYieldUnitId.Value, realizedYield, unitConversions);
                }
                else if (filter.UnitConversionMode == UnitConversionMode.OriginalValues)
                {
                    plot.PlotCrop.RealizedYield = realizedYield;
                }
            }
            else
            {
                plot.PlotCrop.RealizedYield = realizedYield >= decimal.Zero ? realizedYield : null;
            }
        }

        /// <summary>
        /// Same rules as the objective yield, with the residue's own unit and no fallback to
        /// another unit.
        /// </summary>
        private static void ReadResidueYieldInfo(SqlDataReader dataReader, FilterBase filter, Dictionary<Guid, decimal> unitConversions, Plot plot)
        {
            plot.PlotCrop.ResidueYieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ResidueYieldUnitId");
            decimal? residueYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ResidueYield");

            if (!plot.PlotCrop.ResidueYieldUnitId.IsNullOrEmpty())
            {
                if (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                {
                    plot.PlotCrop.ResidueYield = CommonUnitRuleDalService.ConvertFromReferenceUnit(plot.PlotCrop.ResidueYieldUnitId.Value, residueYield, unitConversions);
                }
                else if (filter.UnitConversionMode == UnitConversionMode.OriginalValues)
                {
                    plot.PlotCrop.ResidueYield = residueYield;
                }
            }
            else
            {
                plot.PlotCrop.ResidueYield = residueYield >= decimal.Zero ? residueYield : null;
            }
        }

        /// <summary>
        /// Reads six past yields when YieldHistory is set and converts each with the plot's
        /// objective YieldUnitId, not the realized unit. PlotCrop already exists because both
        /// loaders create it for each row.
        /// </summary>
        private static void ReadYieldHistoryInfo(IDataReader r, PlotInfoLevels infoLevels, PlotFilter filter, Dictionary<Guid, decimal> unitConversions, Plot plot)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.YieldHistory))
            {
                return;
            }

            plot.PlotCrop.YieldHistory ??= new PlotYieldHistory();
            
            decimal? @yield = SqlQueryService.GetNullableDecimalFromDataReader(r, "YieldMinusOne");
            plot.PlotCrop.YieldHistory.YieldMinusOne = GetConvertedYield(filter, plot.PlotCrop.YieldUnitId, unitConversions, @yield);

            @yield = SqlQueryService.GetNullableDecimalFromDataReader(r, "YieldMinusTwo");
            plot.PlotCrop.YieldHistory.YieldMinusTwo = GetConvertedYield(filter, plot.PlotCrop.YieldUnitId, unitConversions, @yield);

            @yield = SqlQueryService.GetNullableDecimalFromDataReader(r, "YieldMinusThree");
            plot.PlotCrop.YieldHistory.YieldMinusThree = GetConvertedYield(filter, plot.PlotCrop.YieldUnitId, unitConversions, @yield);

            @yield = SqlQueryService.GetNullableDecimalFromDataReader(r, "YieldMinusFour");
            plot.PlotCrop.YieldHistory.YieldMinusFour = GetConvertedYield(filter, plot.PlotCrop.YieldUnitId, unitConversions, @yield);

            @yield = SqlQueryService.GetNullableDecimalFromDataReader(r, "YieldMinusFive");
            plot.PlotCrop.YieldHistory.YieldMinusFive = GetConvertedYield(filter, plot.PlotCrop.YieldUnitId, unitConversions, @yield);

            @yield = SqlQueryService.GetNullableDecimalFromDataReader(r, "YieldMinusSix");
            plot.PlotCrop.YieldHistory.YieldMinusSix = GetConvertedYield(filter, plot.PlotCrop.YieldUnitId, unitConversions, @yield);
        }

        /// <summary>
        /// Returns the yield unchanged unless a unit and a value exist and values are converted.
        /// Unlike the crop yield readers, negative values pass through as they are.
        /// </summary>
        private static decimal? GetConvertedYield(PlotFilter filter, Guid? yieldUnitId, Dictionary<Guid, decimal> unitConversions, decimal? @yield)
        {
            decimal? convertedYield = @yield;

            if (!yieldUnitId.IsNullOrEmpty() && @yield.HasValue)
            {
                if (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                {
                    convertedYield = CommonUnitRuleDalService.ConvertFromReferenceUnit(yieldUnitId.Value, @yield, unitConversions);
                }
            }

            return convertedYield;
        }

        /// <summary>
        /// Adds the SPE surface columns and the manure deposit columns that ReadEnvironmentInfo
        /// reads.
        /// </summary>
        public static void AddEnvironmentInfo(PlotQueryBuilder qb)
        {
            AddSpeInfo(qb);
            AddManureDepositInfo(qb);
        }

        private static void AddManureDepositInfo(PlotQueryBuilder qb)
        {
            qb.Fields.Add(
                          "PV.Plot.ManureDepositDate",
                          "PV.Plot.ManureRemovalDate",
                          "PV.Plot.Effluent"
                         );
        }

        private static void AddSpeInfo(PlotQueryBuilder qb)
        {
            qb.Fields.Add(
                          "PV.Plot.SPEManureSurface",
                          "PV.Plot.SPELiquidManureSurface", 
                          "PV.Plot.SPEOtherSurface",
                          "PV.Plot.IsSPEManureSurfaceCalcul",
                          "PV.Plot.IsSPELiquidManureSurfaceCalcul",
                          "PV.Plot.IsSPEOtherSurfaceCalcul"
                         );
        }

        /// <summary>
        /// Builds three SPE entries in a fixed order: manure, liquid manure, then other. They take
        /// their kinds from positions 0, 1 and 2 of sPEKinds, so the collection must hold at least
        /// three kinds in that order. Each surface is divided by the conversion value, a zero value
        /// gives zero, and the managed flags come from the settings.
        /// </summary>
        public static void GetPlotSPESpreadingSurface(PlotSurfaces plotSurfaces, SPEKindCollection sPEKinds, SqlDataReader dataReader, decimal plotUnitConversionValue, PlotSettings plotSettings)
        {
            ParameterHelper.CheckNullParameter(plotSurfaces, "plotSurfaces");
            ParameterHelper.CheckNullParameter(sPEKinds, "sPEKinds");
            ParameterHelper.CheckNullParameter(dataReader, "dataReader");
            ParameterHelper.CheckNullParameter(plotUnitConversionValue, "plotUnitConversionValue");
            ParameterHelper.CheckNullParameter(plotSettings, "plotSettings");

            // Any previous collection is replaced, so repeated calls do not accumulate entries.
            plotSurfaces.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();

            // EPANDAGES MANURES
            PlotSPESpreadingSurface plotSPESpreadingSurface = new PlotSPESpreadingSurface();
            // Position 0 of the kind collection is taken as the manure kind; the order of the
            // collection defines which kind each entry gets.
            plotSPESpreadingSurface.SPEKindId = sPEKinds[0].SPEKindId;
            plotSPESpreadingSurface.SPEKindName = sPEKinds[0].Name;
            plotSPESpreadingSurface.Order = 1;

            decimal spreadingSurface;
            spreadingSurface = SqlQueryService.GetDecimalFromDataReader(dataReader, "SPEManureSurface");
            // Example: 50000 with a divisor of 10000 gives 5. ReadEnvironmentInfo passes one in
            // original mode so that stored values pass through.
            if (plotUnitConversionValue != decimal.Zero)
            {
                plotSPESpreadingSurface.SpreadingSurface = spreadingSurface / plotUnitConversionValue;
            }
            else
            {
                plotSPESpreadingSurface.SpreadingSurface = decimal.Zero;
            }
            // The small-int flag is cast to SpeCalculationOrigin, and the two entries below follow
            // the same rule.
            plotSPESpreadingSurface.IsSurfaceCalculated = (SpeCalculationOrigin) SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSPEManureSurfaceCalcul");
            plotSPESpreadingSurface.IsManaged = plotSettings.IsSPEManureManaged;
            plotSurfaces.PlotSPESpreadingSurfaces.Add(plotSPESpreadingSurface);

            // EPANDAGES LISIERS
            plotSPESpreadingSurface = new PlotSPESpreadingSurface();
            // Position 1 supplies the liquid manure kind and Order 2.
            plotSPESpreadingSurface.SPEKindId = sPEKinds[1].SPEKindId;
            plotSPESpreadingSurface.SPEKindName = sPEKinds[1].Name;
            plotSPESpreadingSurface.Order = 2;

            spreadingSurface = SqlQueryService.GetDecimalFromDataReader(dataReader, "SPELiquidManureSurface");
            if (plotUnitConversionValue != decimal.Zero)
            {
                plotSPESpreadingSurface.SpreadingSurface = spreadingSurface / plotUnitConversionValue;
            }
            else
            {
                plotSPESpreadingSurface.SpreadingSurface = decimal.Zero;
            }
            plotSPESpreadingSurface.IsSurfaceCalculated = (SpeCalculationOrigin) SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSPELiquidManureSurfaceCalcul");
            plotSPESpreadingSurface.IsManaged = plotSettings.IsSPELiquidManureManaged;
            plotSurfaces.PlotSPESpreadingSurfaces.Add(plotSPESpreadingSurface);

            // EPANDAGES AUTRES
            plotSPESpreadingSurface = new PlotSPESpreadingSurface();
            // Position 2 supplies the last kind and Order 3.
            plotSPESpreadingSurface.SPEKindId = sPEKinds[2].SPEKindId;
            plotSPESpreadingSurface.SPEKindName = sPEKinds[2].Name;
            plotSPESpreadingSurface.Order = 3;

            spreadingSurface = SqlQueryService.GetDecimalFromDataReader(dataReader, "SPEOtherSurface");
            if (plotUnitConversionValue != decimal.Zero)
            {
                plotSPESpreadingSurface.SpreadingSurface = spreadingSurface / plotUnitConversionValue;
            }
            else
            {
                plotSPESpreadingSurface.SpreadingSurface = decimal.Zero;
            }
            plotSPESpreadingSurface.IsSurfaceCalculated = (SpeCalculationOrigin) SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSPEOtherSurfaceCalcul");
            plotSPESpreadingSurface.IsManaged = plotSettings.IsSPEOtherManaged;
            plotSurfaces.PlotSPESpreadingSurfaces.Add(plotSPESpreadingSurface);
        }

        /// <summary>
        /// Chooses the SPE divisor and fills the spreading surfaces and manure deposit when
        /// Environment is set. The divisor is the plot conversion value when it is non-zero in
        /// converted mode, one in original mode, and otherwise zero, which sets all three SPE
        /// surfaces to zero. Needs the SPE kinds and settings that the callers load under the same
        /// flag.
        /// </summary>
        public static void ReadEnvironmentInfo(SqlDataReader r, PlotInfoLevels infoLevels, FilterBase filter, SPEKindCollection sPEKinds, decimal plotUnitConversionValue, PlotSettings plotSettings, Plot plot)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.Environment))
            {
                return;
            }

            plot.PlotSurfaces ??= new PlotSurfaces();

            decimal unitConversionValue = decimal.Zero;

            if (plotUnitConversionValue != decimal.Zero && (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues))
            {
                unitConversionValue = plotUnitConversionValue;
            }
            else if (filter != null && filter.UnitConversionMode == UnitConversionMode.OriginalValues)
            {
                unitConversionValue = decimal.One;
            }

            // The divisor chosen above is passed, not plotUnitConversionValue itself, so original
            // mode is handled by dividing by one.
            GetPlotSPESpreadingSurface(plot.PlotSurfaces, sPEKinds, r, unitConversionValue, plotSettings);

            // The manure deposit is read in every mode, since its values are dates and text with
            // no conversion.
            ReadManureDeposit(r, plot);
        }

        /// <summary>
        /// Replaces the plot's deposit with one built from the row; null dates stay null.
        /// </summary>
        private static void ReadManureDeposit(SqlDataReader r, Plot plot)
        {
            plot.ManureDeposit = new ManureDeposit();

            plot.ManureDeposit.DepositDate = SqlQueryService.GetNullableDateFromDataReader(r, "ManureDepositDate", DateTimeKind.Unspecified);
            plot.ManureDeposit.RemovalDate = SqlQueryService.GetNullableDateFromDataReader(r, "ManureRemovalDate", DateTimeKind.Unspecified);
            plot.ManureDeposit.Effluent = SqlQueryService.GetStringFromDataReader(r, "Effluent");
        }

        /// <summary>
        /// Adds one ZNT surface for the current row when it carries a ZNT kind. First throws when
        /// that kind is not in zNTKinds. A null or -1 surface falls back to the plot's own surface,
        /// and the target collection must already exist.
        /// </summary>
        public static void ReadZntSpreadingSurface(SqlDataReader r, FilterBase filter, ZNTKindCollection zNTKinds, decimal plotUnitConversionValue, Plot plot)
        {
            Guid? zntKindId = SqlQueryService.GetNullableGuidFromDataReader(r, "ZNTKindId");

            if (zntKindId == null)
            {
                return;
            }

            ZNTKind zNTKind = zNTKinds.First(z => z.Id == zntKindId);
            decimal? spreadingSurface = SqlQueryService.GetNullableDecimalFromDataReader(r, "SpreadingSurface");

            // Example: 30000 with a divisor of 10000 gives 3 in converted mode. When the divisor
            // is zero, the stored value is kept.
            if (spreadingSurface.HasValue && spreadingSurface.Value != decimal.MinusOne)
            {
                if (plotUnitConversionValue != decimal.Zero)
                {
                    // Il est possible que la surface ne soit pas convertie: confère "GetPlotSurface"
                    if (filter == null || filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                    {
                        spreadingSurface = spreadingSurface.Value / plotUnitConversionValue;
                    }
                    else if (filter != null && filter.UnitConversionMode == UnitConversionMode.OriginalValues)
                    {
                        spreadingSurface = spreadingSurface.Value;
                    }
                }
            }
            else
            {
                // The fallback uses the plot's Surface as already converted by ReadPlotInfo, so
                // that reader must have run first.
                spreadingSurface = plot.PlotSurfaces.Surface;
            }

            plot.PlotSurfaces.PlotZNTSpreadingSurfaces.Add(new PlotZNTSpreadingSurface {Name = zNTKind.Name, Order = zNTKind.Order, SpreadingSurface = spreadingSurface.Value, ZNTKindId = zNTKind.Id});
        }

        /// <summary>
        /// Loads specifications grouped by plot id. Nothing is assigned when br has failed or the
        /// result is null, and plots without an entry keep their current PlotSpecifications.
        /// </summary>
        public static void ReadSpecifications(IEnumerable<Plot> plots, ConnectBase connect, BusinessResult br)
        {
            Dictionary<Guid, List<PlotSpecification>> specs = PlotDalService.LoadSpecifications(new HashSet<Guid>(plots.Select(item => item.Id)), connect, br);

            if (!br.IsSuccess)
            {
                return;
            }
            
            if (specs == null)
            {
                return;
            }

            foreach (Plot plot in plots)
            {
                if (specs.TryGetValue(plot.Id, out List<PlotSpecification> plotSpecifications))
                {
                    plot.PlotSpecifications = plotSpecifications;
                }
            }
        }

        private void ReadSpecifications(IEnumerable<Plot> plots)
        {
            ReadSpecifications(plots, Connect, Br);
        }

        /// <summary>
        /// Every plot first gets an empty cadastral collection, then each loaded pair is appended
        /// to its plot. Duplicate plot ids make ToDictionary throw, and a pair whose key is not
        /// among the plots makes the indexer throw.
        /// </summary>
        private void ReadCadastralPlots(IEnumerable<Plot> plots, UnitConversionMode conversionMode)
        {
            List<KeyValuePair<Guid, PlotCadastralPlot>> datas = PlotCadastralPlotDalService.Load(Connect, Br, plots.Select(item => item.Id), conversionMode);

            Dictionary<Guid, Plot> dicPlots = plots.ToDictionary(item => item.Id);

            foreach (Plot plot in dicPlots.Values)
            {
                plot.PlotCadastralPlots = new PlotCadastralPlotCollection();
            }

            foreach (KeyValuePair<Guid, PlotCadastralPlot> pair in datas)
            {
                dicPlots[pair.Key].PlotCadastralPlots.Add(pair.Value);
            }
        }

        /// <summary>
        /// Loads cover-kind ids for the given plots. ReadCuadernoInfo calls it with a single plot,
        /// so it runs one query per plot row. A CuadernoPlot is created only for plots that have
        /// cover kinds; other plots are left as they are.
        /// </summary>
        private void ReadCoverKinds(IEnumerable<Plot> plots)
        {
            if (plots.IsNullOrEmpty())
            {
                return;
            }

            Dictionary<Guid, List<short>> datas = CuadernoPlotDal.LoadCoverKinds(plots.Select(p => p.Id), Connect, Br);

            // No match means no plot is touched, not even to clear earlier cover kinds.
            if (datas.IsNullOrEmpty())
            {
                return;
            }

            foreach (Plot plot in plots)
            {
                if (datas.TryGetValue(plot.Id, out List<short> coverKindIds))
                {
                    plot.CuadernoPlot ??= new CuadernoPlot();

                    plot.CuadernoPlot.CoverKindIds = coverKindIds;
                }
            }
        }

        /// <summary>
        /// Loads planted grapes for the plots through the planted-grape service. Every plot first
        /// gets an empty collection, and each grape is then appended to the plot its PlotId names.
        /// An empty plot list returns before the service is created.
        /// </summary>
        public static void ReadPlantedGrapes(IEnumerable<Plot> plots, Progiciel.Data.Connect connect, BusinessResult br)
        {
            Dictionary<Guid, Plot> dicPlots = plots.ToDictionary(item => item.Id);

            if (dicPlots.Count == 0)
            {
                return;
            }

            PlantedGrapeDalService dalService = new PlantedGrapeDalService {Connect = connect, Br = br};

            PlantedGrapeFilter filter = new PlantedGrapeFilter
                                        {
                                            PlotIds = new HashSet<Guid>(dicPlots.Keys)
                                        };

            // The indexer below expects every returned grape to belong to one of the requested
            // plots.
            List<PlantedGrape> plantedGrapes = dalService.Load(filter);

            foreach (Plot plot in dicPlots.Values)
            {
                plot.PlantedGrapes = new PlantedGrapeCollection();
            }

            foreach (PlantedGrape plantedGrape in plantedGrapes)
            {
                dicPlots[plantedGrape.PlotId].PlantedGrapes.Add(plantedGrape);
            }
        }

        private void ReadPlantedGrapes(IEnumerable<Plot> plots)
        {
            ReadPlantedGrapes(plots, Connect, Br);
        }

        #region " ReadZnts "

        private void ReadZnts(IEnumerable<Plot> plots, IReadOnlyDictionary<Guid, ZNTKind> zntKinds, decimal plotUnitConversionValue)
        {
            ReadZnts(plots, zntKinds, plotUnitConversionValue, Connect, Br);
        }

        /// <summary>
        /// Loads ZNT surfaces for the plots, fills their names and orders from zntKinds, then sets
        /// ZNTComputedWithSnas and appends the surfaces to each plot. zntKinds must hold every kind
        /// returned, or the indexer throws. Each plot's PlotSurfaces must already exist, and its
        /// list is appended to, not replaced.
        /// </summary>
        public static void ReadZnts(IEnumerable<Plot> plots, IReadOnlyDictionary<Guid, ZNTKind> zntKinds, decimal plotUnitConversionValue, ConnectBase connect, BusinessResult br)
        {
            Dictionary<Guid, Plot> dicPlots = plots.ToDictionary(item => item.Id);

            if (dicPlots.Count == 0)
            {
                return;
            }

            List<Tuple<Guid, bool, List<PlotZNTSpreadingSurface>>> datas = LoadZnts(dicPlots.Keys, plotUnitConversionValue, connect, br);

            foreach (PlotZNTSpreadingSurface surface in datas.SelectMany(item => item.Item3))
            {
                // The callers load zntKinds under the same Environment flag that gates this call,
                // so the dictionary is present whenever this code runs.
                ZNTKind zNTKind = zntKinds[surface.ZNTKindId];
                surface.Name = zNTKind.Name;
                surface.Order = zNTKind.Order;
            }

            foreach (Tuple<Guid, bool, List<PlotZNTSpreadingSurface>> item in datas)
            {
                Plot plot = dicPlots[item.Item1];

                plot.PlotSurfaces.ZNTComputedWithSnas = item.Item2;
                plot.PlotSurfaces.PlotZNTSpreadingSurfaces ??= new PlotZNTSpreadingSurfaceCollection();
                // Surfaces are appended after any already present, so calling this twice for the
                // same plots would list each kind twice.
                plot.PlotSurfaces.PlotZNTSpreadingSurfaces.AddRange(item.Item3);
            }
        }

        /// <summary>
        /// Méthode mutualisée.
        /// </summary>
        public static List<Tuple<Guid, bool, List<PlotZNTSpreadingSurface>>> LoadZnts(IEnumerable<Guid> plotIds, decimal plotUnitConversionValue, ConnectBase connect, BusinessResult br)
        {
            List<Tuple<Guid, bool, List<PlotZNTSpreadingSurface>>> datas = new List<Tuple<Guid, bool, List<PlotZNTSpreadingSurface>>>();

            const string query = @"
SELECT 
   P.Id AS PlotId,
   ZNTKind.ZNTKindId AS ZNTKindId,
   ISNULL(ZNT.SpreadingSurface, P.Surface) AS SpreadingSurface,
   ISNULL(ZNT.IsCalculated, 0) AS IsCalculated,
   P.ZNTComputedWithSnas
FROM PV.Plot P
   CROSS JOIN PV.ZNTKindVisibility ZNTKind
      LEFT OUTER JOIN PV.Plot_ZNTKind ZNT ON P.DomainId = ZNT.DomainId AND P.Id = ZNT.PlotId AND ZNT.ZNTKindId = ZNTKind.ZNTKindId
WHERE P.DomainId = @DomainId AND ZNTKind.DomainId = @DomainId AND P.Id IN (SELECT Id FROM @PlotIds) AND ZNTKind.IsVisible = 1
ORDER BY P.Id, ZNTKind.ZNTKindOrder
";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        Tuple<Guid, bool, List<PlotZNTSpreadingSurface>> currentData = null;
                        while (r.Read())
                        {
                            Guid plotId = r.GetValue<Guid>("PlotId");
                            Guid zntKindId = r.GetValue<Guid>("ZNTKindId");
                            bool zntComputedWithSnas = r.GetValue<bool>("ZNTComputedWithSnas");

                            // Grouping needs rows sorted by plot id: rows for plots A, A, B make
                            // two tuples. The ZNTComputedWithSnas flag of a group is taken from
                            // its first row.
                            if (currentData == null || currentData.Item1 != plotId)
                            {
                                currentData = Tuple.Create(plotId, zntComputedWithSnas, new List<PlotZNTSpreadingSurface>());
                                datas.Add(currentData);
                            }

                            PlotZNTSpreadingSurface surface = new PlotZNTSpreadingSurface();
                            surface.ZNTKindId = zntKindId;
                            // The surface is divided by plotUnitConversionValue. ReadZnts callers
                            // pass One when values are not converted. In converted mode the value
                            // is used as is, and zero gives a surface of 0.
                            surface.SpreadingSurface = plotUnitConversionValue != decimal.Zero ? r.GetValue<decimal>("SpreadingSurface") / plotUnitConversionValue : decimal.Zero;
                            // IsCalculated is 0 for kinds with no stored row, because of the
                            // ISNULL in the query.
                            surface.IsCalculated = r.GetValue<bool>("IsCalculated");
                            currentData.Item3.Add(surface);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return datas;
        }

        #endregion

        /// <summary>
        /// Sets each plot's last action modification from the batch load; plots without a row get
        /// null.
        /// </summary>
        private void LoadLastActionModifications(IEnumerable<Plot> plots)
        {
            
            Dictionary<Guid, LastActionModification> datas = LoadLastActionModifications(plots.Select(item => item.Id), Connect, Br).ToDictionary(item => item.Item1, item => item.Item2);

            foreach (Plot plot in plots)
            {
                datas.TryGetValue(plot.Id, out var data);
                plot.LastActionModification = data;
            }
        }

        /// <summary>
        /// Joins each plot to the actions of its support and ranks them per SupportId by
        /// LastUserModificationUTCDate, newest first. Only rows ranked 1 are kept. Because the
        /// partition is by support rather than by plot, plots sharing a support are ranked
        /// together.
        /// </summary>
        private static List<Tuple<Guid, LastActionModification>> LoadLastActionModifications(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            List<Tuple<Guid, LastActionModification>> datas = new List<Tuple<Guid, LastActionModification>>();

            const string sql = @"
SELECT T.Id, T.LastUserModificationUserId, T.LastUserModificationUTCDate, T.ActionOriginId
FROM (
    SELECT 
        P.Id, 
        A.LastUserModificationUserId, 
        A.LastUserModificationUTCDate, 
        A.ActionOriginId, 
        ROW_NUMBER() OVER(PARTITION BY ASS.SupportId ORDER BY A.LastUserModificationUTCDate DESC) AS Number
    FROM PV.Plot P
		INNER JOIN PV.ActionSupport ASS ON ASS.DomainId = @DomainId AND P.SupportId = ASS.SupportId
		INNER JOIN PV.Action A ON A.DomainId = @DomainId AND A.Id = ASS.ActionId
    WHERE 
        P.DomainId = @DomainId 
        AND P.Id IN (SELECT Id FROM @PlotIds)
    ) T
WHERE T.Number = 1
;";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid plotId = r.GetValue<Guid>("Id");

                            LastActionModification data = new LastActionModification();
                            data.UTCDate = SqlQueryService.GetNullableDateFromDataReader(r, "LastUserModificationUTCDate", DateTimeKind.Utc);
                            // The user and date stay null when the action has none; the date is
                            // marked as UTC.
                            data.UserId = r.GetNullableValue<Guid>("LastUserModificationUserId");
                            // A null origin becomes 0 before the cast to ActionOrigins.
                            data.Cause = (ActionOrigins) (r.GetNullableValue<int>("ActionOriginId") ?? 0);

                            datas.Add(Tuple.Create(plotId, data));
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return datas;
        }

        /// <summary>
        /// Sets each plot's traceability close from the batch load; plots without data, or with
        /// data judged empty, get null.
        /// </summary>
        private void LoadTracabilityClose(IEnumerable<Plot> plots)
        {
            
            Dictionary<Guid, TracabilityClose> datas = LoadTracabilityClose(plots.Select(item => item.Id), Connect, Br).ToDictionary(item => item.Item1, item => item.Item2);

            foreach (Plot plot in plots)
            {
                datas.TryGetValue(plot.Id, out var data);
                plot.TracabilityClose = data;
            }
        }

        /// <summary>
        /// Starts from the id table and left-joins the close flag and the newest history entry per
        /// plot, which is ranked by DateUTC descending. IsClosed falls back to 0. Rows whose data
        /// is empty are left out of the result.
        /// </summary>
        private static List<Tuple<Guid, TracabilityClose>> LoadTracabilityClose(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            List<Tuple<Guid, TracabilityClose>> datas = new List<Tuple<Guid, TracabilityClose>>();

            const string sql = @"
SELECT P.Id, ISNULL(PTC.IsClosed, 0) AS IsClosed, H.DateUTC, H.SyncDateUTC, H.UserId
FROM @PlotIds P
   LEFT OUTER JOIN PV.PlotTracabilityClose PTC ON PTC.DomainId = @DomainId AND P.Id = PTC.PlotId
   LEFT OUTER JOIN (
        SELECT 
            ROW_NUMBER() OVER(PARTITION BY PTCH.PlotId ORDER BY PTCH.DateUTC DESC) AS Number, 
            PTCH.DomainId, 
            PTCH.UserId, 
            PTCH.DateUTC, 
            PTCH.SyncDateUTC, 
            PTCH.PlotId
        FROM PV.PlotTracabilityCloseHistory PTCH 
    ) H ON H.DomainId = @DomainId AND P.Id = H.PlotId AND H.Number = 1
;";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid plotId = r.GetValue<Guid>("Id");
                            TracabilityClose data = new TracabilityClose();
                            data.UTCDate = SqlQueryService.GetNullableDateFromDataReader(r, "DateUTC", DateTimeKind.Utc);
                            data.SyncDateUtc = SqlQueryService.GetNullableDateFromDataReader(r, "SyncDateUTC", DateTimeKind.Utc);
                            data.UserId = SqlQueryService.GetNullableGuidFromDataReader(r, "UserId");
                            // IsClosed is read from the ISNULL column, so it is false rather than
                            // null when no close row exists.
                            data.IsClosed = SqlQueryService.GetBoolFromDataReader(r, "IsClosed");

                            if (!data.IsEmpty())
                            {
                                datas.Add(Tuple.Create(plotId, data));
                            }
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return datas;
        }

        /// <summary>
        /// Loads stored crop cycles, leaving out plots whose PVPlotKindId is 16. Those plots, and
        /// any plot without a row, get null.
        /// </summary>
        private void LoadCropCycle(IEnumerable<Plot> plots)
        {
            Dictionary<Guid, CropCycle> datas = LoadCropCycle(plots.Where(item => item.PlotCrop.PVPlotKindId != 16).Select(item => item.Id), Connect, Br).ToDictionary(item => item.Item1, item => item.Item2);

            foreach (Plot plot in plots)
            {
                datas.TryGetValue(plot.Id, out var data);
                plot.CropCycle = data;
            }
        }

        /// <summary>
        /// Returns one row per requested id through a left join, so a plot with no stored cycle
        /// gets a CropCycle with null dates rather than no entry.
        /// </summary>
        public static List<Tuple<Guid, CropCycle>> LoadCropCycle(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            List<Tuple<Guid, CropCycle>> datas = new List<Tuple<Guid, CropCycle>>();

            const string sql = @"
SELECT P.Id, PCC.StartDate, PCC.EndDate
FROM @PlotIds P
   LEFT OUTER JOIN PV.PlotCropCycle PCC ON PCC.DomainId = @DomainId AND P.Id = PCC.PlotId
;";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid plotId = r.GetValue<Guid>("Id");
                            CropCycle data = new CropCycle();
                            data.StartDate = SqlQueryService.GetNullableDateFromDataReader(r, "StartDate", DateTimeKind.Unspecified);
                            data.EndDate = SqlQueryService.GetNullableDateFromDataReader(r, "EndDate", DateTimeKind.Unspecified);

                            datas.Add(Tuple.Create(plotId, data));
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return datas;
        }

        /// <summary>
        /// Copies the N-1 to N-8 crop ids into each plot's PlotHistory, creating it if missing and
        /// keeping its YearCode. Plots with no previous plot, or with no result for it, are left
        /// unchanged.
        /// </summary>
        private void LoadCropHistory(IEnumerable<Plot> plots)
        {
            // History is keyed by the previous plot Id, not by the plot's own Id. Plots sharing a
            // previous plot query it once and share the result.
            Dictionary<Guid, PlotHistory> datas = LoadCropHistory(plots.Where(p => p.PlotDescription.PreviousPlotId != null).Select(p => p.PlotDescription.PreviousPlotId.Value).Distinct().ToList(), Connect, Br).ToDictionary(item => item.Item1, item => item.Item2);

            foreach (Plot plot in plots)
            {
                if (plot.PlotDescription.PreviousPlotId != null)
                {
                    if (datas.TryGetValue(plot.PlotDescription.PreviousPlotId.Value, out var data))
                    {
                        // Only the crop-id fields are overwritten; YearCode and the history items
                        // set by the history loader stay as they are.
                        plot.PlotHistory ??= new PlotHistory();
                        plot.PlotHistory.PreviousCropId = data.PreviousCropId;
                        plot.PlotHistory.PenultimateCropId = data.PenultimateCropId;
                        plot.PlotHistory.PrePenultimateCropId = data.PrePenultimateCropId;
                        plot.PlotHistory.N4CropId = data.N4CropId;
                        plot.PlotHistory.N5CropId = data.N5CropId;
                        plot.PlotHistory.N6CropId = data.N6CropId;
                        plot.PlotHistory.N7CropId = data.N7CropId;
                        plot.PlotHistory.N8CropId = data.N8CropId;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the previous-plot chain with eight left self-joins. Plot_1 is the previous plot
        /// itself, so for a plot P whose previous plot is A and A's previous is B, PreviousCropId
        /// is A's crop and PenultimateCropId is B's crop. A break in the chain gives nulls for
        /// every later step.
        /// </summary>
        private static List<Tuple<Guid, PlotHistory>> LoadCropHistory(IEnumerable<Guid> previousPlotIds, ConnectBase connect, BusinessResult br)
        {
            List<Tuple<Guid, PlotHistory>> datas = new List<Tuple<Guid, PlotHistory>>();

            const string sql = @"
SELECT 
    P.Id AS PreviousPlotId,
    Plot_1.CropId AS PreviousCropId,
	Plot_2.CropId AS PenultimateCropId,
	Plot_3.CropId AS PrePenultimateCropId,
	Plot_4.CropId AS N4CropId,
	Plot_5.CropId AS N5CropId,
	Plot_6.CropId AS N6CropId,
	Plot_7.CropId AS N7CropId,
	Plot_8.CropId AS N8CropId
FROM @PreviousPlotIds P
	LEFT OUTER JOIN PV.Plot Plot_1 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_1.DomainId = @DomainId AND P.Id = Plot_1.Id)
      LEFT OUTER JOIN PV.Plot Plot_2 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_2.DomainId = @DomainId AND Plot_1.PreviousPlotId = Plot_2.Id)
        LEFT OUTER JOIN PV.Plot Plot_3 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_3.DomainId = @DomainId AND Plot_2.PreviousPlotId = Plot_3.Id)
          LEFT OUTER JOIN PV.Plot Plot_4 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_4.DomainId = @DomainId AND Plot_3.PreviousPlotId = Plot_4.Id)
            LEFT OUTER JOIN PV.Plot Plot_5 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_5.DomainId = @DomainId AND Plot_4.PreviousPlotId = Plot_5.Id)
              LEFT OUTER JOIN PV.Plot Plot_6 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_6.DomainId = @DomainId AND Plot_5.PreviousPlotId = Plot_6.Id)
                LEFT OUTER JOIN PV.Plot Plot_7 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_7.DomainId = @DomainId AND Plot_6.PreviousPlotId = Plot_7.Id)
                  LEFT OUTER JOIN PV.Plot Plot_8 WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON (Plot_8.DomainId = @DomainId AND Plot_7.PreviousPlotId = Plot_8.Id)
;";

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PreviousPlotIds", previousPlotIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Results are keyed by the previous-plot id sent in, not by the plot
                            // being loaded.
                            Guid plotId = r.GetValue<Guid>("PreviousPlotId");
                            PlotHistory data = new PlotHistory();
                            data.PreviousCropId = SqlQueryService.GetGuidFromDataReader(r, "PreviousCropId");
                            data.PenultimateCropId = SqlQueryService.GetGuidFromDataReader(r, "PenultimateCropId");
                            data.PrePenultimateCropId = SqlQueryService.GetGuidFromDataReader(r, "PrePenultimateCropId");
                            data.N4CropId = SqlQueryService.GetGuidFromDataReader(r, "N4CropId");
                            data.N5CropId = SqlQueryService.GetGuidFromDataReader(r, "N5CropId");
                            data.N6CropId = SqlQueryService.GetGuidFromDataReader(r, "N6CropId");
                            data.N7CropId = SqlQueryService.GetGuidFromDataReader(r, "N7CropId");
                            data.N8CropId = SqlQueryService.GetGuidFromDataReader(r, "N8CropId");

                            datas.Add(Tuple.Create(plotId, data));
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return datas;
        }

        #region " PAC "

        /* Récupère les informations pour la PAC de la table PlotPAC */
        private static void AddPacInfoFields(PlotQueryBuilder qb)
        {
            // Columns read by ReadPlotPACData. ISNULL turns the flag columns to 0 so the
            // short-to-bool reads always get a value. The nullable id columns keep their nulls for
            // the enum fallbacks.
            qb.Fields.Add(
                          "PV.PlotPAC.PlotPACId",
                          "PV.PlotPAC.PACSpecificationId",
                          "PV.PlotPAC.InterplantingPACCrop2Id",
                          "PV.PlotPAC.IAEKindId",
                          "PV.PlotPAC.AgroforestryId",
                          "PV.PlotPAC.DomainId",
                          "PV.PlotPAC.InterplantingPACCrop1Id",
                          "PV.PlotPAC.PACCropId",
                          "PV.PlotPAC.InterplantingPACCrop3Id",
                          "PV.PlotPAC.OrganicFarmingInvolveId",
                          "PV.PlotPAC.AssociatedSpecificationPlotPACId",
                          "PV.PlotPAC.PACNumber",
                          "ISNULL(PV.PlotPAC.IsSeedDestination, 0) AS IsSeedDestination",
                          "ISNULL(PV.PlotPAC.IsOrganicFarmingManaged, 0) AS IsOrganicFarmingManaged",
                          "ISNULL(PV.PlotPAC.IsOrganicMarketManaged, 0) AS IsOrganicMarketManaged",
                          "ISNULL(PV.PlotPAC.IsAnnualCropsManaged, 0) AS IsAnnualCropsManaged",
                          "PV.PlotPAC.Maec1",
                          "ISNULL(PV.PlotPAC.MAECTarget1, 0) AS MAECTarget1",
                          "PV.PlotPAC.Maec2",
                          "ISNULL(PV.PlotPAC.MAECTarget2, 0) AS MAECTarget2",
                          "PV.PlotPAC.Maec3",
                          "ISNULL(PV.PlotPAC.MAECTarget3, 0) AS MAECTarget3",
                          "PV.PlotPAC.SeedDestinationId",
                          "PV.PlotPAC.SIEBorderLength",
                          "ISNULL(PV.PlotPAC.IsGrassSystemMeasureTargetArea, 0) AS IsGrassSystemMeasureTargetArea",
                          "PV.PlotPAC.PRVCommitment",
                          "ISNULL(PV.PlotPAC.PPConversion, 0) AS PPConversion",
                          "ISNULL(PV.PlotPAC.PPPlowing, 0) AS PPPlowing",
                          "PV.PlotPAC.IsUnderCoverAllYearCultivated",
                          "PV.PlotPAC.IsUnderCoverPartYearCultivated",
                          "PV.PlotPAC.IsCertifiedSeed",
                          "PV.PlotPAC.IsFarmerSeed",
                          "PV.PlotPAC.IsUnderForestCover",
                          "PV.PlotPAC.IsUkraineExemption",
                          "PV.PlotPAC.MandatoryReimplantation",
                          "PV.PlotPAC.IsCropForDehydratation",
                          "PV.PlotPAC.PloughingPeriodId",
                          "PV.PlotPAC.InterplantingCoverId",
                          "PV.PlotPAC.SecondaryPACCropId",
                          "PV.PlotPAC.OrchardPlantingDateId",
                          "PV.PlotPAC.HempCultivationDestinationId",
                          "PV.PlotPAC.IsDeclaredAsIAE",
                          "PV.PlotPAC.NonUseOfPhyto"
                         );
        }

        private static void AddYieldHistoryInfo(PlotQueryBuilder qb)
        {
            // The six past-yield columns read by ReadYieldHistoryInfo; their names must match the
            // reader's strings.
            qb.Fields.Add(
                          "PV.Plot.YieldMinusOne",
                          "PV.Plot.YieldMinusTwo",
                          "PV.Plot.YieldMinusThree",
                          "PV.Plot.YieldMinusFour",
                          "PV.Plot.YieldMinusFive",
                          "PV.Plot.YieldMinusSix"
                         );
        }

        private static void AddPERInfo(PlotQueryBuilder qb)
        {
            // PER columns from PV.PlotPER and the OFAG crop flags; the builder must join both
            // tables when the Per flag is set.
            qb.Fields.Add(
                          "PV.PlotPER.OFAGCropId",
                          "PV.PlotPER.PreviousOrUndersownCropId",
                          "PV.PlotPER.OFAGCropSowingKindId",
                          "PV.PlotPER.PreviousOrUndersownCropSowingKindId",
                          "PV.PlotPER.FruitTreeHighStalkNumber",
                          "PV.PlotPER.IsolatedTreeNumber",
                          "PV.PlotPER.ContractYear",
                          "PV.PlotPER.IsLandToBuild",
                          "PV.PlotPER.NormCropId",
                          "PV.PlotPER.StandardYield",
                          "PV.PlotPER.N",
                          "PV.PlotPER.P",
                          "PV.PlotPER.CustomYield",
                          "PV.PlotPER.ParcelNumber",
                          "PV.OFAGCrop.IsSAU",
                          "PV.OFAGCrop.IsTO",
                          "PV.OFAGCrop.IsTA",
                          "PV.OFAGCrop.IsSFE",
                          "PV.OFAGCrop.IsSPB",
                          "PV.PlotPER.IsNCalculated"
                         );
        }

        private static void AddCuadernoInfo(PlotQueryBuilder qb)
        {
            // The three Cuaderno columns read by ReadCuadernoInfo.
            qb.Fields.Add(
                          "PV.CuadernoPlot.AgriculturalActivityDetailId",
                          "PV.CuadernoPlot.SustainableManagement",
                          "PV.CuadernoPlot.CuadernoCropKindId"
                         );
        }

        private static void AddFertiInfo(PlotQueryBuilder qb)
        {
            // Fertilisation columns added only by the no-sync builder. The fertilisation crop id
            // is aliased FertiPlotCropId so it does not clash with the CropId column that
            // AddCropInfo selects.
            qb.Fields.Add(
                          "PV.FertiPlot.CropId AS FertiPlotCropId",
                          "PV.FertiPlotResult.RemainsAfterWinter",
                          "PV.FertiPlotResult.DoseBeforeIntake",
                          "PV.FertiPlotResult.TheoricDoseBeforeIntake",
                          "PV.FertiPlotResult.UseApparentCoeff",
                          "FertiMethod.MainFormulaCode",
                          "PV.PlotResult.OrganicIntakeDose",
                          "PV.PlotResult.MineralIntakeDose"
                         );
        }

        private static void AddPlotPtAnalysisInfo(PlotQueryBuilder qb)
        {
            // Analysis ids read by ReadPlotPtAnalyzes, added only in the no-sync path.
            qb.Fields.Add(
                          "PV.PlotPtAnalysis.LeafAnalysisId",
                          "PV.PlotPtAnalysis.IrrigationWaterAnalysisId"
                         );
        }

        /// <summary>
        /// Returns null without the PacInfo flag or for any kind other than Plot, which excludes
        /// Nursery as well. Nullable enum ids fall back to 0 before the cast, and the flag columns
        /// read as bools.
        /// </summary>
        private static PlotPAC ReadPlotPACData(IDataReader r, PlotInfoLevels infoLevels, PVPlotKinds plotKind)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.PacInfo))
            {
                return null;
            }

            if (plotKind != PVPlotKinds.Plot)
            {
                return null;
            }

            PlotPAC plotPac = new PlotPAC
                              {
                                  PACCropId = SqlQueryService.GetNullableGuidFromDataReader(r, "PACCropId"),
                                  PACNumber = SqlQueryService.GetNullableIntFromDataReader(r, "PACNumber"),
                                  PACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(r, "PACSpecificationId"),
                                  InterplantingPACCrop1Id = SqlQueryService.GetNullableGuidFromDataReader(r, "InterplantingPACCrop1Id"),
                                  InterplantingPACCrop2Id = SqlQueryService.GetNullableGuidFromDataReader(r, "InterplantingPACCrop2Id"),
                                  InterplantingPACCrop3Id = SqlQueryService.GetNullableGuidFromDataReader(r, "InterplantingPACCrop3Id"),
                                  PACAssociatedPlotSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(r, "AssociatedSpecificationPlotPACId"),
                                  IsSeedDestination = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsSeedDestination"),
                                  IsOrganicFarmingManaged = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsOrganicFarmingManaged") // Agriculture bio ( A.3.3) page 19
                              };

            int? intAgriculture = SqlQueryService.GetNullableIntFromDataReader(r, "OrganicFarmingInvolveId");
            // Example: a null OrganicFarmingInvolveId becomes (OrganicFarmingInvolve)0; the same
            // fallback applies to Agroforestry and SeedDestination below.
            plotPac.OrganicFarmingInvolve = (OrganicFarmingInvolve) (intAgriculture ?? 0);

            plotPac.IsOrganicMarketManaged = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsOrganicMarketManaged");

            plotPac.IsAnnualCropsManaged = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsAnnualCropsManaged");

            plotPac.MAEC1 = SqlQueryService.GetStringFromDataReader(r, "Maec1");
            plotPac.MAECTarget1 = SqlQueryService.GetShortAsBoolFromDataReader(r, "MAECTarget1");

            plotPac.MAEC2 = SqlQueryService.GetStringFromDataReader(r, "Maec2");
            plotPac.MAECTarget2 = SqlQueryService.GetShortAsBoolFromDataReader(r, "MAECTarget2");

            plotPac.MAEC3 = SqlQueryService.GetStringFromDataReader(r, "Maec3");
            plotPac.MAECTarget3 = SqlQueryService.GetShortAsBoolFromDataReader(r, "MAECTarget3");

            int? intAgroforestry = SqlQueryService.GetNullableIntFromDataReader(r, "AgroforestryId");
            plotPac.Agroforestry = (Agroforestry) (intAgroforestry ?? 0);

            plotPac.IAEKindId = SqlQueryService.GetNullableIntFromDataReader(r, "IAEKindId");

            int? intSeedDestination = SqlQueryService.GetNullableIntFromDataReader(r, "SeedDestinationId");
            plotPac.SeedDestination = (SeedDestination) (intSeedDestination ?? 0);

            // The border length stays null when unset; only the enum-typed ids fall back to 0.
            plotPac.SIEBorderLength = SqlQueryService.GetNullableDecimalFromDataReader(r, "SIEBorderLength");
            plotPac.IsGrassSystemMeasureTargetArea = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsGrassSystemMeasureTargetArea");
            plotPac.PRVCommitment = SqlQueryService.GetStringFromDataReader(r, "PRVCommitment");
            plotPac.PPConversion = SqlQueryService.GetShortAsBoolFromDataReader(r, "PPConversion");
            plotPac.PPPlowing = SqlQueryService.GetShortAsBoolFromDataReader(r, "PPPlowing");
            // These flag columns are selected without ISNULL, so their null handling is left to
            // GetBoolFromDataReader.
            plotPac.IsUnderCoverAllYearCultivated = SqlQueryService.GetBoolFromDataReader(r, "IsUnderCoverAllYearCultivated");
            plotPac.IsUnderCoverPartYearCultivated = SqlQueryService.GetBoolFromDataReader(r, "IsUnderCoverPartYearCultivated");
            plotPac.IsCertifiedSeed = SqlQueryService.GetBoolFromDataReader(r, "IsCertifiedSeed");
            plotPac.IsFarmerSeed = SqlQueryService.GetBoolFromDataReader(r, "IsFarmerSeed");
            plotPac.IsUnderForestCover = SqlQueryService.GetBoolFromDataReader(r, "IsUnderForestCover");
            plotPac.IsUkraineExemption = SqlQueryService.GetBoolFromDataReader(r, "IsUkraineExemption");
            plotPac.MandatoryReimplantation = SqlQueryService.GetBoolFromDataReader(r, "MandatoryReimplantation");
            plotPac.IsCropForDehydratation = SqlQueryService.GetBoolFromDataReader(r, "IsCropForDehydratation");
            plotPac.PloughingPeriodId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "PloughingPeriodId");
            plotPac.InterplantingCoverId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "InterplantingCoverId");
            plotPac.SecondaryPACCropId = SqlQueryService.GetNullableGuidFromDataReader(r, "SecondaryPACCropId");
            plotPac.OrchardPlantingDateId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "OrchardPlantingDateId");
            plotPac.HempCultivationDestinationId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "HempCultivationDestinationId");
            plotPac.IsDeclaredAsIAE = SqlQueryService.GetBoolFromDataReader(r, "IsDeclaredAsIAE");
            plotPac.NonUseOfPhyto = SqlQueryService.GetBoolFromDataReader(r, "NonUseOfPhyto");

            return plotPac;
        }

        /// <summary>
        /// Returns null without the Per flag. Otherwise every column is copied as read, and
        /// IsLandToBuild is true only for a stored 1.
        /// </summary>
        private static PlotPER ReadPERInfo(IDataReader sqlDataReader, PlotInfoLevels infoLevels)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.Per))
            {
                return null;
            }

            return new PlotPER()
                   {
                       OFAGCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "OFAGCropId"),
                       PreviousOrUndersownCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "PreviousOrUndersownCropId"),
                       OFAGCropSowingKindId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "OFAGCropSowingKindId"),
                       PreviousOrUndersownCropSowingKindId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "PreviousOrUndersownCropSowingKindId"),
                       ContractYear = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "ContractYear"),
                       FruitTreeHighStalkNumber = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "FruitTreeHighStalkNumber"),
                       IsolatedTreeNumber = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "IsolatedTreeNumber"),
                       IsLandToBuild = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsLandToBuild") == 1,
                       NormCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "NormCropId"),
                       StandardYield = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "StandardYield"),
                       N = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "N"),
                       P = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "P"),
                       CustomYield = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "CustomYield"),
                       ParcelNumber = SqlQueryService.GetStringFromDataReader(sqlDataReader, "ParcelNumber"),
                       IsNCalculated = SqlQueryService.GetBoolFromDataReader(sqlDataReader, "IsNCalculated")
                   };
        }

        /// <summary>
        /// Fills a new CuadernoPlot for Plot or Nursery rows when CuadernoInfo is set, replacing
        /// any previous one. Its cover kinds are then loaded at once with a separate query for this
        /// plot alone.
        /// </summary>
        private void ReadCuadernoInfo(IDataReader r, PlotInfoLevels infoLevels, PVPlotKinds plotKinds, Plot plot)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.CuadernoInfo))
            {
                return;
            }

            if (plotKinds != PVPlotKinds.Plot && plotKinds != PVPlotKinds.Nursery)
            {
                return;
            }

            plot.CuadernoPlot = new CuadernoPlot();
            plot.CuadernoPlot.AgriculturalActivityDetailId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "AgriculturalActivityDetailId");
            plot.CuadernoPlot.SustainableManagement = SqlQueryService.GetBoolFromDataReader(r, "SustainableManagement");

            short? cuadernoCropKindId = SqlQueryService.GetNullableSmallIntFromDataReader(r, "CuadernoCropKindId");
            // A null kind gives None; a value is mapped to CuadernoCropKind through
            // GetValueOfEnum.
            plot.CuadernoPlot.CuadernoCropKind = cuadernoCropKindId.HasValue ? (CuadernoCropKind)EnumHelperPV.GetValueOfEnum(typeof(CuadernoCropKind), cuadernoCropKindId.Value) : CuadernoCropKind.None;

            // Runs after the CuadernoPlot above is created, so ReadCoverKinds reuses it through
            // ??= rather than replacing it.
            ReadCoverKinds(plot.Yield());
        }

        /// <summary>
        /// Reads fertilisation values for Plot or Nursery rows when Results is set, creating
        /// PlotDescription and PlotFertiData if missing. The realized organic and mineral doses
        /// fall back to zero when null, while the other values keep their nulls.
        /// </summary>
        private static void ReadFertiInfo(IDataReader sqlDataReader, PlotInfoLevels infoLevels, PVPlotKinds plotKinds, Plot plot)
        {
            if (!infoLevels.HasFlag(PlotInfoLevels.Results))
            {
                return;
            }

            if (plotKinds != PVPlotKinds.Plot && plotKinds != PVPlotKinds.Nursery)
            {
                return;
            }

            plot.PlotDescription ??= new PlotDescription();
            plot.PlotFertiData ??= new PlotFertiData();

            plot.PlotFertiData.NDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "DoseBeforeIntake");
            plot.PlotFertiData.NTheoricDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "TheoricDoseBeforeIntake");

            plot.PlotFertiData.PlannedRemains = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "RemainsAfterWinter");

            plot.PlotFertiData.FertiPlotCropId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "FertiPlotCropId");
            plot.PlotFertiData.AppCoeffUse = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "UseApparentCoeff");

            plot.PlotFertiData.MainFormulaCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "MainFormulaCode");
            plot.PlotFertiData.NRealizedOrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "OrganicIntakeDose") ?? decimal.Zero;
            plot.PlotFertiData.NRealizedMineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(sqlDataReader, "MineralIntakeDose") ?? decimal.Zero;
        }

        /// <summary>
        /// Maps one Mileos row; the PlotId of the same row is read by the caller.
        /// </summary>
        private static PlotMileos ReadPlotMileosData(IDataReader r)
        {
            return new PlotMileos
                   {
                       MileosPlotId = SqlQueryService.GetNullableIntFromDataReader(r, "MileosPlotId"),
                       ActiveGrowthDate = SqlQueryService.GetNullableDateFromDataReader(r, "ActiveGrowthDate", DateTimeKind.Unspecified),
                       HaulmSenescenceDate = SqlQueryService.GetNullableDateFromDataReader(r, "HaulmSenescenceDate", DateTimeKind.Unspecified),
                       HaulmStrippingDate = SqlQueryService.GetNullableDateFromDataReader(r, "HaulmStrippingDate", DateTimeKind.Unspecified),
                       Raising30PercentDate = SqlQueryService.GetNullableDateFromDataReader(r, "Raising30PercentDate", DateTimeKind.Unspecified),
                       StabilizedGrowthDate = SqlQueryService.GetNullableDateFromDataReader(r, "StabilizedGrowthDate", DateTimeKind.Unspecified),
                       StationConstructorCode = SqlQueryService.GetStringFromDataReader(r, "StationConstructorCode"),
                       WeatherStationConstructor = SqlQueryService.GetStringFromDataReader(r, "WeatherStationConstructor"),
                       ObservationDate = SqlQueryService.GetNullableDateFromDataReader(r, "ObservationDate", DateTimeKind.Unspecified),
                       MileosTechnicianId = SqlQueryService.GetNullableGuidFromDataReader(r, "MileosTechnicianId")
                   };
        }

        #endregion

        /// <summary>
        /// Builds the no-sync query. The filter and threshold are applied first, rows are sorted by
        /// PV.Plot.Id, and the Id is selected as PlotId. Each column group is then added under its
        /// flag, including the Results and analysis groups, which the sync builder does not add.
        /// </summary>
        private PlotQueryBuilder MakeQueryBuilderNoSync(PlotFilter filter, PlotInfoLevels infoLevels)
        {
            PlotQueryBuilder qb = new PlotQueryBuilder();

            PlotFilterHelper.SetFilterNoSync(qb, filter);
            SetThreshold(qb, filter);

            // Sorting by PV.Plot.Id gives the rows a stable order, in which MinId, when set, marks
            // the starting point.
            qb.SortingFields.Add("PV.Plot.Id");

            qb.Fields.Add(
                          "PV.Plot.Id AS PlotId",
                          "PV.Plot.PVPlotKindId",
                          "PV.HarvestYear.YearId",
                          "PV.Plot.MapObjectId",
                          "PV.MapObject.ObjectBusinessKindId"
                         );

            if (infoLevels.HasFlag(PlotInfoLevels.CropInfo))
            {
                AddCropInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PlotInfo))
            {
                AddPlotInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Environment))
            {
                AddEnvironmentInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PacInfo))
            {
                AddPacInfoFields(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.YieldHistory))
            {
                AddYieldHistoryInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Per))
            {
                AddPERInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Results))
            {
                AddFertiInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.CuadernoInfo))
            {
                AddCuadernoInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.ParameterizationAnalyzes))
            {
                AddPlotPtAnalysisInfo(qb);
            }

            // Build runs last, after every field group has been added.
            qb.Build();

            return qb;
        }

        /// <summary>
        /// Builds the sync query with the base fields and the column groups for the requested
        /// flags. It adds no Results or analysis columns. The sync filter is applied after the
        /// fields, just before Build.
        /// </summary>
        private static PlotQueryBuilder MakeQueryBuilderSync(SyncFilter filter, PlotInfoLevels infoLevels)
        {
            PlotQueryBuilder qb = new PlotQueryBuilder() {KeywordsPrefix = "@"};

            AddMainFields(qb);

            if (infoLevels.HasFlag(PlotInfoLevels.CropInfo))
            {
                AddCropInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PlotInfo))
            {
                AddPlotInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Environment))
            {
                AddEnvironmentInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.PacInfo))
            {
                AddPacInfoFields(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.YieldHistory))
            {
                AddYieldHistoryInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.Per))
            {
                AddPERInfo(qb);
            }

            if (infoLevels.HasFlag(PlotInfoLevels.CuadernoInfo))
            {
                AddCuadernoInfo(qb);
            }

            // The filter comes after the fields; when explicit ids are present, they are the only
            // criterion.
            SetFilterSyncPlots(qb, filter);

            qb.Build();

            return qb;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null list. Otherwise it loads the characteristics of
        /// the Plot concept for the distinct plot ids, dispatches them, and returns its own
        /// BusinessResult.
        /// </summary>
        public static BusinessResult ReadPlotCharacteristics(IEnumerable<Plot> plots, ConnectBase connect)
        {
            if (plots == null)
            {
                throw new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParameterError"), "plots"));
            }

            BusinessResult br = new BusinessResult();

            HashSet<Guid> plotIds = new HashSet<Guid>(plots.Select(item => item.Id));

            Dictionary<Guid, List<DataCharacteristic>> plotCharacteristics = DataCharacteristicDalHelper.LoadDataCharacteristic(Concept.Plot, plotIds, connect, br);

            Dispatch(plots, plotCharacteristics);

            return br;
        }

        /// <summary>
        /// Plot and Nursery rows get their characteristics, or an empty list when none were loaded;
        /// every other kind gets null. Each plot must have a PlotCrop.
        /// </summary>
        private static void Dispatch(IEnumerable<Plot> plots, Dictionary<Guid, List<DataCharacteristic>> plotCharacteristics)
        {
            foreach (Plot plot in plots)
            {
                if (plot.PlotCrop.PVPlotKindId == (int) PVPlotKinds.Plot || plot.PlotCrop.PVPlotKindId == (int) PVPlotKinds.Nursery)
                {
                    if (plotCharacteristics.TryGetValue(plot.Id, out List<DataCharacteristic> characteristics))
                    {
                        plot.DataCharacteristics = characteristics;
                    }
                    else
                    {
                        plot.DataCharacteristics = new List<DataCharacteristic>();
                    }
                }
                else
                {
                    plot.DataCharacteristics = null;
                }
            }
        }

        #region " Encapsulation SQL "

        /// <summary>
        /// Helper pour le chargement à la demande.
        /// </summary>
        internal sealed class PlotHistoryLoader : IDisposable
        {
            /// <summary>
            /// Connection handed in by the caller (null from LoadNoSync); it is used to pick the
            /// transaction-scope option and to obtain or release the local connection.
            /// </summary>
            private readonly Progiciel.Data.Connect _connect;
            /// <summary>
            /// Local connection obtained in GetCommand and released on Dispose.
            /// </summary>
            private Progiciel.Data.Connect _connectLocal;
            /// <summary>
            /// Transaction scope opened together with the command and completed on Dispose.
            /// </summary>
            private TransactionScope _trnScope;
            /// <summary>
            /// Cached command; a non-null value means the scope and connection are open, which
            /// Dispose checks.
            /// </summary>
            private SqlCommand _cmd;

            public PlotHistoryLoader(Progiciel.Data.Connect connect)
            {
                _connect = connect;
            }

            /// <summary>
            /// The finalizer passes false, and Dispose(false) does nothing, so managed resources
            /// are touched only by an explicit Dispose.
            /// </summary>
            ~PlotHistoryLoader()
            {
                Dispose(false);
            }

            /// <summary>
            /// Releases in this order: dispose the command, complete the scope, release the local
            /// connection, then dispose the scope. Clearing _cmd makes a second Dispose do nothing,
            /// and nothing happens if GetCommand never ran.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing && _cmd != null)
                {
                    _cmd.Dispose();
                    _trnScope.Complete();
                    DalHelper.DisposeConnectLocal(_connectLocal, _connect);
                    _trnScope.Dispose();
                    _cmd = null;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Fills one plot's history when the History flag is set. Without a previous plot, the
            /// history is reset but its YearCode is kept. Otherwise the cached command lists the
            /// other-year plots of the chain, newest year first. Items are collected, the last item
            /// of each year is flagged when the year changes, and Plot-kind items set the crop ids.
            /// The last year read has no change after it, so none of its items is flagged.
            /// </summary>
            public void Execute(Plot plot, PlotInfoLevels infoLevels, PlotFilter filter, Dictionary<Guid, decimal> unitConversions,
                                 decimal plotUnitConversionValue)
            {
                if (!infoLevels.HasFlag(PlotInfoLevels.History))
                {
                    return;
                }

                if (plot.PlotDescription.PreviousPlotId.IsNullOrEmpty())
                {
                    // Renvoie un historique nul mais renseigne à minima l'année de récolte
                    plot.PlotHistory = new PlotHistory() {YearCode = plot.PlotHistory.YearCode};

                    return;
                }

                // Charge l'historique de implantations à la demande
                SqlCommand cmd = GetCommand();
                // The command is reused for every plot, so the previous plot's parameters must be
                // cleared first.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @YearId holds the plot's harvest year, which the query excludes, so only other
                // years appear in the history.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@YearId", plot.PlotDescription.HarvestYearId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PreviousPlotId", plot.PlotDescription.PreviousPlotId.Value));

                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    // YearCode is saved before PlotHistory is replaced, because UpdateHistoryItem
                    // measures every item's offset from it.
                    int plotYearId = plot.PlotHistory.YearCode;

                    plot.PlotHistory = new PlotHistory();
                    plot.PlotHistory.YearCode = plotYearId;
                    plot.PlotHistory.PlotHistoryItems = new PlotHistoryItemCollection();

                    // Zero stands for no year seen yet, so the first row never triggers the
                    // marking below.
                    int currentYearCode = 0;
                    while (r.Read())
                    {
                        PlotHistoryItem item = ReadPlotHistoryItem(r, filter, unitConversions, plotUnitConversionValue);

                        // Si l'année a changé mais que ce n'est pas la première
                        if (currentYearCode != 0 && currentYearCode != item.YearCode)
                        {
                            // Parcourt tous les éléments de l'année précédente courante et les marquent en tant que dernier élément
                            PlotHistoryItem lastItem = plot.PlotHistory.PlotHistoryItems.LastOrDefault();
                            // Only the single item added last, the final one of the previous year
                            // in this newest-first order, is flagged. Example: for years 5, 5, 4,
                            // reading the first item of year 4 flags the second item of year 5.
                            if (lastItem != null)
                            {
                                lastItem.IsLastForYear = true;
                            }
                        }

                        currentYearCode = item.YearCode;

                        // Mets à jour les cultures N+1 à N+8
                        if (item.PVPlotKind == PVPlotKinds.Plot)
                        {
                            // Only Plot-kind items set crop ids. Within a year, a later Plot row
                            // overwrites an earlier one, so the last in kind and sowing-date order
                            // wins.
                            UpdateHistoryItem(plot, item);
                        }

                        plot.PlotHistory.PlotHistoryItems.Add(item);
                    }
                }
            }

            /// <summary>
            /// Maps one history row. The realized yield is filled only for Plot or Nursery items in
            /// converted mode. A non-negative realized yield is converted with its own unit, or
            /// with the objective unit if it has none. Otherwise a non-negative objective yield
            /// with a unit is used instead. In original mode, and in every other case, the realized
            /// yield and its unit stay null.
            /// </summary>
            private static PlotHistoryItem ReadPlotHistoryItem(SqlDataReader r, PlotFilter filter, Dictionary<Guid, decimal> unitConversions,
                                                                decimal plotUnitConversionValue)
            {
                PlotHistoryItem item = new PlotHistoryItem();

                item.PlotId = SqlQueryService.GetGuidFromDataReader(r, "Id");
                item.PlotName = SqlQueryService.GetStringFromDataReader(r, "PlotName");
                item.CropName = SqlQueryService.GetStringFromDataReader(r, "CropName");
                item.CropId = SqlQueryService.GetGuidFromDataReader(r, "CropId");
                item.YearCode = SqlQueryService.GetIntFromDataReader(r, "YearId");
                item.PVPlotKind = EnumHelperPV.EnumValueOf<PVPlotKinds>(SqlQueryService.GetIntFromDataReader(r, "PVPlotKindId").ToString(CultureInfo.InvariantCulture));

                item.PlotSurfaceUnitId = SqlQueryService.GetGuidFromDataReader(r, "SurfaceUnitId");

                // These values are read with non-nullable helpers and stored as nullables, so
                // their null handling comes from the helpers.
                decimal? realizedYield = SqlQueryService.GetDecimalFromDataReader(r, "RealizedYield");
                Guid? realizedYieldUnitId = SqlQueryService.GetGuidFromDataReader(r, "RealizedYieldUnitId");

                decimal? objectiveYield = SqlQueryService.GetDecimalFromDataReader(r, "ObjectiveYield");
                Guid? yieldUnitId = SqlQueryService.GetGuidFromDataReader(r, "YieldUnitId");

                item.RealizedYield = null;
                item.RealizedYieldUnitId = null;

                if (item.PVPlotKind == PVPlotKinds.Plot || item.PVPlotKind == PVPlotKinds.Nursery)
                {
                    if (filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                    {
                        if (realizedYield >= decimal.Zero)
                        {
                            if (!realizedYieldUnitId.IsNullOrEmpty())
                            {
                                item.RealizedYield = UnitHelper.ConvertFromReferenceUnit(realizedYieldUnitId.Value, realizedYield, unitConversions);
                                item.RealizedYieldUnitId = realizedYieldUnitId;
                            }
                            else if (!yieldUnitId.IsNullOrEmpty())
                            {
                                item.RealizedYield = UnitHelper.ConvertFromReferenceUnit(yieldUnitId.Value, realizedYield, unitConversions);
                                item.RealizedYieldUnitId = yieldUnitId;
                            }
                        }
                        else if (objectiveYield >= decimal.Zero && !yieldUnitId.IsNullOrEmpty())
                        {
                            // The objective yield stands in for the realized one and carries the
                            // objective unit as its realized unit.
                            item.RealizedYield = UnitHelper.ConvertFromReferenceUnit(yieldUnitId.Value, objectiveYield, unitConversions);
                            item.RealizedYieldUnitId = yieldUnitId;
                        }
                    }
                }

                decimal? surface = SqlQueryService.GetNullableDecimalFromDataReader(r, "Surface");
                // A surface is divided only when a non-zero conversion value exists. For example,
                // 25000 with a value of 10000 gives 2.5. In original-values mode the stored
                // surface is kept. Otherwise, when the value is zero or the surface is null, the
                // item surface is 0.
                if (surface.HasValue && (plotUnitConversionValue != decimal.Zero || filter.UnitConversionMode == UnitConversionMode.OriginalValues))
                {
                    // With a zero divisor, only original mode reaches this block, so converted
                    // mode never divides by zero here.
                    if (filter.UnitConversionMode == UnitConversionMode.ConvertedValues)
                    {
                        item.Surface = surface.Value / plotUnitConversionValue;
                    }
                    else if (filter.UnitConversionMode == UnitConversionMode.OriginalValues)
                    {
                        item.Surface = surface.Value;
                    }
                }
                else
                {
                    item.Surface = decimal.Zero;
                }

                return item;
            }

            /// <summary>
            /// Maps the year offset to a crop slot. Example: a plot with YearId 10 has YearCode 9,
            /// so an item from year 9 fills PreviousCropId, one from year 8 fills
            /// PenultimateCropId, and so on down to N8CropId at offset -7. Items with any other
            /// offset are ignored.
            /// </summary>
            private static void UpdateHistoryItem(Plot plot, PlotHistoryItem item)
            {
                switch (item.YearCode - plot.PlotHistory.YearCode)
                {
                    case 0:
                        plot.PlotHistory.PreviousCropId = item.CropId;
                        break;
                    case -1:
                        plot.PlotHistory.PenultimateCropId = item.CropId;
                        break;
                    case -2:
                        plot.PlotHistory.PrePenultimateCropId = item.CropId;
                        break;
                    case -3:
                        plot.PlotHistory.N4CropId = item.CropId;
                        break;
                    case -4:
                        plot.PlotHistory.N5CropId = item.CropId;
                        break;
                    case -5:
                        plot.PlotHistory.N6CropId = item.CropId;
                        break;
                    case -6:
                        plot.PlotHistory.N7CropId = item.CropId;
                        break;
                    case -7:
                        plot.PlotHistory.N8CropId = item.CropId;
                        break;
                }
            }

            private SqlCommand GetCommand()
            {
                if (_cmd != null)
                {
                    return _cmd;
                }

                string query = "WITH CTE_MainPlots(PreviousPlotId, MainPlotId, DomainId) \r\n" +
                                                "AS (\r\n" +
                                                        "SELECT  DISTINCT    PV.Plot.PreviousPlotId, \r\n" +
                                                                            "PV.Plot.MainPlotId,\r\n" +
                                                                            "PV.Plot.DomainId\r\n" +
                                                        "FROM PV.Plot \r\n" +
                                                        "WHERE PV.Plot.DomainId = @DomainId\r\n" +
                                                        "AND PV.Plot.Id = @PreviousPlotId\r\n" +
                                                    "UNION ALL\r\n" +
                                                        "SELECT  Plot_1.PreviousPlotId, \r\n" +
                                                                "Plot_1.MainPlotId,\r\n" +
                                                                "Plot_1.DomainId\r\n" +
                                                        "FROM PV.Plot AS Plot_1 \r\n" +
                                                        "INNER JOIN  CTE_MainPlots ON (CTE_MainPlots.PreviousPlotId = Plot_1.Id AND CTE_MainPlots.DomainId = Plot_1.DomainId)\r\n" +
                                                        "WHERE   Plot_1.DomainId = @DomainId\r\n" +
                                                    ")\r\n" +
                                                "SELECT  PV.Plot.Id, \r\n" +
                                                        "PV.Plot.Name AS PlotName, \r\n" +
                                                        "PV.HarvestYear.YearId,\r\n" +
                                                        "PV.Plot.PVPlotKindId,\r\n" +
                                                        "PV.Harvest.Id AS CropId,\r\n" +
                                                        "PV.Harvest.Name AS CropName,\r\n" +
                                                        "PV.Plot.Surface,\r\n" +
                                                        "PV.Plot.RealizedYield,\r\n" +
                                                        "PV.Plot.RealizedYieldUnitId,\r\n" +
                                                        "PV.Plot.ObjectiveYield,\r\n" +
                                                        "PV.Plot.YieldUnitId,\r\n" +
                                                        "PV.Plot.SurfaceUnitId\r\n" +
                                                "FROM PV.Plot  \r\n" +
                                                "INNER JOIN  PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)\r\n" +
                                                "LEFT OUTER JOIN  PV.Harvest ON (PV.Plot.CropId = PV.Harvest.Id AND PV.Plot.DomainId = PV.Harvest.DomainId) \r\n" +
                                                "WHERE PV.Plot.MainPlotId IN (SELECT MainPlotId FROM CTE_MainPlots) \r\n" +
                                                "AND PV.HarvestYear.Id <> @YearId\r\n" +
                                                "AND PV.Plot.DomainId = @DomainId\r\n" +
                                                "ORDER BY PV.HarvestYear.YearId DESC, PV.Plot.PVPlotKindId, PV.Plot.EstimatedSowingDate;";

                // Opened in this order: transaction scope, then local connection, then command;
                // all three live until Dispose releases them.
                _trnScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(_connect));
                _connectLocal = DalHelper.GetConnectLocal(_connect);
                _cmd = _connectLocal.CreateSqlCommand(query);

                return _cmd;
            }
        }

        #endregion
    }
}
