/*
 * Loads, counts and links plot records and builds a plot's crop history, all against the current
 * domain. Counting and loading go through a query builder or a PlotLoader inside a
 * DataAccessSession, which is completed only when the business result has no errors. Load chooses
 * a plain load or a sync load from the current sync context. Linked plots are plots that share a
 * MainPlotId with the given plots, and they feed a reload and a delete. The history query walks
 * back through the PreviousPlotId chain, and each row is converted to display units. An instance
 * lazily caches its function manager and unit conversion values, so those lookups run at most once
 * per instance while they succeed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Class qui définit les services de base sur les entités 'Plot'
    /// </summary>
    public partial class PlotDalService
    {
        #region Fields      
        /// <summary>
        /// Used to keep the manager during a dal methods call
        /// </summary>
        private FunctionManager _functionManager;
        /// <summary>
        /// Maps a unit id to its conversion factor for plot plant production, filled by
        /// InitUnitConversion only while still null and then kept for the life of this instance.
        /// </summary>
        private Dictionary<Guid, decimal> _unitConversions;

        /// <summary>
        /// Stays null until the hectare surface unit is found, so a failed lookup is repeated on
        /// the next call instead of being cached.
        /// </summary>
        private decimal? _plotUnitConversionValue;

        #endregion

        #region Propriétés

        /// <summary>
        /// Permet de déterminer la gestion de synchronisation que implémente cette classe
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Static, so every instance reports the same sync concept.
            get { return SyncConcept.Plot; }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Methode to init unitConversion cache
        /// </summary>
        private void InitUnitConversion(ConnectBase connect, BusinessResult br)
        {
            // Loads only once; a dictionary that is already assigned, even an empty one, is never
            // reloaded.
            if (_unitConversions == null)
                // Load unit convertion from database if not supplied
                _unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotPlantProduction, connect, br);
        }

        /// <summary>
        /// Methode to init unitConversion cache
        /// </summary>
        private decimal PlotUnitConversionValue(Connect connect, BusinessResult br)
        {
            if (!_plotUnitConversionValue.HasValue)
            {
                // Looks up the hectare unit for plot surfaces; its messages go into br2 and not
                // into the caller's result.
                Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.HA, connect, out BusinessResult br2);
                // Only a found unit caches its conversion value; a missing unit returns zero
                // uncached, so the lookup runs again on the next call.
                if (unit != null)
                    _plotUnitConversionValue = UnitHelperService.GetConvertionValue(unit.Id, connect, br);
                else
                    return decimal.Zero;
            }
            // Reached only after a value was cached, either now or on an earlier call.
            return _plotUnitConversionValue.Value;
        }

        /// <summary>
        /// Get FunctionManager referential, load it if not already done
        /// </summary>
        /// <param name="connect">Connection</param>
        /// <param name="br">Business result to fill with messages about servral errors during run</param>
        /// <returns>The loaded function manager</returns>
        public FunctionManager GetFunctionManager(Connect connect, BusinessResult br)
        {
            // Loaded on first use and then reused by every later Load on this instance.
            if (_functionManager == null)
                _functionManager = ComputeRightDalService.GetFunctions(connect, br, false);
            return _functionManager;
        }

        /// <summary>
        /// Set function manager
        /// </summary>
        /// <param name="value">Function manager</param>
        public void SetFunctionManager(FunctionManager value)
        {
            // A value set here replaces the cache; setting null makes the next GetFunctionManager
            // reload it from the database.
            _functionManager = value;
        }

        #endregion

        #region Sync methods

        /// <summary>
        /// Allow to produce a filter in sync mode
        /// </summary>
        /// <param name="qb">The query builder</param>
        /// <param name="filter">The filter in sync mode</param>
        public static void SetFilterSyncMapObject(PlotQueryBuilder qb, SyncFilter filter)
        {
            // Reset filter on plot
            PlotFilterHelper.ResetFilter(qb);
            // Toujours retourner les parcelles qui ont une geometrie
            qb.OnlyWithGeometry = true;
            // Si pas de perfos planches alors l'element perfo planches n'est pas chargé, et ne doit pas être envoyé sur le poste client
            if (!filter.LoadTrace)
                qb.Kinds &= ~PVPlotKinds.ProductionBoard;
            // Set the farm group ids to sync
            if (filter.HaveFarmGroups)
                qb.FarmGroupIds = filter.FarmGroupIds;
            else
                qb.FarmGroupIds = new List<Guid>();
            // Ids are assigned only when the sync filter carries some; otherwise qb.Ids keeps
            // whatever value the reset above left.
            if (filter.HaveIdsToLoad)
                qb.Ids = filter.IdsToLoad;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// To get the input threshold value that limits the loading of plots
        /// </summary>
        /// <returns></returns>
        public static int InputThreshold(ConnectBase connect, BusinessResult br)
        {
            // Threshold looked up for the Plot concept; LoadCyclePlotsLinked opts out of it
            // through RespectThreshold = false.
            return ThresholdService.GetInputThresholdValue(ThresholdConcept.Plot, connect, br);
        }

        /// <summary>
        /// count plot(s) with specific filter
        /// </summary>
        /// <param name="filter">Filter on plots</param>
        /// <param name="connect">Connection</param>
        /// <param name="br">Business result to fill with errors that occure during query execution</param>
        /// <returns>Number of plot(s) by specific filter</returns>
        public static int Count(PlotFilter filter, ConnectBase connect, BusinessResult br)
        {
            // Create query builder correspond to specific filter with query format
            PlotQueryBuilder qb = new PlotQueryBuilder();
            // Selects only the row count, so the same filter joins are reused without loading any
            // plot columns.
            qb.Fields.Set("COUNT(*)");
            // Applies the non-sync filter even when a sync context is active, unlike Load.
            PlotFilterHelper.SetFilterNoSync(qb, filter);
            // Builds qb.Query and its parameters, which must be done before the command is created
            // and CopyParams is called.
            qb.Build();

            // The session receives br, so database errors are recorded there instead of being
            // thrown to the caller.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
            {
                // Affect filter value on sql request
                qb.CopyParams(command.Parameters);
                // Takes .Value directly, so the scalar result is expected to be a non-null
                // integer.
                int count = command.ExecuteScalar().CommandResultAsInt.Value;
                // The session is completed only when no error was recorded; otherwise it is
                // disposed uncompleted.
                if (br.IsSuccess)
                    session.Complete();
                return count;
            }
        }

        /// <summary>
        /// Load plot(s)
        /// </summary>
        /// <param name="filter">Filter of data to load (WARNING: this method modify the filter instance)</param>
        /// <param name="infoLevels">The info levels to load</param>
        /// <param name="dst">The destination collection</param>
        /// <param name="connect">Connection object for the database connect</param>
        /// <param name="br">Business result to fill row business errors</param>
        public void Load(PlotFilter filter, PlotInfoLevels infoLevels, ICollection<Common.Parcels.Plot.Plot> dst, Connect connect, BusinessResult br)
        {
            // One session wraps the whole load, and the loader reads its connection from it.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                // load data with sql connection
                PlotLoader loader = new PlotLoader();
                // Cast to Connect because the loader and GetFunctionManager need the concrete
                // connection type.
                loader.Connect = session.Connection as Connect;
                loader.Br = br;
                // Reuses the cached function manager, so repeated loads on one instance query
                // rights only once.
                loader.FunctionManager = GetFunctionManager(session.Connection as Connect, br);

                // With no sync context, or a context in NoSynchro mode, the filter is applied as a
                // normal query and rows go straight into dst.
                if (SyncSqlQueryService.CurrentSyncContext == null || SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.NoSynchro)
                {
                    loader.LoadNoSync(filter, infoLevels, dst);
                }
                else
                {
                    // In sync mode the action decides whether full plots or only deleted ids are
                    // returned.
                    switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
                    {
                        // AddedOrUpdated and NoActionForEntities share the same path and yield
                        // fully loaded plots.
                        case SyncAction.AddedOrUpdated:
                        case SyncAction.NoActionForEntities:
                            foreach (Common.Parcels.Plot.Plot plot in loader.GetAddedUpdatedSync(filter, infoLevels))
                                dst.Add(plot);
                            break;

                        // Deleted plots come back as stub plots that carry only their Id, enough
                        // for the receiver to remove them.
                        case SyncAction.Deleted:
                            foreach (Guid id in loader.GetDeletedSync(filter.SyncFilter))
                                dst.Add(new Common.Parcels.Plot.Plot() { Id = id });
                            break;

                        // Any other sync action throws before the session can be completed.
                        default:
                            throw new NotSupportedException();
                    }
                }

                // Completes the session only on success, as Count does.
                if (br.IsSuccess)
                    session.Complete();
            }
        }
        #endregion

        #region ChartPlot
        /// <summary>
        /// Opens and closes its own connection for each call; a null result is replaced by a local
        /// one, so its errors are not returned to a caller who passed null.
        /// </summary>
        public PlotCollection LoadPlots(PlotFilter plotFilter, PlotInfoLevels infoLevels, BusinessResult businessResult)
        {
            PlotCollection plots = new PlotCollection();
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                // Load expects an open Connect, so the connection is opened before the call.
                connect.Open();
                // Load plot with filter
                Load(plotFilter, infoLevels, plots, connect, businessResult);
            }

            return plots;
        }
        #endregion

        #region Linked plot


        /// <summary>
        /// Returns (MainPlotId, PlotId) pairs for plots that share a main plot with any given plot
        /// and match the kind mask, leaving out the given plots themselves.
        /// </summary>
        internal static List<Tuple<Guid, Guid>> LoadLinkedPlotIds(IEnumerable<Guid> plotIds, PVPlotKinds plotKinds, Connect connect, BusinessResult businessResult)
        {
            // Validation du paramètre
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            if (businessResult == null)
                businessResult = new BusinessResult();

            // The subquery collects the main plot ids of the given plots; the outer query returns
            // every plot under those mains whose kind bit matches. Example: A and B both have main
            // M and the input is {A}; then (M, B) is returned when B's kind matches, and A is not.
            string sqlQuery = @"
SELECT PV.Plot.MainPlotId, PV.Plot.Id
FROM PV.Plot
WHERE PV.Plot.DomainId = @DomainId
AND PV.Plot.MainPlotId IN ( SELECT DISTINCT PV.Plot.MainPlotId
                            FROM PV.Plot
                            WHERE PV.Plot.DomainId = @DomainId
                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
AND ((PV.Plot.PVPlotKindId & @PVPlotKindId) != 0)
AND PV.Plot.Id NOT IN (SELECT Id FROM @PlotIds)";

            // Tuple resultat : item1 -> MainPlotId; item2 -> PlotId
            List<Tuple<Guid, Guid>> linkedPlotIds = new List<Tuple<Guid, Guid>>();

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The ids are sent as one table-valued parameter, so the query text does not grow
                // with the number of ids.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                // The kinds are passed as an int and tested with a bitwise AND, so a combined flag
                // value matches any of its bits.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)plotKinds));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid mainPlotId = SqlQueryService.GetGuidFromDataReader(reader, "MainPlotId");
                        Guid plotId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        linkedPlotIds.Add(Tuple.Create(mainPlotId, plotId));
                    }
                }
                // Completed without checking the business result, unlike Count and Load.
                session.Complete();
            }
            return linkedPlotIds;
        }


        /// <summary>
        /// Uses two connections in turn: one for the id lookup, then the one that LoadPlots opens
        /// for the reload.
        /// </summary>
        internal PlotCollection LoadCyclePlotsLinked(HashSet<Guid> loadedPlotIds, PlotInfoLevels infoLevels, BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();

            PlotCollection plots = new PlotCollection();
            HashSet<Guid> plotIds;
            using (Connect connect = new Connect())
            {
                connect.Open();

                // Keeps only the linked plot ids, and the HashSet drops duplicates; production
                // boards are excluded by the kind mask.
                plotIds = new HashSet<Guid>(LoadLinkedPlotIds(loadedPlotIds, PVPlotKinds.AllExceptProductionBoard, connect, businessResult).Select(item => item.Item2));
            }

            // Load plot with filter
            if (!EnumerableHelper.IsNullOrEmpty<Guid>(plotIds))
            {
                // RespectThreshold is false so every linked plot loads regardless of the plot
                // input threshold, at the Short loading level.
                PlotFilter plotFilter = new PlotFilter()
                {
                    LoadingLevel = LoadingLevel.Short,
                    Ids = plotIds,
                    RespectThreshold = false
                };

                // LoadPlots opens a fresh connection, because the one used above is already
                // disposed.
                plots = LoadPlots(plotFilter, infoLevels, businessResult);
            }
            return plots;
        }

        /// <summary>
        /// Deletes the plots linked to the given ids, leaving out the given plots themselves, and
        /// returns a new business result that holds any errors.
        /// </summary>
        public static BusinessResult DeleteLinkedPlot(HashSet<Guid> mainPlotId)
        {
            BusinessResult br = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();

                // Only the linked plot ids are kept; the main plot part of each pair is dropped.
                HashSet<Guid> plotIds = new HashSet<Guid>(LoadLinkedPlotIds(mainPlotId, PVPlotKinds.AllExceptProductionBoard, connect, br).Select(item => item.Item2));

                PlotFilter plotFilter = new PlotFilter();
                // Called with an empty filter, so the selection rests on the plot id set alone.
                DeletePlots(plotFilter, plotIds, DeleteKinds.Plot, connect, br);
            }

            // The caller reads success or failure from this result, since no exception from the
            // lookup path is surfaced here.
            return br;

        }
        #endregion


        #region History


        /// <summary>
        /// Charge l'historique des culutures d'une parcelle.
        /// </summary>
        /// <param name="plot">La plot sur qui l'on souhaite charger l'hisorique des cultures.</param>
        /// <param name="plotFilter">Le filter.</param>
        /// <param name="businessResult">the result</param>
        /// <returns></returns>
        public static PlotHistory LoadPlotHistory(Lanlavik.PV.Common.Parcels.Plot.Plot plot, FilterBase plotFilter, BusinessResult businessResult)
        {
            // Validation des paramètres
            ParameterHelper.CheckNullParameter(plot, "plot");

            // Si on ne connait pas sont parcelle préddecente, pas besoin de charger l'historique

            if (GuidHelper.IsNullOrEmpty(plot.PlotDescription.PreviousPlotId))
            {
                // With no previous plot, a fresh history that keeps only the year code is
                // returned, and plot.PlotHistory itself is left unchanged.
                PlotHistory historyEmpty = new PlotHistory()
                {
                    YearCode = plot.PlotHistory.YearCode
                };
                return historyEmpty;
            }

            // Checked after the early return, so the empty-history path never needs a result.
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();

                BusinessResult br;
                // Messages from the hectare unit lookup are merged into the caller's result.
                Unit plotUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.HA, connect, out br);
                // Merging keeps the lookup's messages visible to the caller through a single
                // result.
                businessResult.Merge(br);

                decimal plotUnitConversionValue = decimal.Zero;
                // The surface factor stays zero when the unit is missing or when the filter asks
                // for a mode other than ValueImplicitIn; a zero factor changes how
                // ReadPlotHistoryItem sets Surface.
                if (plotUnit != null && (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.ValueImplicitIn))
                    plotUnitConversionValue = UnitHelperService.GetConvertionValue(plotUnit.Id, connect, businessResult);

                Dictionary<Guid, decimal> yieldUnitConverterValues = new Dictionary<Guid, decimal>();
                // Yield conversions load only for a non-null filter in ValueImplicitIn mode,
                // whereas the surface factor above is also loaded for a null filter.
                if (plotFilter != null && plotFilter.UnitConversionMode == UnitConversionMode.ValueImplicitIn)
                    yieldUnitConverterValues = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotPlantProduction, connect, businessResult);

                // The recursive part starts at the previous plot and follows PreviousPlotId back
                // one plot per level, collecting each MainPlotId on the way. Example: previous
                // plot X points to Y, and Y has no predecessor; then the main plots of X and Y are
                // collected. The final select returns all plots under those mains outside the
                // current harvest year, newest year first.
                string sqlQuery = @"WITH CTE_MainPlots(PreviousPlotId, MainPlotId, DomainId) 
                                        AS (
                                            SELECT 
                                                PV.Plot.PreviousPlotId,
                                                PV.Plot.MainPlotId,
                                                PV.Plot.DomainId
                                            FROM PV.Plot 
                                            WHERE PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.Id = @PreviousPlotId
                                            
                                            UNION ALL

                                            SELECT
                                                Plot_1.PreviousPlotId, 
                                                Plot_1.MainPlotId,
                                                Plot_1.DomainId
                                            FROM PV.Plot AS Plot_1 
                                            INNER JOIN  CTE_MainPlots ON (CTE_MainPlots.PreviousPlotId = Plot_1.Id AND Plot_1.DomainId = CTE_MainPlots.DomainId)
                                            WHERE   Plot_1.DomainId = @DomainId
                                            )

                                        SELECT  PV.Plot.Id, 
                                                PV.Plot.Name AS PlotName, 
                                                PV.HarvestYear.YearId,
                                                PV.Plot.PVPlotKindId,
                                                PV.Harvest.Name AS CropName,
                                                PV.Harvest.Id AS CropId,
                                                PV.Plot.Surface,
                                                PV.Plot.RealizedYield,
                                                PV.Plot.RealizedYieldUnitId,
                                                PV.Plot.ObjectiveYield,
                                                PV.Plot.YieldUnitId,
                                                PV.Plot.SurfaceUnitId
                                        FROM    PV.Plot  
                                            INNER JOIN  PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                                            LEFT OUTER JOIN  PV.Harvest ON (PV.Plot.CropId = PV.Harvest.Id AND PV.Plot.DomainId = PV.Harvest.DomainId) 
                                        WHERE   PV.Plot.MainPlotId IN (SELECT MainPlotId FROM CTE_MainPlots) 
                                                AND PV.HarvestYear.Id <> @YearId
                                                AND PV.Plot.DomainId = @DomainId
                                        ORDER BY PV.HarvestYear.YearId DESC, PV.Plot.PVPlotKindId, PV.Plot.EstimatedSowingDate;";


                // Execution requete
                try
                {
                    // A raw SqlCommand is used instead of a DataAccessSession, so SQL errors are
                    // caught and analysed by hand below.
                    using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateCurrentUserIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@YearId", plot.PlotDescription.HarvestYearId));
                        // The empty case returned earlier, so the previous plot id holds a value
                        // here.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PreviousPlotId", plot.PlotDescription.PreviousPlotId.Value));

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // The history is replaced but keeps its year code, so crop ids from
                            // any earlier load are cleared before the new rows are read.
                            int initialYearCode = plot.PlotHistory.YearCode;
                            plot.PlotHistory = new PlotHistory();
                            plot.PlotHistory.YearCode = initialYearCode;
                            plot.PlotHistory.PlotHistoryItems = new PlotHistoryItemCollection();

                            // Zero marks "no row yet", so the first row never flags a previous
                            // item.
                            int previousYearCode = 0;
                            while (dataReader.Read())
                            {
                                PlotHistoryItem item = ReadPlotHistoryItem(dataReader, plotFilter, yieldUnitConverterValues, plotUnitConversionValue);

                                // When the year changes, the last kept item of the previous year
                                // is flagged. Example: rows for years 10, 10, 9 flag the second
                                // item for year 10. The final year read is never flagged, because
                                // no later change follows it.
                                if (previousYearCode != 0 && previousYearCode != item.YearCode)
                                {
                                    PlotHistoryItem lastItem = plot.PlotHistory.PlotHistoryItems.LastOrDefault();
                                    if (lastItem != null)
                                        lastItem.IsLastForYear = true;
                                }
                                previousYearCode = item.YearCode;

                                // Crop slots are filled before the kind filter below, from
                                // CultureCycle rows only.
                                CompletePlotHistoryWithCropIds(plot, item);

                                // Line and None rows feed the crop slots but are not listed in the
                                // history.
                                if (item.PVPlotKind != PVPlotKinds.Line && item.PVPlotKind != PVPlotKinds.None)
                                    plot.PlotHistory.PlotHistoryItems.Add(item);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // The handler records the SQL error against the plot in businessResult; null
                    // is returned, and plot.PlotHistory may already have been replaced.
                    var handler = new SqlDataExceptionHandlerPlot();
                    handler.Analyze(ex, plot, businessResult);
                    return null;
                }
            }
            return plot.PlotHistory;
        }

        /// <summary>
        /// Copies a CultureCycle row's crop into the slot for its distance from the history year.
        /// Example: year code 10 and a row for year 9 sets PenultimateCropId. Because rows come by
        /// year, then kind, then sowing date, a later row of the same year overwrites an earlier
        /// one.
        /// </summary>
        private static void CompletePlotHistoryWithCropIds(Lanlavik.PV.Common.Parcels.Plot.Plot plot, PlotHistoryItem item)
        {
            if (item.PVPlotKind != PVPlotKinds.CultureCycle)
                return;

            // Offset 0, the same year as the history year code, fills PreviousCropId.
            if (item.YearCode == plot.PlotHistory.YearCode)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.PreviousCropId = item.CropId.Value;
            }
            else if (item.YearCode == plot.PlotHistory.YearCode - 1)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.PenultimateCropId = item.CropId.Value;
            }
            else if (item.YearCode == plot.PlotHistory.YearCode - 2)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.PrePenultimateCropId = item.CropId.Value;
            }
            else if (item.YearCode == plot.PlotHistory.YearCode - 3)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.N4CropId = item.CropId.Value;
            }
            else if (item.YearCode == plot.PlotHistory.YearCode - 4)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.N5CropId = item.CropId.Value;
            }

            // A separate chain covers offsets 5 to 7; these cannot overlap with offsets 0 to 4, so
            // the split does not change the result.
            if (item.YearCode == plot.PlotHistory.YearCode - 5)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.N6CropId = item.CropId.Value;
            }
            else if (item.YearCode == plot.PlotHistory.YearCode - 6)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.N7CropId = item.CropId.Value;
            }
            else if (item.YearCode == plot.PlotHistory.YearCode - 7)
            {
                if (item.CropId.HasValue)
                    plot.PlotHistory.N8CropId = item.CropId.Value;
            }
        }

        /// <summary>
        /// Builds one history item from the current row, converting yield with the given dictionary
        /// and surface with the given factor.
        /// </summary>
        private static PlotHistoryItem ReadPlotHistoryItem(SqlDataReader dataReader, FilterBase plotFilter, Dictionary<Guid, decimal> yieldUnitConverterValues, decimal plotUnitConversionValue)
        {
            PlotHistoryItem item = new PlotHistoryItem();

            item.PlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
            item.PlotName = SqlQueryService.GetStringFromDataReader(dataReader, "PlotName");
            item.CropName = SqlQueryService.GetStringFromDataReader(dataReader, "CropName");
            item.YearCode = SqlQueryService.GetIntFromDataReader(dataReader, "YearId");
            item.CropId = SqlQueryService.GetGuidFromDataReader(dataReader, "CropId");
            // The kind id is read as an int and then parsed as an enum through its invariant
            // string form.
            item.PVPlotKind = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<PVPlotKinds>(SqlQueryService.GetIntFromDataReader(dataReader, "PVPlotKindId").ToString(CultureInfo.InvariantCulture));
            item.PlotSurfaceUnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "SurfaceUnitId");

            decimal? realizedYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RealizedYield");
            Guid? realizedYieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "RealizedYieldUnitId");
            decimal? objectiveYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYield");
            Guid? yieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "YieldUnitId");

            // A null realized yield fails the lifted comparison, so it falls through to the
            // objective yield. The realized branch also needs a unit id and at least one non-empty
            // unit, and it applies only to CultureCycle or HistoricCycle rows.
            if (realizedYield >= decimal.Zero && realizedYieldUnitId.HasValue && (!(GuidHelper.IsNullOrEmpty(realizedYieldUnitId) && GuidHelper.IsNullOrEmpty(yieldUnitId)))
                && (item.PVPlotKind == PVPlotKinds.CultureCycle || item.PVPlotKind == PVPlotKinds.HistoricCycle))
            {
                // A realized unit id that is present but empty falls back to the objective yield
                // unit. Example: a realized yield of 8 with an empty realized unit and yield unit
                // U is converted with U.
                if (!GuidHelper.IsNullOrEmpty(realizedYieldUnitId))
                {
                    item.RealizedYield = UnitHelper.ConvertFromReferenceUnit(realizedYieldUnitId.Value, realizedYield, yieldUnitConverterValues);
                    item.RealizedYieldUnitId = realizedYieldUnitId;
                }
                else
                {
                    // Test if GUID is null or empty to avoid cast exception if yieldUnitId is GUID null
                    if (!GuidHelper.IsNullOrEmpty(yieldUnitId))
                    {
                        item.RealizedYield = UnitHelper.ConvertFromReferenceUnit(yieldUnitId.Value, realizedYield, yieldUnitConverterValues);
                        item.RealizedYieldUnitId = yieldUnitId;
                    }
                }
            }
            else if (objectiveYield >= decimal.Zero && yieldUnitId.HasValue && !GuidHelper.IsNullOrEmpty(yieldUnitId) && (item.PVPlotKind == PVPlotKinds.CultureCycle || item.PVPlotKind == PVPlotKinds.HistoricCycle))
            {
                // The objective yield is stored in RealizedYield, so the history shows one yield
                // figure per row.
                item.RealizedYield = UnitHelper.ConvertFromReferenceUnit(yieldUnitId.Value, objectiveYield, yieldUnitConverterValues);
                item.RealizedYieldUnitId = yieldUnitId;
            }
            else
            {
                // Other plot kinds, and rows without a usable yield and unit, carry no yield.
                item.RealizedYield = null;
                item.RealizedYieldUnitId = null;
            }

            // The stored surface is divided by the factor; for example, a stored 25000 with a
            // factor of 10000 gives 2.5. A zero factor in implicit mode falls through to the last
            // branch and gives zero, and only mode None keeps the raw value.
            if (plotUnitConversionValue != decimal.Zero && (plotFilter == null || plotFilter.UnitConversionMode == UnitConversionMode.ValueImplicitIn))
                item.Surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "Surface") / plotUnitConversionValue;
            else if (plotFilter != null && plotFilter.UnitConversionMode == UnitConversionMode.None)
                item.Surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "Surface");
            else
                item.Surface = decimal.Zero;

            return item;
        }

        #endregion

        #region Map Functions
        
        /// <summary>Adds the plots and their map objects, with the planted grapes the adder generates by default.</summary>
        public static void AddPlots(IReadOnlyCollection<Lanlavik.PV.Common.Parcels.Plot.Plot> plots, IReadOnlyCollection<PVMapObject> mapObjects, Guid sheetId, UnitConversionMode convMode, ConnectBase connect, BusinessResult businessResult)
        {
            // Passes true, so planted grapes are generated by default.
            AddPlots(plots, mapObjects, sheetId, convMode, connect, businessResult, true);
        }

        public static void AddPlots(IReadOnlyCollection<Lanlavik.PV.Common.Parcels.Plot.Plot> plots, IReadOnlyCollection<PVMapObject> mapObjects, Guid sheetId, UnitConversionMode convMode, ConnectBase connect, BusinessResult businessResult, bool canAddPlantedGrapes)
        {
            // PlotAdder receives the connection, the result and the settings; Execute then adds
            // the plots and their map objects.
            var adder = new PlotAdder(connect, businessResult)
            {
                SheetId = sheetId,
                ConvMode = convMode,
                GeneratePlantedGrapes = canAddPlantedGrapes
            };
            adder.Execute(plots, mapObjects);
        }
        #endregion

        #region Planted Grape Functions

        /// <summary>
        /// Builds planted grape map objects for the plot map objects, stores them through
        /// PlantedGrapeDalService on the same connection and result, and returns them.
        /// </summary>
        public static List<PlantedGrapeMapObject> AddPlantedGrapes(IEnumerable<PlotMapObject> plotMapObjects, Connect connect, BusinessResult businessResult)
        {
            List<PlantedGrapeMapObject> createdPlantedGrapes = GetPlantedGrapeMapObjects(plotMapObjects, connect, businessResult);

            PlantedGrapeDalService service = new PlantedGrapeDalService()
            {
                Connect = connect,
                Br = businessResult
            };
            // Saves the same list instances that are returned to the caller.
            service.Add(createdPlantedGrapes);
            return createdPlantedGrapes;
        }        
        #endregion
    }
}
