/*
 * Reads and writes intra-plot data sources in SQL Server: rows of PV.IntraPlotDataSource holding a
 * binary Content and a Coverage geometry, their links to plots and variables, and the categories
 * that group them. Every query either filters or stamps rows with the current DomainId from
 * SqlQueryService, so callers never pass a domain themselves. Most methods follow one pattern:
 * create a BusinessResult, run a command inside a DataAccessSession bound to that result, and call
 * session.Complete only when the result is still successful. Methods taking a ConnectBase run on
 * the caller's connection, so several calls can share it; the rest use a new Connect or the
 * session constructor that takes no connection. FindPlots ties the geometry code together by
 * loading the coverage through GetGeoCoverage and keeping the plots whose shape overlaps it
 * enough.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map
{
    public static class IntraPlotDalService
    {
        #region Intra-plot content == map

        #region Insert

        /// <summary>
        /// Overwrites Content of one data source matched on both Id and DomainId, so an Id
        /// belonging to another domain matches no row and is left unchanged.
        /// </summary>
        public static BusinessResult UpdateContent(RequestDataIntraPlotParameters intraParam)
        {
            const string QUERY = @"UPDATE PV.IntraPlotDataSource SET Content = @Content
                           WHERE Id=@Id
                           AND DomainId = @DomainId;";

            BusinessResult result = new BusinessResult();
            using (var connect = new Connect())
            {
                // Open is called before the try, so a connection failure propagates as an
                // exception; only a SqlException thrown by the command is routed into the result
                // by the handler.
                connect.Open();
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(QUERY))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", intraParam.Id));
                        // Unlike the other parameters, built by SqlQueryService helpers, Content
                        // is added with AddWithValue, which infers its SQL type from the value of
                        // intraParam.Stream.
                        cmd.Parameters.AddWithValue("@Content", intraParam.Stream);
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandlerIntraPlot().Analyze(sqlException, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts a new data source row with name, date, category and Coverage but no Content;
        /// UpdateContent can fill Content afterwards using the same Id.
        /// </summary>
        public static BusinessResult CreateIntraPlotDataSourceWithCoverage(RequestDataIntraPlotParameters parameters)
        {
            const string QUERY = @"INSERT INTO PV.IntraPlotDataSource (Id, DomainId, IntraPlotCategoryId, Name, SourceDate, Coverage)
                                    VALUES(@Id, @DomainId, @IntraPlotCategoryId, @Name, @SourceDate, @Coverage); ";
            BusinessResult result = new BusinessResult();
            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {

                    using (SqlCommand cmd = connect.CreateSqlCommand(QUERY))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", parameters.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IntraPlotCategoryId", parameters.IntraPlotCategoryId));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", parameters.Name, false));
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@SourceDate", parameters.SourceDate));
                        // Coverage is taken from parameters.Stream, the same property
                        // UpdateContent writes into Content; GetGeoCoverage reads this column back
                        // as WKB bytes.
                        cmd.Parameters.AddWithValue("@Coverage", parameters.Stream);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerIntraPlot().Analyze(ex, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Links variables to a data source on the caller's connection, storing each variable's
        /// 1-based position in the list as VariableOrder. For example [a, b, c] gives orders 1, 2
        /// and 3, and since LoadVariableCodes sorts by VariableOrder, codes come back in the order
        /// the ids were given here. An empty list produces an empty table parameter and inserts no
        /// rows.
        /// </summary>
        public static BusinessResult AddVariableIdsToIntraPlotDataSource(System.Guid intraPlotDataSourceId, List<System.Guid> variableIds, ConnectBase connect)
        {
            const string QUERY = @"INSERT INTO PV.IntraPlotDataSource_Variable (VariableId, DomainId, IntraPlotDataSourceId, VariableOrder)
                                    SELECT VariableId, DomainId, IntraPlotDataSourceId, VariableOrder FROM @intraPlotDataSource_Variables; ";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerIntraPlot> session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, result))
            {
                using (DataTable intraPlotDataSource_Variables = IntraPlotDataSourceVariableDataTable.Create())
                {
                    // The domain id is read once and written into every row of the table
                    // parameter.
                    int currentDomainId = SqlQueryService.GetCurrentDomainId();
                    for (int i = 0; i < variableIds.Count; i++)
                    {
                        // i + 1 makes the order start at 1 rather than 0.
                        IntraPlotDataSourceVariableDataTable.Insert(intraPlotDataSource_Variables, intraPlotDataSourceId, variableIds[i], currentDomainId, i + 1);
                    }

                    using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                    {
                        // The SELECT reads the table-valued parameter's columns by name, so the
                        // rows built by IntraPlotDataSourceVariableDataTable must provide
                        // VariableId, DomainId, IntraPlotDataSourceId and VariableOrder under the
                        // PV.IntraPlotDataSource_VariableTableType type.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@intraPlotDataSource_Variables", "PV.IntraPlotDataSource_VariableTableType", intraPlotDataSource_Variables));
                        cmd.ExecuteNonQuery();
                    }

                    if (result.IsSuccess)
                        session.Complete();
                }
            }

            return result;
        }




        /// <summary>
        /// Links each given plot to one data source by sending all (plot, data source, domain)
        /// triples in a single table-valued parameter, on the caller's connection.
        /// </summary>
        public static BusinessResult SavePlotsInIntraPlotDatasource(System.Guid intraPlotDataSourceId, List<System.Guid> plotIds, ConnectBase connect)
        {
            const string QUERY = @"INSERT INTO PV.IntraPlotDataSource_Plot (PlotId, IntraPlotDataSourceId, DomainId)
                                    SELECT PropertyId, ParentId, DomainId FROM @PlotIntraPlotDomainTableParameter; ";
            BusinessResult result = new BusinessResult();
            // The query inserts PropertyId as PlotId and ParentId as IntraPlotDataSourceId, and
            // the tuples put the plot id first and the data source id second, so that order has to
            // agree with how CreateGuidGuidDomainTableParameter fills those two columns.
            List<System.Tuple<System.Guid, System.Guid, int>> plotIntraPlotDataSourceDomainIdCollection = new List<System.Tuple<System.Guid, System.Guid, int>>();
            int currentDomainId = SqlQueryService.GetCurrentDomainId();
            foreach (var plotId in plotIds)
            {
                plotIntraPlotDataSourceDomainIdCollection.Add(System.Tuple.Create(plotId, intraPlotDataSourceId, currentDomainId));
            }

            using (DataAccessSession<SqlDataExceptionHandlerIntraPlot> session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateGuidGuidDomainTableParameter("@PlotIntraPlotDomainTableParameter", plotIntraPlotDataSourceDomainIdCollection));
                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        #endregion

        #region Select

        /// <summary>
        /// Returns the ids of plots matching filter whose shape overlaps the data source's coverage
        /// by more than 5% of the plot's own area. The SQL only narrows candidates by bounding
        /// rectangle; the exact test is done in memory per row by snapping, sweeping and comparing
        /// areas.
        /// </summary>
        public static List<System.Guid> FindPlots(System.Guid intraPlotDataSourceId, PlotFilter filter, ConnectBase connect)
        {
            PlotQueryBuilder builder = new PlotQueryBuilder();
            // These three fields are read back by name in the loop below as Id, BellatroWKB and
            // SrsId.
            builder.Fields.Set("PV.Plot.Id", "PV.MapObject.BellatroWKB", "PV_System.SpatialReferenceSystem.SrsId");
            // GetGeoCoverage returns the coverage already transformed to EPSG:3857.
            GeometryBase geoCoverage = GetGeoCoverage(intraPlotDataSourceId, connect).Value;
            PlotFilterHelper.SetFilterNoSync(builder, filter);
            // The coverage's bounding rectangle pre-filters candidates in the query, and
            // OnlyWithGeometry asks the builder for plots that have a geometry, which the loop
            // needs for FromWKB.
            builder.GeometryBounding = geoCoverage.Bounding.Rect;
            builder.OnlyWithGeometry = true;
            builder.Build();
            List<System.Guid> plotIds = new List<System.Guid>();

            BusinessResult result = new BusinessResult();
            // This result is local and never returned; it only decides whether the session is
            // completed.
            using (var session = new DataAccessSession<Lanlavik.PV.Core.Parcels.Plot.SqlDataExceptionHandlerPlot>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(builder.Query))
                {
                    builder.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        List<GeometryBase> geometries = new List<GeometryBase>();
                        // The sweep and its geometry list are created once; the same list instance
                        // is cleared and refilled for every row and sweep.Prepare is called again
                        // after each refill.
                        SweepLineCpg sweep = new SweepLineCpg();
                        sweep.Geometries = geometries;
                        while (rs.Read())
                        {
                            System.Guid plotId = rs.GetGuidValue("Id");
                            // Each plot row carries its own SrsId, used both to read its WKB and
                            // to reproject the coverage below.
                            GeometryBase shapePlot = GeometryBase.FromWKB((byte[])rs["BellatroWKB"], rs.GetStringValue("SrsId"));
                            geometries.Clear();
                            // The clone, not geoCoverage, is transformed into the plot's reference
                            // system, so every row starts again from the same coverage.
                            var clone = geoCoverage.Clone();
                            clone.Transform(rs.GetStringValue("SrsId"));
                            geometries.Add(clone);
                            geometries.Add(shapePlot);
                            // Both shapes are snapped and noded together with tolerance 0.001
                            // before the sweep is prepared.
                            SnapAndNode.Run(geometries, 0.001);
                            sweep.Prepare();
                            // The list holds exactly two geometries, the coverage clone and the
                            // plot, and the predicate keeps only pieces whose ts count equals 2.
                            var intersection = sweep.Extract((ts) => { return ts.Count == 2; });
                            // The ratio is computed in double and then cast to float. Example: a
                            // plot of area 10000 with an intersection of 600 gives 0.06, above
                            // 0.05, so it is kept; an intersection of 400 gives 0.04 and the plot
                            // is skipped.
                            if (intersection.AsCollectionables().Any() && (float)(intersection.Area() / shapePlot.Area()) > 0.05)
                            {
                                plotIds.Add(plotId);
                            }
                        }

                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return plotIds;
        }

        /// <summary>
        /// Loads a data source's Coverage as a geometry in the spatial reference system configured
        /// for the region, then reprojects it to EPSG:3857. When no row matches, result.Value is
        /// left unset.
        /// </summary>
        private static BusinessResult<GeometryBase> GetGeoCoverage(System.Guid intraPlotDataSourceId, ConnectBase connect)
        {
            BusinessResult<GeometryBase> result = new BusinessResult<GeometryBase>();

            //remonté de la SpatialReferenceSystem du contexte
            BusinessResult tmp;
            // Map settings are loaded at region level to find which SpatialReferenceSystem row
            // describes the stored coverage.
            MapSettings mapSettings = new SettingsService().LoadMap(PVContextLevel.Region, out tmp);

            // The two tables are listed without a join condition; the @SrsIntId filter picks the
            // SRS row by Id, so the WKB is interpreted in the SRS taken from the region's map
            // settings rather than one stored with the coverage.
            const string QUERY = @"SELECT PV.IntraPlotDataSource.Coverage , PV_System.SpatialReferenceSystem.SrsId
                                FROM PV.IntraPlotDataSource , PV_System.SpatialReferenceSystem 
                                WHERE PV.IntraPlotDataSource.Id=@Id And PV.IntraPlotDataSource.DomainId=@DomainId 
                                AND PV_System.SpatialReferenceSystem.Id = @SrsIntId;";

            // Merging the settings result means a settings failure makes result unsuccessful,
            // which later keeps the session from completing.
            result.Merge(tmp);

            using (TransformationCache trans = new TransformationCache())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, result))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                    {
                        cmd.Parameters.Clear();
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@Id", intraPlotDataSourceId);
                        cmd.SetParam("@SrsIntId", mapSettings.MapDomainSettings.SpatialRefSystemId);
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        using (DataAccessReaderResult rs = cmd.ExecuteReader())
                        {
                            if (rs.Read())
                            {
                                var wkb = (byte[])rs["Coverage"];
                                string srsId = (string)rs["SrsId"];

                                GeometryBase geoCoverage = GeometryBase.FromWKB(wkb, srsId);
                                // The TransformationCache from the enclosing using is passed to
                                // Transform and disposed when that block ends.
                                geoCoverage.Transform("EPSG:3857", trans);

                                result.Value = geoCoverage;
                            }
                        }

                        if (result.IsSuccess)
                            session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up a category id by exact name in the current domain. No match leaves Value unset;
        /// if several categories share the name, the query has no ORDER BY, so which row is read
        /// first is not fixed.
        /// </summary>
        public static BusinessResult<System.Guid> GetIntraPlotCategoryIdByName(string intraPlotCategoryName)
        {
            BusinessResult<System.Guid> result = new BusinessResult<System.Guid>();
            const string QUERY = @"SELECT IntraPlotCategory.Id
                             FROM PV.IntraPlotCategory AS IntraPlotCategory
                             WHERE Name = @IntraPlotCategoryName
                             AND DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@IntraPlotCategoryName", intraPlotCategoryName);

                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        if (rs.Read())
                        {
                            result.Value = rs.GetGuidValue("Id");
                        }
                    }
                    if (result.IsSuccess)
                        session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts a category with the Id already set on intraPlotCategory, stamped with the
        /// current domain.
        /// </summary>
        public static BusinessResult CreateIntraPlotCategory(IntraPlotCategory intraPlotCategory)
        {
            BusinessResult result = new BusinessResult();
            const string QUERY = @"INSERT INTO PV.IntraPlotCategory (Id, DomainId, Name)
                             VALUES (@Id, @DomainId, @Name)";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@Id", intraPlotCategory.Id);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Name", intraPlotCategory.Name);
                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Builds an IntraPlot for one plot, grouping its linked data sources under their
        /// categories. Rows are ordered by category id then SourceDate, and the loop starts a new
        /// category whenever the category id differs from the previous row's. For example rows (A,
        /// first), (A, second), (B, first) give category A with two data sources and category B
        /// with one. With no rows, Value is an IntraPlot whose category collection is empty.
        /// </summary>
        public static BusinessResult<IntraPlot> Load(System.Guid plotId, ConnectBase connect)
        {
            BusinessResult<IntraPlot> result = new BusinessResult<IntraPlot>();
            const string QUERY = @"

SELECT IPDS.SourceDate, IPDS.Name, IPDS.Id, IPC.Id as CategoryId, IPC.Name as CategoryName
FROM PV.IntraPlotDataSource IPDS
   INNER JOIN PV.IntraPlotDataSource_Plot IPDSP on IPDS.Id = IPDSP.IntraPlotDataSourceId and IPDS.DomainId = IPDSP.DomainId
   INNER JOIN PV.IntraPlotCategory IPC on IPC.Id = IPDS.IntraPlotCategoryId and IPC.DomainId = IPDSP.DomainId
WHERE IPDSP.PlotId = @PlotId
   AND IPDS.DomainId = @DomainId
ORDER BY IPC.Id, IPDS.SourceDate
";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@PlotId", plotId);
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        result.Value = new IntraPlot();
                        result.Value.IntraPlotDataCategories = new IntraPlotCategoryCollection();
                        IntraPlotCategory previousIntraPlotCategory = null;
                        while (rs.Read())
                        {
                            System.Guid categoryId = rs.GetGuidValue("CategoryId");
                            // Grouping depends on the ORDER BY IPC.Id: without it, rows of one
                            // category could be split and the same category added more than once.
                            if (previousIntraPlotCategory == null || previousIntraPlotCategory.Id != categoryId)
                            {
                                IntraPlotCategory category = new IntraPlotCategory() { Name = rs.GetStringValue("CategoryName"), Id = categoryId, IntraPlotDataSources = new IntraPlotDataSourceCollection() };
                                result.Value.IntraPlotDataCategories.Add(category);
                                previousIntraPlotCategory = category;
                            }

                            IntraPlotDataSource intraPlotDataSource = new IntraPlotDataSource()
                            {
                                Id = rs.GetGuidValue("Id"),
                                Date = rs.GetValue<System.DateTime>("SourceDate"),
                                Name = rs.GetStringValue("Name")
                            };

                            // previousIntraPlotCategory cannot be null here because the first row
                            // always enters the branch above and sets it.
                            previousIntraPlotCategory.IntraPlotDataSources.Add(intraPlotDataSource);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Returns the distinct data source ids linked to any of the given plots. For example, if
        /// plots P1 and P2 are both linked to data source S, S appears once; the check uses
        /// List.Contains, which scans the list for every row.
        /// </summary>
        public static BusinessResult<List<System.Guid>> LoadIntraPlotDataSourceIds(List<System.Guid> plotIds, ConnectBase connect)
        {
            BusinessResult<List<System.Guid>> result = new BusinessResult<List<System.Guid>>();
            const string QUERY = @"SELECT IPDSP.IntraPlotDataSourceId
                             FROM  PV.IntraPlotDataSource_Plot IPDSP
                             WHERE IPDSP.PlotId IN (SELECT Id FROM @PlotIds)
                             AND IPDSP.DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        result.Value = new List<System.Guid>();
                        while (rs.Read())
                        {
                            System.Guid id = rs.GetGuidValue("IntraPlotDataSourceId");
                            if (!result.Value.Contains(id))
                                result.Value.Add(rs.GetGuidValue("IntraPlotDataSourceId"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Returns, for each plot of the given farm and harvest year whose MapObjectId is in
        /// mapObjectIds, the id of its most recent data source. Errors go into the caller's
        /// businessResult while the ids are returned directly.
        /// </summary>
        public static List<System.Guid> LoadIntraPlotDataSourceIds(IntraPlotRaster intraPlotRaster, IList<System.Guid> mapObjectIds, BusinessResult businessResult, ConnectBase connect)
        {
            List<System.Guid> result = new List<System.Guid>();
            const string QUERY = @"	SELECT DISTINCT IPDS.Id, Plot.Id As PlotId, IPDS.SourceDate
                                FROM PV.IntraPlotDataSource IPDS
                                JOIN PV.IntraPlotDataSource_Plot IPDSPlot 
                                    ON IPDSPlot.IntraPlotDataSourceId = IPDS.Id 
                                    AND IPDSPlot.DomainId = @DomainId

                                JOIN PV.Plot Plot 
                                    ON Plot.Id = IPDSPlot.PlotId 
                                    AND Plot.DomainId = @DomainId 
                                    AND Plot.FarmId = @FarmId 
                                    AND Plot.HarvestYearId = @HarvestYearId
                                    AND Plot.MapObjectId IN (SELECT Id FROM @MapObjectIds)

                                WHERE  IPDS.DomainId = @DomainId 
                                ORDER BY IPDS.SourceDate DESC;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", intraPlotRaster.FarmId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", intraPlotRaster.HarvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        var plotIdsLoaded = new List<System.Guid>();
                        while (rs.Read())
                        {
                            // Rows arrive newest SourceDate first, so only the first row seen for
                            // a plot is kept. For example plot P1 with rows (S2, newer) then (S1,
                            // older) yields S2 only. The same data source id can be added several
                            // times if it is the newest for several plots.
                            if (!plotIdsLoaded.Contains(rs.GetGuidValue("PlotId")))
                            {
                                plotIdsLoaded.Add(rs.GetGuidValue("PlotId"));
                                result.Add(rs.GetGuidValue("Id"));
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Collects the distinct variable ids linked to any of the given data sources, combining
        /// DISTINCT in SQL with a HashSet on the client side.
        /// </summary>
        public static BusinessResult<HashSet<System.Guid>> LoadVariablesIdsOfIntraPlotDataSource(HashSet<System.Guid> intraPlotDataSourcesIds, ConnectBase connect)
        {

            const string QUERY = @"   SELECT DISTINCT VariableId
                                FROM PV.IntraPlotDataSource_Variable
                                WHERE IntraPlotDataSourceId IN (SELECT Id FROM @IntraPLotDataSourceIds)
                                    AND DomainId = @DomainId;";

            BusinessResult<HashSet<System.Guid>> result = new BusinessResult<HashSet<System.Guid>>();
            // Value is created before the query, so when no rows come back callers get an empty
            // set.
            result.Value = new HashSet<System.Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IntraPLotDataSourceIds", intraPlotDataSourcesIds));
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        while (rs.Read())
                        {
                            result.Value.Add(SqlQueryService.GetGuidFromDataReader(rs, "VariableId"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Returns a data source's variable codes sorted by VariableOrder, i.e. in the order
        /// written by AddVariableIdsToIntraPlotDataSource. No matching link rows give an empty
        /// list.
        /// </summary>
        public static BusinessResult<List<string>> LoadVariableCodes(System.Guid intraPlotDataSourceId)
        {
            BusinessResult<List<string>> result = new BusinessResult<List<string>>();
            const string QUERY = @"SELECT V.Code
                             FROM PV.Variable V
                             INNER JOIN PV.IntraPlotDataSource_Variable IPDSV ON (IPDSV.VariableId = V.Id)
                             WHERE IPDSV.IntraPlotDataSourceId = @IntraPlotDataSourceId
                             AND IPDSV.DomainId = @DomainId
                             ORDER BY IPDSV.VariableOrder";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@IntraPlotDataSourceId", intraPlotDataSourceId);
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        result.Value = new List<string>();
                        while (rs.Read())
                        {
                            result.Value.Add(rs.GetStringValue("Code"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Unlinks one plot from a data source and cascades the cleanup in one script: variables,
        /// then the data source, then the category are removed once nothing refers to them any
        /// more. For example, with a source linked to P1 and P2, deleting P1 only removes that
        /// link; deleting P2 afterwards sees a count of 1, drops the variable links, removes the
        /// last plot link, finds a count of 0 and deletes the source, then deletes the category if
        /// it holds no other source.
        /// </summary>
        public static BusinessResult Delete(System.Guid intraPlotDataSourceId, System.Guid plotId, System.Guid intraPlotCategoryId)
        {
            BusinessResult result = new BusinessResult();

            // In T-SQL an IF without BEGIN/END governs only the next statement, so the count of 1
            // (this plot is the last one linked) guards only the variable delete; the plot link
            // delete after it always runs. The counts are taken before and after that delete,
            // which is why the order of the statements matters.
            const string QUERY = @"IF ((SELECT COUNT(PV.IntraPlotDataSource_Plot.IntraPlotDataSourceId) 
                                  FROM PV.IntraPlotDataSource_Plot 
                                  WHERE PV.IntraPlotDataSource_Plot.IntraPlotDataSourceId = @IntraPlotDataSourceId
                                  AND PV.IntraPlotDataSource_Plot.DomainId = @DomainId) 
                                  = 1)
                             DELETE FROM PV.IntraPlotDataSource_Variable 
                             WHERE PV.IntraPlotDataSource_Variable.IntraPlotDataSourceId = @IntraPlotDataSourceId
                             AND PV.IntraPlotDataSource_Variable.DomainId = @DomainId;

                             DELETE FROM PV.IntraPlotDataSource_Plot 
                             WHERE PV.IntraPlotDataSource_Plot.IntraPlotDataSourceId = @IntraPlotDataSourceId 
                             AND PV.IntraPlotDataSource_Plot.PlotId = @PlotId
                             AND PV.IntraPlotDataSource_Plot.DomainId = @DomainId;

                             IF ((SELECT COUNT(PV.IntraPlotDataSource_Plot.IntraPlotDataSourceId) 
                                  FROM PV.IntraPlotDataSource_Plot 
                                  WHERE PV.IntraPlotDataSource_Plot.IntraPlotDataSourceId = @IntraPlotDataSourceId
                                  AND PV.IntraPlotDataSource_Plot.DomainId = @DomainId) 
                                  = 0)
                             DELETE FROM PV.IntraPlotDataSource 
                             WHERE PV.IntraPlotDataSource.Id = @IntraPlotDataSourceId
                             AND PV.IntraPlotDataSource.DomainId = @DomainId;

                             IF ((SELECT COUNT(PV.IntraPlotDataSource.IntraPlotCategoryId) 
                                  FROM PV.IntraPlotDataSource
                                  WHERE PV.IntraPlotDataSource.IntraPlotCategoryId = @IntraPlotCategoryId
                                  AND PV.IntraPlotDataSource.DomainId = @DomainId) 
                                  = 0)
                             DELETE FROM PV.IntraPlotCategory 
                             WHERE PV.IntraPlotCategory.Id = @IntraPlotCategoryId
                             AND PV.IntraPlotCategory.DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@IntraPlotDataSourceId", intraPlotDataSourceId);
                    cmd.SetParam("@PlotId", plotId);
                    cmd.SetParam("@IntraPlotCategoryId", intraPlotCategoryId);
                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        #endregion

        #endregion
        #region Stream

        /// <summary>
        /// Reads a data source's Content fully into a new MemoryStream; when no row matches, an
        /// empty stream is returned. Only the Id of intraPlotDataSourceId is used.
        /// </summary>
        public static MemoryStream LoadContent(Lanlavik.PV.Common.Map.RequestDataIntraPlotParameters intraPlotDataSourceId, BusinessResult businnessResult, ConnectBase connect)
        {
            MemoryStream outputStream;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businnessResult))
            {
                const string QUERY = @"SELECT PV.IntraPlotDataSource.Content
                                FROM PV.IntraPlotDataSource
                            WHERE PV.IntraPlotDataSource.DomainId = @DomainId
                                    And PV.IntraPlotDataSource.Id = @IntraPlotDataSourceId;";

                using (var cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IntraPlotDataSourceId", intraPlotDataSourceId.Id));
                    // SequentialAccess lets the binary column be read as a stream instead of
                    // buffering the whole row first; SingleResult fits the single SELECT.
                    using (DataAccessReaderResult storageResult = cmd.ExecuteReader(DataAccessCommandBehaviors.SingleResult | DataAccessCommandBehaviors.SequentialAccess))
                    {
                        if (storageResult.Read())
                        {
                            //on stock le binaire dans un stream
                            outputStream = new MemoryStream(SqlQueryService.GetSqlBytesFromDataReader(storageResult, "Content"));
                            // Position is reset so the caller reads from the first byte.
                            outputStream.Position = 0;
                        }
                        else outputStream = new MemoryStream();
                    }
                }

                if (businnessResult.IsSuccess)
                    session.Complete();
            }


            return outputStream;
        }

        /// <summary>
        /// Returns a reader over one data source's Content, streamed rather than copied. Nothing
        /// here disposes the command or the SqlDataReader, so they stay open for the returned
        /// StreamToDataReader to read from, and the caller's commandBehavior decides what happens
        /// to the connection when the reader closes.
        /// </summary>
        public static IDataReader LoadContent(System.Guid intraPlotDataSourceId, CommandBehavior commandBehavior, ConnectBase connect)
        {
            const string QUERY = @"SELECT PV.IntraPlotDataSource.Content
                                FROM PV.IntraPlotDataSource
                            WHERE PV.IntraPlotDataSource.DomainId = @DomainId
                                    And PV.IntraPlotDataSource.Id = @IntraPlotDataSourceId;";


            var cmd = connect.CreateSqlCommand(QUERY);
            cmd.Parameters.Clear();
            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IntraPlotDataSourceId", intraPlotDataSourceId));
            // SequentialAccess is always added to whatever behavior the caller passes, so the
            // binary value can be read in order as a stream.
            SqlDataReader reader = cmd.ExecuteReader(commandBehavior | CommandBehavior.SequentialAccess);
            reader.Read();
            // Ordinal 0 is the only selected column, Content.
            return new StreamToDataReader(new BinaryFieldStream(reader, 0, reader));
        }

        #endregion


        /// <summary>
        /// Returns the plots linked to any data source in the current domain whose Name equals
        /// intraPlotName; when several sources share that name, their plots are merged and
        /// duplicates removed by the HashSet.
        /// </summary>
        public static BusinessResult<HashSet<System.Guid>> GetPlotIdsInIntraPlotIdByName(string intraPlotName)
        {
            BusinessResult<HashSet<System.Guid>> result = new BusinessResult<HashSet<System.Guid>>();

            const string QUERY = @"   SELECT IntraPlotDataSource_Plot.PlotId
                                FROM PV.IntraPlotDataSource AS IntraPlotDataSource
                                INNER JOIN PV.IntraPlotDataSource_Plot AS IntraPlotDataSource_Plot ON IntraPlotDataSource_Plot.IntraPlotDataSourceId = IntraPlotDataSource.Id
                                WHERE IntraPlotDataSource.DomainId = @DomainId
                                AND IntraPlotDataSource.Name = @Name;";


            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Name", intraPlotName);
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        result.Value = new HashSet<System.Guid>();
                        while (rs.Read())
                        {
                            result.Value.Add(rs.GetGuidValue("PlotId"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }


        /// <summary>
        /// Deletes one data source together with its variable and plot links, in a single command;
        /// its category is kept.
        /// </summary>
        public static BusinessResult DeleteIntraPlot(System.Guid intraPlotId)
        {
            BusinessResult result = new BusinessResult();

            if (result.IsSuccess)
            {
                // Link rows are removed before the data source row they refer to.
                const string QUERY = @"
                                DELETE FROM PV.IntraPlotDataSource_Variable
                                WHERE IntraPlotDataSourceId = @Id
                                AND DomainId = @DomainId

                                DELETE FROM PV.IntraPlotDataSource_Plot
                                WHERE IntraPlotDataSourceId = @Id
                                AND DomainId = @DomainId

                                DELETE FROM PV.IntraPlotDataSource
                                WHERE Id = @Id
                                AND DomainId = @DomainId;";
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                    {

                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@Id", intraPlotId);
                        cmd.ExecuteNonQuery();
                    }

                    if (result.IsSuccess)
                        session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Removes every plot link for the given plots, then deletes all data sources of the domain
        /// left without any plot link, together with their variable links. Returns true when at
        /// least one data source was deleted, false otherwise or when businessResult was already
        /// failing on entry. Both commands run in one session on the caller's connection.
        /// </summary>
        public static bool DeletePlotsFromIntraPlotDataSource(HashSet<System.Guid> plotIds, System.Guid newIntraPlotDataSourceId, BusinessResult businessResult, ConnectBase connect)
        {
            bool nonDeletableIntraPlotDataSourceResult = false;
            if (businessResult.IsSuccess)
            {
                const string DELETE_PLOT_IN_INTRAPLOT_DATASOURCE = @"
                                DELETE FROM PV.IntraPlotDataSource_Plot
                                WHERE DomainId = @DomainId
                                AND PlotId IN (SELECT Id FROM @PlotIds);";

                // The table variable collects every data source in the current domain that no plot
                // links to, not only the ones affected by plotIds.
                string deleteIntraPlotDataSource = @"
                                                declare @IntraPlotDataSourceIds table (Id uniqueidentifier);
insert into @IntraPlotDataSourceIds select Id from PV.IntraPlotDataSource where DomainId = @DomainId and Id not in (select IntraPlotDataSourceId from PV.IntraPlotDataSource_Plot where DomainId = @DomainId)";
                // This clause is appended directly after the insert's WHERE, before the delete
                // statements, so the data source given as newIntraPlotDataSourceId survives even
                // when no plot links it yet.
                if (!GuidHelper.IsNullOrEmpty(newIntraPlotDataSourceId))
                    deleteIntraPlotDataSource += " AND Id <> @newIntraPlotDataSourceId";
                // Variable links are deleted before the data sources, and the final SELECT TOP 1
                // returns a row only if at least one id was collected.
                deleteIntraPlotDataSource += @" delete from PV.IntraPlotDataSource_Variable where DomainId = @DomainId and IntraPlotDataSourceId in (select Id from @IntraPlotDataSourceIds);
delete from PV.IntraPlotDataSource where DomainId = @DomainId and Id in (select Id from @IntraPlotDataSourceIds);
SELECT TOP 1 Id FROM @IntraPlotDataSourceIds; ";

                using (var session = new DataAccessSession<SqlDataExceptionHandlerIntraPlot>(connect, businessResult))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(DELETE_PLOT_IN_INTRAPLOT_DATASOURCE))
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        if (plotIds.IsNotNullOrEmpty()) cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        cmd.ExecuteNonQuery();
                    }
                    // The orphan cleanup runs only if unlinking the plots did not fail.
                    if (businessResult.IsSuccess)
                    {
                        using (DataAccessCommand cmd = session.CreateSqlCommand(deleteIntraPlotDataSource))
                        {
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            if (!GuidHelper.IsNullOrEmpty(newIntraPlotDataSourceId)) cmd.SetParam("@newIntraPlotDataSourceId", newIntraPlotDataSourceId);
                            using (DataAccessReaderResult rs = cmd.ExecuteReader())
                            {
                                // Any returned row means at least one orphan data source was
                                // collected and deleted.
                                if (rs.Read()) nonDeletableIntraPlotDataSourceResult = true;
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                        session.Complete();
                }
            }

            return nonDeletableIntraPlotDataSourceResult;
        }

        /// <summary>
        /// Reports whether any data source in the current domain belongs to the given category; the
        /// first row read is enough to answer true.
        /// </summary>
        public static BusinessResult<bool> HasIntraPlotInCategory(System.Guid intraPlotCategoryId)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            bool hasPlotInCategory = false;
            const string QUERY = @"SELECT 1
                             FROM PV.IntraPlotDataSource
                             WHERE IntraPlotCategoryId = @Id
                                AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@Id", intraPlotCategoryId);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (DataAccessReaderResult rs = cmd.ExecuteReader())
                    {
                        if (rs.Read())
                            hasPlotInCategory = true;
                    }
                }

                // Value is assigned only on success, so on failure it is left unset rather than
                // false.
                if (result.IsSuccess)
                {
                    session.Complete();
                    result.Value = hasPlotInCategory;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes only the category row for the current domain; data sources referring to it are
        /// not touched here, which is the case HasIntraPlotInCategory can detect.
        /// </summary>
        public static BusinessResult DeleteIntraPlotCategory(System.Guid intraPlotCategoryId)
        {
            BusinessResult result = new BusinessResult();

            const string QUERY = @"DELETE FROM PV.IntraPlotCategory
                             WHERE Id = @Id
                             AND DomainId = @DomainId;";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(QUERY))
                {
                    cmd.SetParam("@Id", intraPlotCategoryId);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }
    }
}
