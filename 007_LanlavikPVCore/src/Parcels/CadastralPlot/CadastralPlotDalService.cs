/*
 * Reads and writes cadastral plots in the PV.CadastralPlot table, together with their lease
 * contract rows in PV.ArendasContractData and, outside synchronization, the map objects that draw
 * them. Add and update open their own connection inside a new transaction scope, load the
 * plot-kind surface unit first, write map objects and contract data, and run one parameterized
 * command per plot; the scope is completed only when no violations were collected, so any failure
 * rolls every write back. Loading builds a query through CadastralPlotQueryBuilder from the WHERE
 * and FROM fragments given here, converts surfaces back from the reference unit and can cap the
 * row count. Synchronization mode skips map object handling and uses a separate filter path. Every
 * write command is tagged with the Parcel sync concept so the sync layer can track changes.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    using CadastralPlot = Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot;

    /// <summary>
    /// Data-access service for cadastral plots; besides the instance methods of
    /// ICadastralPlotDalService it offers static helpers for loading and query fragments that other
    /// services can call without an instance.
    /// </summary>
    public class CadastralPlotDalService : ICadastralPlotDalService
    {
        /// <summary>
        /// Sync concept passed to SyncSqlQueryService.UseContextInQuery on every insert, update and
        /// delete here, so all plot writes are recorded under the Parcel concept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.Parcel; }
        }

        /// <summary>
        /// Fills the query builder from a sync filter; it first clears any ids, farm groups, map
        /// objects and geometry already set, so a reused builder carries nothing over from an
        /// earlier query.
        /// </summary>
        public static void SetFilter(CadastralPlotQueryBuilder qb, SyncFilter filter)
        {
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.MapObjectIds = null;

            qb.GeometryFilter = GeometryFilter.None;

            // Without farm groups the builder gets an empty list rather than null, so the farm
            // group condition stays set but matches nothing instead of being dropped.
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else
            {
                qb.FarmGroupIds = new List<Guid>();
            }

            // Ids are set only when the sync filter has ids to load; otherwise they stay null from
            // the reset above and no id restriction applies.
            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        /// <summary>
        /// Inserts new plots and their contract data in one new transaction and returns the
        /// collected violations; an empty plot list returns an empty result without opening a
        /// connection. Outside synchronization the map objects are required and are saved to the
        /// given sheet first.
        /// </summary>
        public BusinessResult AddCadastralPlots(FilterBase filter, IList<CadastralPlot> cadastralPlots,
            List<PVMapObject> mapObjects, Guid sheetId)
        {
            ParameterHelper.CheckNullParameter(cadastralPlots, "cadastralPlots");
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Map objects are only needed when they will be written, which never happens in
            // synchronization mode, so the null check is skipped there.
            if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
            {
                ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");
            }

            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            BusinessResult result = new BusinessResult();

            if (cadastralPlots.Any())
            {
                // RequiresNew gives this call its own transaction even inside a caller's scope;
                // the connection is opened inside the scope so every command below enlists in it
                // and rolls back together if Complete is never reached.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
                {
                    connectLocal.Open();

                    // The plot-kind unit is needed to convert each Surface to the reference unit
                    // before storing; if it cannot be loaded nothing is written.
                    var unit = GetUnit(connectLocal, PlotKindSurfaceUnitType.PlotKindUnit);
                    result.Merge(unit);

                    if (result.HasViolations())
                    {
                        return result;
                    }

                    Lanlavik.PV.Common.List.Unit.Unit plotKindUnit = unit.Value;

                    // Map objects are written before the plots, and SetObjectBusinessKind inside
                    // that call also sets their business kind; a violation there stops here and
                    // the disposed scope rolls the map object writes back.
                    if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                    {
                        result.Merge(AddCadastralPlotMap(cadastralPlots, mapObjects, sheetId, connectLocal));

                        if (result.HasViolations())
                        {
                            return result;
                        }
                    }

                    // The VALUES list has no column list, so it depends on the column order of
                    // PV.CadastralPlot; a column added, removed or reordered in the table must be
                    // matched here, and the update below names its columns instead.
                    string query =
                        @"INSERT INTO PV.CadastralPlot VALUES
                                                       (@Id,
                                                       @PVCadastralPlotKindId, 
                                                       @StartingHarvestYearId, 
                                                       @CityId, 
                                                       @DomainId, 
                                                       @MapObjectId, 
                                                       @EndingHarvestYearId, 
                                                       @FarmingKindId, 
                                                       @OwnerId, 
                                                       @FarmId, 
                                                       @Locality,
                                                       @Section,
                                                       @PlanNumber, 
                                                       @Enclosure, 
                                                       @Surface, 
                                                       @LeaseDuration, 
                                                       @EndLeaseDate, 
                                                       @Annex, 
                                                       @Zone, 
                                                       @Eligible, 
                                                       @Usage,
                                                       @CadastralOrder,
                                                       @TaxSubsystem,
                                                       @Comment,
                                                       @DGCCode,
                                                       @EndDate,
                                                       @DGCBeginDate)";

                    foreach (CadastralPlot item in cadastralPlots)
                    {
                        // Null entries in the list are skipped silently rather than reported.
                        if (item != null)
                        {
                            try
                            {
                                // A fresh command is created for each plot, so the parameter list
                                // starts empty each time.
                                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();

                                    // DomainId is not a plot property; it comes from the current
                                    // domain so each row is stored under the caller's domain.
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Annex", item.Annex));
                                    // CityId is held as a string on the entity and parsed here; a
                                    // value that is not a valid Guid throws a FormatException,
                                    // which the SqlException handler below does not catch.
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CityId", new Guid(item.CityId)));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Eligible", item.Eligible));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@Enclosure", item.Enclosure));
                                    // An empty harvest year id is sent as null so the plot has no
                                    // start or end bound; the loading WHERE clause treats a
                                    // missing bound as open-ended.
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@EndingHarvestYearId",
                                        !item.EndingHarvestYearId.IsNullOrEmpty() ? item.EndingHarvestYearId : null));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndLeaseDate", item.EndLeaseDate));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", item.FarmId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FarmingKindId", (int?)item.FarmingKindId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LeaseDuration", item.LeaseDuration));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Locality", item.Locality));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OwnerId", item.OwnerId));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlanNumber", item.PlanNumber));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Section", item.Section));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@StartingHarvestYearId",
                                        !item.StartingHarvestYearId.IsNullOrEmpty() ? item.StartingHarvestYearId : null));
                                    // Surface is stored in the reference unit; LoadCadastralPlots
                                    // converts it back with the same plot-kind unit, so both sides
                                    // must use the same unit type.
                                    command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", UnitHelper.ConvertToReferenceUnit(
                                        plotKindUnit, item.Surface)));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Usage", item.Usage));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Zone", item.Zone));

                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVCadastralPlotKindId", (int?)item.PVCadastralPlotKind));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", item.MapObjectId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CadastralOrder", (int?)item.Order));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@TaxSubsystem", item.TaxSubsystem));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", item.Comment));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@DGCCode", item.DGCCode));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndDate", item.EndDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@DGCBeginDate", item.DGCBeginDate));
                                    // Attaches the current sync context to the command under the
                                    // Parcel concept before it runs.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The handler turns the SQL error into violations attached to this
                                // plot, and the loop stops at the first failure, so later plots
                                // are not attempted and the transaction is not completed.
                                SqlDataExceptionHandlerCadastralPlot handler = new SqlDataExceptionHandlerCadastralPlot();
                                handler.Analyze(ex, item, result);
                                break;
                            }
                        }
                    }

                    if (result.HasViolations())
                    {
                        return result;
                    }

                    // Contract rows are inserted only for plots that carry a contract number;
                    // plots without one get no row in PV.ArendasContractData.
                    result.Merge(AddArendasContractDatas(
                        cadastralPlots.Where(item => item.ArendasContractNumber.IsNotNullOrEmpty()),
                        connectLocal));

                    // Only a result with no violations commits; otherwise disposing the scope
                    // rolls back map objects, plots and contract rows together.
                    if (!result.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets ObjectBusinessKindId on each map object linked to a plot, choosing the pasture kind
        /// for stock farming plots and the crops kind for every other kind, both on the parcel plan
        /// sheet kind. It changes the caller's PVMapObject instances, so it must run before those
        /// objects are saved.
        /// </summary>
        private static BusinessResult SetObjectBusinessKind(IList<CadastralPlot> plots,
            List<PVMapObject> mapObjects, Progiciel.Data.Connect connect)
        {
            BusinessResult result = new BusinessResult();

            // Indexing by Id makes each plot lookup a dictionary hit; two map objects with the
            // same Id make ToDictionary throw.
            Dictionary<Guid, PVMapObject> mapObjectsList = mapObjects.ToDictionary(mapObject => mapObject.Id);

            foreach (CadastralPlot plot in plots)
            {
                // Plots without a map object, or whose map object is not in the given list, are
                // left alone; only objects being added or modified can be changed.
                if (!plot.MapObjectId.IsNullOrEmpty())
                {
                    if (mapObjectsList.ContainsKey(plot.MapObjectId))
                    {
                        // Example: a plot of kind StockFarmingPlot linked to map object M sets M's
                        // business kind to the one found for PastureObject on a ParcelPlan sheet;
                        // a SowingCropsPlot plot uses CropsObject instead.
                        mapObjectsList[plot.MapObjectId].ObjectBusinessKindId =
                                MapObjectDalService.GetObjectBusinessKindId(plot.PVCadastralPlotKind == PVCadastralPlotKind.StockFarmingPlot ?
                                    ObjectKind.PastureObject : ObjectKind.CropsObject, SheetBusinessKindKind.ParcelPlan, connect, result);
                        // GetObjectBusinessKindId records its failures in result, and the first
                        // one stops the loop, leaving any later map objects unchanged.
                        if (result.HasViolations())
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads plots matching the filter into a new collection, using the caller's connection
        /// through a DataAccessSession whose handler turns SQL errors into violations in br. It
        /// returns null when a row cap is exceeded outside synchronization, so callers must check
        /// for null as well as for violations.
        /// </summary>
        public static CadastralPlotCollection LoadCadastralPlots(CadastralPlotFilter filter, ConnectBase conn, BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            // The sync action decides below how much of each row is read; for a delete only the Id
            // is needed.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (DataAccessSession<SqlDataExceptionHandlerCadastralPlot> session =
                    new DataAccessSession<SqlDataExceptionHandlerCadastralPlot>(conn, br))
            {
                CadastralPlotQueryBuilder qb = new CadastralPlotQueryBuilder();

                // Synchronization filters use SetFilter above; all other filters go through
                // CadastralPlotFilterHelper.
                if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                {
                    SetFilter(qb, filter.SyncFilter);
                }
                else
                {
                    CadastralPlotFilterHelper.SetFilter(qb, filter, null);
                }

                // The WHERE and FROM fragments in GetWhereQueryForLoading and
                // GetFromQueryForLoading begin with @WHERE and @FROM, matching this prefix.
                qb.KeywordsPrefix = "@";

                // Columns from StartingHarvestYear, EndingHarvestYear and PV.MapObject come from
                // the joins in GetFromQueryForLoading; a field added here needs its table
                // reachable in the FROM part.
                qb.Fields.Set(
                    "PV.CadastralPlot.Id",
                    "PV.CadastralPlot.MapObjectId",
                    "PV.CadastralPlot.Locality",
                    "PV.CadastralPlot.Section",
                    "PV.CadastralPlot.PlanNumber",
                    "PV.CadastralPlot.Enclosure",
                    "PV.CadastralPlot.Surface",
                    "PV.CadastralPlot.LeaseDuration",
                    "PV.CadastralPlot.EndLeaseDate",
                    "PV.CadastralPlot.Annex",
                    "PV.CadastralPlot.Zone",
                    "PV.CadastralPlot.Eligible",
                    "PV.CadastralPlot.Usage",
                    "PV.CadastralPlot.CityId",
                    "PV.CadastralPlot.OwnerId",
                    "PV.CadastralPlot.FarmId",
                    "PV.CadastralPlot.StartingHarvestYearId",
                    "PV.CadastralPlot.EndingHarvestYearId",
                    "PV.CadastralPlot.FarmingKindId",
                    "PV.CadastralPlot.PVCadastralPlotKindId",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV.CadastralPlot.CadastralOrder",
                    "PV.CadastralPlot.TaxSubsystem",
                    "StartingHarvestYear.YearId",
                    "EndingHarvestYear.YearId",
                    "PV.CadastralPlot.Comment",
                    "PV.ArendasContractData.ContractNumber",
                    "PV.ArendasContractData.ContractUrl",
                    "PV.CadastralPlot.CDGCode",
                    "PV.CadastralPlot.EndDate",
                    "PV.CadastralPlot.DGCBeginDate");
                qb.Build();

                CadastralPlotCollection cadastralPlots = new CadastralPlotCollection();

                // The unit is read on the session's connection; if it fails the empty collection
                // is returned, and the session is still completed so the caller's connection is
                // left usable.
                var unit = GetUnit(session.Connection, PlotKindSurfaceUnitType.PlotKindUnit);
                br.Merge(unit);

                if (br.HasViolations())
                {
                    session.Complete();

                    return cadastralPlots;
                }

                Lanlavik.PV.Common.List.Unit.Unit plotKindUnit = unit.Value;

                // A threshold of zero means no cap; it is read only when the filter asks for the
                // threshold to be respected.
                int threshold = 0;

                if (filter.RespectThreshold)
                {
                    threshold = ThresholdService.GetThresholdValue(ThresholdConcept.PlotKind, session.Connection, br);

                    if (br.HasViolations())
                    {
                        session.Complete();

                        return cadastralPlots;
                    }
                }

                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    SqlQueryService.CopyParameters(qb.Params, command);
                    // CompleteQuery receives the table, key column and threshold, and runs before
                    // any row is read.
                    SqlQueryService.CompleteQuery(command, "PV.CadastralPlot", "Id", threshold);

                    using (DataAccessReaderResult drr = command.ExecuteReader())
                    {
                        while (drr.Read())
                        {
                            // Synchronization mode keeps every row; otherwise a row is kept while
                            // no cap applies or while the rows collected so far do not exceed the
                            // threshold.
                            if ((filter.FilterInfoLevels != FilterInfoLevels.Synchronization &&
                                (!filter.RespectThreshold || cadastralPlots.Count <= threshold)) ||
                                filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                            {
                                CadastralPlot cadastralPlot = new CadastralPlot();

                                cadastralPlot.Id = SqlQueryService.GetGuidFromDataReader(drr, "Id");

                                // For a sync delete only the Id is filled, since the receiver only
                                // needs to know which plot to remove; every other field keeps its
                                // default.
                                if (syncAction != SyncAction.Delete)
                                {
                                    cadastralPlot.Annex = SqlQueryService.GetStringFromDataReader(drr, "Annex");
                                    // CityId is turned into a string to match the entity, the
                                    // reverse of the Guid parse done on insert and update.
                                    cadastralPlot.CityId = SqlQueryService.GetGuidFromDataReader(drr, "CityId").ToString();
                                    cadastralPlot.Eligible = SqlQueryService.GetStringFromDataReader(drr, "Eligible");
                                    cadastralPlot.Enclosure = SqlQueryService.GetNullableIntFromDataReader(drr, "Enclosure");
                                    cadastralPlot.EndingHarvestYearId = SqlQueryService.GetGuidFromDataReader(drr, "EndingHarvestYearId");
                                    cadastralPlot.EndLeaseDate = SqlQueryService.GetNullableDateFromDataReader(drr, "EndLeaseDate", DateTimeKind.Unspecified);
                                    cadastralPlot.FarmId = SqlQueryService.GetGuidFromDataReader(drr, "FarmId");
                                    cadastralPlot.FarmingKindId = (FarmingKind?)SqlQueryService.GetNullableIntFromDataReader(drr, "FarmingKindId");
                                    cadastralPlot.LeaseDuration = SqlQueryService.GetNullableIntFromDataReader(drr, "LeaseDuration");
                                    cadastralPlot.Locality = SqlQueryService.GetStringFromDataReader(drr, "Locality");
                                    cadastralPlot.OwnerId = SqlQueryService.GetNullableGuidFromDataReader(drr, "OwnerId");
                                    cadastralPlot.PlanNumber = SqlQueryService.GetStringFromDataReader(drr, "PlanNumber");
                                    cadastralPlot.Section = SqlQueryService.GetStringFromDataReader(drr, "Section");
                                    cadastralPlot.StartingHarvestYearId = SqlQueryService.GetGuidFromDataReader(drr, "StartingHarvestYearId");

                                    cadastralPlot.MapObjectId = SqlQueryService.GetGuidFromDataReader(drr, "MapObjectId");

                                    cadastralPlot.Usage = SqlQueryService.GetStringFromDataReader(drr, "Usage");
                                    cadastralPlot.Zone = SqlQueryService.GetStringFromDataReader(drr, "Zone");
                                    cadastralPlot.PVCadastralPlotKind = (PVCadastralPlotKind)SqlQueryService.GetIntFromDataReader(drr, "PVCadastralPlotKindId");

                                    // Surface goes back from the reference unit to the plot-kind
                                    // unit, the reverse of the conversion on write.
                                    cadastralPlot.Surface = UnitHelper.ConvertFromReferenceUnit(
                                        plotKindUnit, SqlQueryService.GetDecimalFromDataReader(drr, "Surface")).Value;
                                    // MapSurface comes from the joined map object as a double, is
                                    // cast to a nullable decimal, and stays null when the plot has
                                    // no map object.
                                    decimal? mapSurface = (decimal?)SqlQueryService.GetNullableDoubleFromDataReader(drr, "MapSurface");
                                    cadastralPlot.MapSurface = UnitHelper.ConvertFromReferenceUnit(plotKindUnit, mapSurface);
                                    cadastralPlot.Order = SqlQueryService.GetNullableIntFromDataReader(drr, "CadastralOrder");
                                    cadastralPlot.TaxSubsystem = SqlQueryService.GetStringFromDataReader(drr, "TaxSubsystem");
                                    cadastralPlot.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(drr, "ObjectBusinessKindId");
                                    cadastralPlot.Comment = SqlQueryService.GetStringFromDataReader(drr, "Comment");

                                    cadastralPlot.ArendasContractNumber = SqlQueryService.GetStringFromDataReader(drr, "ContractNumber");
                                    cadastralPlot.ArendasContractUrl = SqlQueryService.GetStringFromDataReader(drr, "ContractUrl");

                                    cadastralPlot.DGCCode = SqlQueryService.GetStringFromDataReader(drr, "CDGCode");
                                    cadastralPlot.EndDate = SqlQueryService.GetNullableDateFromDataReader(drr, "EndDate", DateTimeKind.Unspecified);
                                    cadastralPlot.DGCBeginDate = SqlQueryService.GetNullableDateFromDataReader(drr, "DGCBeginDate", DateTimeKind.Unspecified);
                                }

                                cadastralPlots.Add(cadastralPlot);
                            }
                            else if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                            {
                                cadastralPlots = null;
                                br.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Violation);
                                break;
                            }
                        }

                        // In synchronization mode the Id of the last loaded plot is saved with the
                        // threshold, after the reader loop has finished.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                        {
                            SyncSqlQueryService.SaveLastEntityId(cadastralPlots, item => item.Id, threshold);
                        }
                    }
                }
                // The session is completed on the normal path too, after the reader and command
                // have been disposed.
                session.Complete();

                return cadastralPlots;
            }
        }

        /// <summary>
        /// Wraps LoadUnitService.LoadPlotKindSurfaceUnit in a typed result, merging its violations;
        /// Value is set even when violations were found, so callers check HasViolations before
        /// using it, as every caller here does.
        /// </summary>
        public static BusinessResult<Lanlavik.PV.Common.List.Unit.Unit> GetUnit(ConnectBase connect, PlotKindSurfaceUnitType unitType)
        {
            BusinessResult<Lanlavik.PV.Common.List.Unit.Unit> result = new BusinessResult<Lanlavik.PV.Common.List.Unit.Unit>();
            BusinessResult br;
            Lanlavik.PV.Common.List.Unit.Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(unitType, connect, out br);
            result.Merge(br);
            result.Value = unit;
            return result;
        }

        /// <summary>
        /// Builds the WHERE fragment for loading, always limited to the current domain. Selected-id
        /// and browse-map loading look only at ids, synchronization filters by farm group and ids,
        /// and every other case filters by harvest year, farm and the optional filter fields.
        /// </summary>
        public static string GetWhereQueryForLoading(LoadingLevel loadingLevel, CadastralPlotFilter filter)
        {
            string sqlQuery = "   @WHERE PV.CadastralPlot.DomainId = @DomainId ";

            // These two levels filter only on the @Ids table and return at once, so the filter's
            // farm, harvest year and kind conditions are ignored.
            if (loadingLevel == LoadingLevel.LoadSelected || loadingLevel == LoadingLevel.SynchronizationBrowseMap)
            {
                sqlQuery += " AND PV.CadastralPlot.Id IN  (SELECT Id FROM @Ids)";

                return sqlQuery;
            }

            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
            {
                // Plots are kept when their farm belongs to one of the given farm groups within
                // the same domain.
                if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    sqlQuery += @" AND PV.CadastralPlot.FarmId IN (   SELECT FarmId 
                                                                    FROM PV.Farm 
                                                                    WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                    AND PV.Farm.DomainId = @DomainId)";
                }

                if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                {
                    sqlQuery += " AND PV.CadastralPlot.Id IN (SELECT Id FROM @CadastralPlotIds)";
                }
            }
            else
            {
                // A plot is active in the selected harvest year when that year falls between its
                // start and end years, when it is on or after a start with no end, on or before an
                // end with no start, or when neither bound is set. Example: a plot starting in
                // year 2020 with no end matches 2022 through the second branch but not 2019.
                sqlQuery += @"   AND (
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) 
                                            BETWEEN StartingHarvestYear.YearId AND EndingHarvestYear.YearId
                                        OR 
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) >= StartingHarvestYear.YearId 
                                            AND EndingHarvestYear.YearId IS NULL
                                        OR 
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) <= EndingHarvestYear.YearId 
                                            AND StartingHarvestYear.YearId IS NULL
                                        OR (PV.CadastralPlot.StartingHarvestYearId IS NULL 
                                                AND PV.CadastralPlot.EndingHarvestYearId IS NULL)
                                    )";

                // When the filter has no farm ids only plots with no farm match, not all plots.
                if (filter != null && filter.DefaultFilterSettings != null &&
                    filter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
                {
                    sqlQuery += " AND PV.CadastralPlot.FarmId IN (SELECT Id FROM @FarmIds)";
                }
                else
                {
                    sqlQuery += " AND PV.CadastralPlot.FarmId IS NULL";
                }

                // A null filter stops here, after the domain, harvest year and farm conditions
                // have been added.
                if (filter == null)
                {
                    return sqlQuery;
                }

                if (filter.CityIds.IsNotNullOrEmpty())
                {
                    sqlQuery += " AND PV.CadastralPlot.CityId IN (SELECT Id FROM @CityIds)";
                }

                if (filter.OwnerIds.IsNotNullOrEmpty())
                {
                    sqlQuery += " AND PV.CadastralPlot.OwnerId IN (SELECT Id FROM @OwnerIds)";
                }

                if (filter.FarmingKinds.IsNotNullOrEmpty())
                {
                    sqlQuery += " AND PV.CadastralPlot.FarmingKindId IN (SELECT Id FROM @FarmingKindIds)";
                }

                // Each area condition from AreaFilterQueryHelper on the Surface column is added
                // with its own AND, so all of them must hold.
                if (filter.Area != null)
                {
                    sqlQuery += string.Concat(AreaFilterQueryHelper.Conditions(filter.Area, "PV.CadastralPlot.Surface")
                                    .Select(str => " AND " + str).ToArray());
                }

                // PVCadastralPlotKinds is a flags value; zero means no kind filter. The
                // placeholder in the fragment is replaced by a literal comma list rather than sent
                // as a SQL parameter.
                if (filter.PVCadastralPlotKinds > 0)
                {
                    sqlQuery += " AND PV.CadastralPlot.PVCadastralPlotKindId IN (@PVCadastralPlotKindIds) ";

                    sqlQuery = AddPVCadastralPlotKindsParameter(filter, sqlQuery);
                }
            }

            return sqlQuery;
        }

        public static string AddPVCadastralPlotKindsParameter(CadastralPlotFilter filter, string text)
        {
            StringBuilder sb = new StringBuilder();

            if ((filter.PVCadastralPlotKinds & PVCadastralPlotKind.StockFarmingPlot) == PVCadastralPlotKind.StockFarmingPlot)
            {
                sb.Append(EnumHelperPV.StringValueOf(PVCadastralPlotKind.StockFarmingPlot));
            }

            if ((filter.PVCadastralPlotKinds & PVCadastralPlotKind.SowingCropsPlot) == PVCadastralPlotKind.SowingCropsPlot)
            {
                // A comma is added only when the stock farming value is already there, so the list
                // never starts with a comma.
                if (sb.Length > 0)
                {
                    sb.Append("," + EnumHelperPV.StringValueOf(PVCadastralPlotKind.SowingCropsPlot));
                }
                else
                {
                    sb.Append(EnumHelperPV.StringValueOf(PVCadastralPlotKind.SowingCropsPlot));
                }
            }

            return text.Replace("@PVCadastralPlotKindIds", sb.ToString());
        }

        /// <summary>
        /// FROM fragment for loading: both harvest year joins are outer, so plots with no start or
        /// end year are still returned with null year columns, and the map object join also matches
        /// on DomainId so a map object of another domain is never joined.
        /// </summary>
        public static string GetFromQueryForLoading()
        {
            return @"   @FROM PV.CadastralPlot 
                                    LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON (StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId)
                                    LEFT OUTER JOIN  PV.HarvestYear AS EndingHarvestYear ON (EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId)
                                    LEFT OUTER JOIN PV.MapObject ON (PV.MapObject.Id = PV.CadastralPlot.MapObjectId
                                    AND PV.MapObject.DomainId = PV.CadastralPlot.DomainId) ";
        }

        /// <summary>
        /// Updates existing plots in a new transaction: map objects first outside synchronization,
        /// then contract data, then one UPDATE per plot; the scope commits only when no violations
        /// were collected. An empty collection returns an empty result without opening a
        /// connection.
        /// </summary>
        public BusinessResult UpdateCadastralPlots(FilterBase filter, CadastralPlotCollection cadastralPlots,
            List<PVMapObject> modifiedMapObjects, Guid sheetId)
        {
            ParameterHelper.CheckNullParameter(cadastralPlots, "cadastralPlots");
            ParameterHelper.CheckNullParameter(filter, "filter");

            if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
            {
                ParameterHelper.CheckNullParameter(modifiedMapObjects, "modifiedMapObjects");
            }

            BusinessResult result = new BusinessResult();

            if (cadastralPlots.Any())
            {
                // As for inserts, RequiresNew gives this call its own transaction and the
                // connection opened inside it enlists, so the map object, contract and plot writes
                // commit or roll back together.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
                {
                    connectLocal.Open();

                    var unit = GetUnit(connectLocal, PlotKindSurfaceUnitType.PlotKindUnit);
                    result.Merge(unit);

                    if (result.HasViolations())
                    {
                        return result;
                    }

                    Lanlavik.PV.Common.List.Unit.Unit plotKindUnit = unit.Value;

                    // The update names each column, so it does not depend on table column order;
                    // the entity's DGCCode is written to the CDGCode column, the same column the
                    // loader reads.
                    string query = @"UPDATE PV.CadastralPlot
                                                   SET 
                                                       PVCadastralPlotKindId = @PVCadastralPlotKindId
                                                      ,StartingHarvestYearId = @StartingHarvestYearId
                                                      ,CityId = @CityId
                                                      ,DomainId = @DomainId
                                                      ,MapObjectId = @MapObjectId
                                                      ,EndingHarvestYearId = @EndingHarvestYearId
                                                      ,FarmingKindId = @FarmingKindId
                                                      ,OwnerId = @OwnerId
                                                      ,FarmId = @FarmId
                                                      ,Locality = @Locality
                                                      ,Section = @Section
                                                      ,PlanNumber = @PlanNumber
                                                      ,Enclosure = @Enclosure
                                                      ,Surface = @Surface
                                                      ,LeaseDuration = @LeaseDuration
                                                      ,EndLeaseDate = @EndLeaseDate
                                                      ,Annex = @Annex
                                                      ,Zone = @Zone
                                                      ,Eligible = @Eligible
                                                      ,Usage = @Usage
                                                      ,CadastralOrder = @CadastralOrder
                                                      ,TaxSubsystem = @TaxSubsystem
                                                      ,Comment = @Comment
                                                      ,CDGCode = @DGCCode
                                                      ,EndDate = @EndDate
                                                      ,DGCBeginDate = @DGCBeginDate
                                                 WHERE PV.CadastralPlot.DomainId = @DomainId 
                                                    AND PV.CadastralPlot.Id = @Id;";

                    if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                    {
                        // Map objects and their business kinds are written before the plots; if
                        // that fails nothing else runs and the scope is not completed.
                        result.Merge(UpdateCadastralPlotMap(cadastralPlots, modifiedMapObjects, sheetId, connectLocal));

                        if (!result.IsSuccess)
                        {
                            return result;
                        }
                    }

                    // Contract data is brought in line with the plots before the plot rows are
                    // updated: rows are removed for plots with no contract number and merged for
                    // the rest.
                    result.Merge(UpdateArendasContractDatas(cadastralPlots, connectLocal));

                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    foreach (CadastralPlot item in cadastralPlots)
                    {
                        if (item != null)
                        {
                            try
                            {
                                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();

                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", item.MapObjectId));

                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Annex", item.Annex));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVCadastralPlotKindId", (int?)item.PVCadastralPlotKind));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CityId", new Guid(item.CityId)));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Eligible", item.Eligible));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@Enclosure", item.Enclosure));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@EndingHarvestYearId",
                                        !item.EndingHarvestYearId.IsNullOrEmpty() ? item.EndingHarvestYearId : null));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndLeaseDate", item.EndLeaseDate));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", item.FarmId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FarmingKindId", (int?)item.FarmingKindId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LeaseDuration", item.LeaseDuration));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Locality", item.Locality));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OwnerId", item.OwnerId));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlanNumber", item.PlanNumber));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Section", item.Section));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@StartingHarvestYearId",
                                        !item.StartingHarvestYearId.IsNullOrEmpty() ? item.StartingHarvestYearId : null));
                                    command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", UnitHelper.ConvertToReferenceUnit(
                                        plotKindUnit, item.Surface)));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Usage", item.Usage));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Zone", item.Zone));

                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CadastralOrder", (int?)item.Order));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@TaxSubsystem", item.TaxSubsystem));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", item.Comment));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@DGCCode", item.DGCCode));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndDate", item.EndDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@DGCBeginDate", item.DGCBeginDate));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    // Zero rows changed means no plot with this Id exists in the
                                    // domain; outside a sync context that is reported on the
                                    // entity as not existing, while inside a sync context a
                                    // missing row is ignored.
                                    if (command.ExecuteNonQuery() == 0 && SyncSqlQueryService.CurrentSyncContext == null)
                                    {
                                        result.EntitiesRef[item].Violations.Add(
                                            BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Violation, "Common.Message.ErrorEntityNotExist");
                                    }
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The first SQL error is attached to its plot and stops the loop,
                                // and the transaction is not completed.
                                SqlDataExceptionHandlerCadastralPlot handler = new SqlDataExceptionHandlerCadastralPlot();
                                handler.Analyze(ex, item, result);
                                break;
                            }
                        }
                    }

                    if (!result.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets business kinds on the map objects being added, then saves them to the sheet;
        /// nothing is saved when the list is empty or no sheet id is given. AddMapObjects records
        /// its own violations in the same result.
        /// </summary>
        private static BusinessResult AddCadastralPlotMap(IList<CadastralPlot> cadastralPlots, List<PVMapObject> addedMapObjects, Guid sheetId, Progiciel.Data.Connect connect)
        {
            MapObjectDalService dataAccess = new MapObjectDalService();

            BusinessResult result = new BusinessResult();

            result.Merge(SetObjectBusinessKind(cadastralPlots, addedMapObjects, connect));

            if (addedMapObjects.Count > 0 && sheetId != Guid.Empty)
            {
                dataAccess.AddMapObjects(sheetId, addedMapObjects, connect, result);
            }

            return result;
        }

        /// <summary>
        /// Sets business kinds on the modified map objects and saves them only when that step had
        /// no violations and there is at least one object; the true argument and the sheet id are
        /// passed to UpdateMapObjects as they are.
        /// </summary>
        private static BusinessResult UpdateCadastralPlotMap(CadastralPlotCollection cadastralPlots, List<PVMapObject> modifiedMapObjects, Guid sheetId, Progiciel.Data.Connect connect)
        {
            MapObjectDalService dataAccess = new MapObjectDalService();

            BusinessResult result = new BusinessResult();

            result.Merge(SetObjectBusinessKind(cadastralPlots, modifiedMapObjects, connect));

            if (!result.HasViolations() && modifiedMapObjects.Count > 0)
            {
                dataAccess.UpdateMapObjects(modifiedMapObjects, sheetId, true, connect, result);
            }

            return result;
        }

        /// <summary>
        /// Deletes plots, their contract rows and, outside synchronization, their map objects in
        /// one transaction whose option depends on the connection given. An empty id list returns
        /// an empty result without touching the database.
        /// </summary>
        public BusinessResult DeleteCadastralPlots(CadastralPlotFilter filter, List<Guid> cadastralPlotIds, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(cadastralPlotIds, "cadastralPlotIds");
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            BusinessResult result = new BusinessResult();

            if (cadastralPlotIds.Count > 0)
            {
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    // DalHelper supplies the connection to use from the one given, and the finally
                    // block hands it back to DalHelper so disposal follows the same rule.
                    Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        // Plots reported in use add UsingError violations, which do not stop the
                        // delete; any other violation, or an empty list returned by the check,
                        // ends here and nothing is deleted.
                        List<Guid> usedCadastralPlotIds = CadastralPlotRuleService.CheckCadastralPlotUsed(cadastralPlotIds, connectLocal, result);

                        if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count > 0 ||
                            !usedCadastralPlotIds.Any())
                        {
                            return result;
                        }

                        // Contract rows are removed before the plot rows, for every id passed in.
                        result.Merge(DeleteArendasContractDatas(cadastralPlotIds, connectLocal));

                        if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count > 0)
                        {
                            return result;
                        }

                        // Map object ids are read before the plots are deleted, since the plot
                        // rows hold the only link to them.
                        List<Guid> mapObjectsIds = GetMapObjectsIds(usedCadastralPlotIds, connectLocal);

                        string query =
                            @"DELETE PV.CadastralPlot 
                                                                FROM PV.CadastralPlot 
                                                                WHERE PV.CadastralPlot.Id IN (SELECT Id FROM @cadastralPlotIds) 
                                                                AND DomainId = @DomainId;";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // Only the ids returned by the rule check are deleted from
                            // PV.CadastralPlot.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cadastralPlotIds", usedCadastralPlotIds));

                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            command.ExecuteNonQuery();
                        }

                        // Map objects are left in place during synchronization, matching add and
                        // update, which also skip map objects in that mode.
                        if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                        {
                            MapObjectDalService mapObjectDal = new MapObjectDalService();

                            mapObjectDal.DeleteMapObjects(mapObjectsIds, connectLocal, result);
                        }

                        if (result.IsSuccess)
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SQL error is turned into violations on the result without a specific
                        // entity, and the scope is not completed, so every delete above is rolled
                        // back.
                        SqlDataExceptionHandlerCadastralPlot handler = new SqlDataExceptionHandlerCadastralPlot();
                        handler.Analyze(ex, result);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one contract row per plot, reusing one command whose parameters are cleared each
        /// time; the domain id is read once for the batch. An empty sequence inserts nothing.
        /// </summary>
        private static BusinessResult AddArendasContractDatas(IEnumerable<CadastralPlot> cadastralPlots, Progiciel.Data.Connect connect)
        {
            BusinessResult br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCadastralPlot>(connect, br))
            {
                string command = @"INSERT INTO PV.ArendasContractData
                                    (CadastralPlotId, DomainId, ContractNumber, ContractUrl)
                                VALUES (@CadastralPlotId, @DomainId, @ContractNumber, @ContractUrl);";

                using (var textCommand = session.CreateSqlCommand(command))
                {
                    int domain = SqlQueryService.GetCurrentDomainId();

                    foreach (CadastralPlot cadastralPlot in cadastralPlots)
                    {
                        textCommand.ClearParams();

                        textCommand.SetParam("@DomainId", domain);

                        textCommand.SetParam("@CadastralPlotId", cadastralPlot.Id);
                        textCommand.SetParam("@ContractNumber", cadastralPlot.ArendasContractNumber);
                        textCommand.SetParam("@ContractUrl", cadastralPlot.ArendasContractUrl);

                        textCommand.ExecuteNonQuery();
                    }
                }

                // The session is completed only when the result is still a success.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Deletes the contract rows of the given plots in the current domain; an empty list
        /// returns at once so no empty table parameter is sent.
        /// </summary>
        private static BusinessResult DeleteArendasContractDatas(List<Guid> cadastralPlotIds, Progiciel.Data.Connect connectLocal)
        {
            BusinessResult br = new BusinessResult();

            if (cadastralPlotIds.Count == 0)
            {
                return br;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCadastralPlot>(connectLocal, br))
            {
                string command = @"DELETE PV.ArendasContractData
                                    FROM PV.ArendasContractData
                                    WHERE PV.ArendasContractData.CadastralPlotId IN (SELECT Id FROM @cadastralPlotIds) 
                                    AND DomainId = @DomainId;";

                using (var textCommand = session.CreateSqlCommand(command))
                {
                    int domain = SqlQueryService.GetCurrentDomainId();
                    textCommand.SetParam("@DomainId", domain);

                    textCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CadastralPlotIds", cadastralPlotIds));
                    textCommand.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Brings contract data in line with the plots: plots without a contract number lose their
        /// row, and plots with one get it inserted or updated through the merge. Both results are
        /// merged, and the merge runs even if the delete reported violations.
        /// </summary>
        public BusinessResult UpdateArendasContractDatas(CadastralPlotCollection cadastralPlots, Progiciel.Data.Connect connect)
        {
            BusinessResult br = new BusinessResult();

            br.Merge(DeleteArendasContractDatas(cadastralPlots.Where(item => item.ArendasContractNumber.IsNullOrEmpty())
                .Select(item => item.Id).ToList(), connect));

            br.Merge(MergeArendasContractDatas(
                cadastralPlots.Where(item => item.ArendasContractNumber.IsNotNullOrEmpty()), connect));

            return br;
        }

        /// <summary>
        /// Upserts contract rows for the given plots through the #ACD temp table and a single
        /// MERGE; an empty sequence returns at once. HOLDLOCK keeps the matched range locked
        /// through the statement, so a row cannot be inserted between the match check and the
        /// insert.
        /// </summary>
        private static BusinessResult MergeArendasContractDatas(IEnumerable<CadastralPlot> cadastralPlots, Progiciel.Data.Connect connect)
        {
            BusinessResult br = new BusinessResult();
            if (!cadastralPlots.Any())
            {
                return br;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCadastralPlot>(connect, br))
            {
                string command = @"MERGE INTO PV.ArendasContractData WITH (HOLDLOCK) ACD
                                USING #ACD AS SOURCE
                                ON (SOURCE.DomainId = ACD.DomainId AND SOURCE.CadastralPlotId = ACD.CadastralPlotId)
                                WHEN NOT MATCHED THEN
                                    INSERT (CadastralPlotId, DomainId, ContractNumber, ContractUrl)
                                    VALUES (CadastralPlotId, DomainId, ContractNumber, ContractUrl)
                                WHEN MATCHED THEN
                                    UPDATE SET
                                    ContractNumber = SOURCE.ContractNumber,
                                    ContractUrl = SOURCE.ContractUrl;";

                // The temp table is created and filled before the MERGE command runs and is
                // disposed after it, since the MERGE reads from #ACD.
                using (GetTempTable(session, cadastralPlots))
                using (var textCommand = session.CreateSqlCommand(command))
                {
                    textCommand.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        /// <summary>
        /// Creates the #ACD temp table on the session's connection and inserts one row per plot
        /// with the current domain id; the caller owns and disposes the returned table.
        /// ContractNumber holds at most 40 characters and ContractUrl at most 2000.
        /// </summary>
        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandlerCadastralPlot> session, IEnumerable<CadastralPlot> cadastralPlots)
        {
            TempTable table = new TempTable(session.Connection, "#ACD",
                "CadastralPlotId uniqueidentifier, DomainId int, ContractNumber nvarchar(40), ContractUrl nvarchar(2000)");

            string insertValueQuery = @"INSERT INTO #ACD (CadastralPlotId, DomainId, ContractNumber, ContractUrl)
                                VALUES (@CadastralPlotId, @DomainId, @ContractNumber, @ContractUrl);";

            using (var textCommand = session.CreateSqlCommand(insertValueQuery))
            {
                foreach (CadastralPlot cadastralPlot in cadastralPlots)
                {
                    // Parameters are cleared on each pass because the same command is reused for
                    // every plot.
                    textCommand.Parameters.Clear();
                    textCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    textCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CadastralPlotId", cadastralPlot.Id));
                    textCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ContractNumber", cadastralPlot.ArendasContractNumber));
                    textCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ContractUrl", cadastralPlot.ArendasContractUrl));

                    textCommand.ExecuteNonQuery();
                }
            }

            return table;
        }

        /// <summary>
        /// Returns the map object ids of the given plots in the current domain, leaving out empty
        /// Guids, so plots without a map object add nothing to the list.
        /// </summary>
        private static List<Guid> GetMapObjectsIds(List<Guid> cadastralPlotIds, Progiciel.Data.Connect connect)
        {
            string query = @"SELECT PV.CadastralPlot.MapObjectId FROM PV.CadastralPlot
                                    WHERE PV.CadastralPlot.Id IN (SELECT Id FROM @cadastralPlotIds)
                                                    AND DomainId = @DomainId;";

            using (SqlCommand command = connect.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cadastralPlotIds", cadastralPlotIds));

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    List<Guid> guids = new List<Guid>();

                    while (reader.Read())
                    {
                        guids.Add(SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"));
                    }

                    return guids.Where(guid => guid != Guid.Empty).ToList();
                }
            }
        }

        /// <summary>
        /// Returns the ids of plots whose farm is in the same farm group as the given farm and that
        /// are active in the given harvest year, using the same year window as the loading filter;
        /// it opens and disposes its own connection.
        /// </summary>
        public BusinessResult<List<Guid>> GetAvailableCadastralPlots(Guid farmId, Guid harvestYearId)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            // The farm subquery finds the group of the given farm and then every farm of that
            // group, so plots of sibling farms are included as well as the farm's own.
            string query =
                    @"  SELECT PV.CadastralPlot.Id
                        FROM PV.CadastralPlot
                        LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
                        LEFT OUTER JOIN  PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
                        WHERE PV.CadastralPlot.DomainId = @DomainId
                        AND PV.CadastralPlot.FarmId IN (    SELECT PV.Farm.FarmId
                                                            FROM PV.Farm
                                                            WHERE PV.Farm.FarmGroupId IN (  SELECT FarmGroupId 
                                                                                            FROM PV.Farm WHERE FarmId = @FarmId
                                                                                        )
                                                        )
                        AND (
                                (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) BETWEEN StartingHarvestYear.YearId AND EndingHarvestYear.YearId
                                OR ((SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) <= EndingHarvestYear.YearId AND StartingHarvestYear.YearId IS NULL)
                                OR ((SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) >= StartingHarvestYear.YearId AND EndingHarvestYear.YearId IS NULL)
                                OR (StartingHarvestYear.YearId IS NULL AND EndingHarvestYear.YearId IS NULL)
                            )
                    ";

            using (ConnectBase connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        List<Guid> cadastralPlotIds = new List<Guid>();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                cadastralPlotIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                            }
                        }
                        result.Value = cadastralPlotIds;
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandlerCadastralPlot handler = new SqlDataExceptionHandlerCadastralPlot();
                    handler.Analyze(ex, result);
                    return null;
                }
            }

            return result;
        }
    }
}
