/*
 * Stores and serves intra-plot rasters as PNG tiles in SQL tables. Each PV.IntraPlotRaster row
 * ties a farm, harvest year, theme variable and optional third to an aspect, and
 * PV.IntraPlotRasterTile holds one image per raster and tile index. Loader methods return id and
 * aspect-id pairs chosen by plots, farms, thirds, variable or lack of use, and each delete method
 * passes that list to tile deletion, then raster deletion, then aspect deletion.
 * SearchMissingRaster builds in-memory rasters for farm and year pairs that lack one, and
 * SaveMissingIntraPlotRaster inserts them. ComputeRasterAndTile fills a raster's tiles by classing
 * source geometries with a numeric legend and drawing them tile by tile. Every database method
 * opens its own session on the given connection and completes it only while the BusinessResult
 * reports success; composite methods pass session.Connection down so nested calls share that
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Holds no state: every method takes its connection and BusinessResult as arguments, so calls
    /// share nothing except what is in the database.
    /// </summary>
    public static class IntraPlotRasterDalService
    {
        /// <summary>
        /// Load the raster tile of a specific intra plot raster.
        /// </summary>
        public static MemoryStream LoadRasterTile(LoadIntraPlotRasterTileParameters parameters, BusinessResult businessResult, ConnectBase connect)
        {
            // Checked before the session opens, since IntraPlotRasterId and QuadKey are read from
            // it below.
            ParameterHelper.CheckNullParameter(parameters, "parameters");

            MemoryStream stream;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The QuadKey string is compared with the TileIndex column, so it must use the
                // same key format the tiles were stored with; only the first row read is used.
                string cmdText = @"   Select TileIndex, Image
                                    FROM PV.IntraPlotRasterTile
                                    WHERE DomainId = @DomainId
                                            AND IntraPlotRasterId = @IntraPlotRasterId
                                            AND TileIndex = @TileIndex;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    // The domain id is not passed in by the caller; CreateDomainIdParameter
                    // supplies it, as in every query of this class.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IntraPlotRasterId", parameters.IntraPlotRasterId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@TileIndex", parameters.QuadKey, false));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the Image column is used; the selected TileIndex is not read
                            // back.
                            stream = new MemoryStream(SqlQueryService.GetSqlBytesFromDataReader(reader, "Image"));
                        }
                        else
                        {
                            // A missing tile gives an empty stream rather than null, so callers
                            // must check its length to tell an absent tile from a real image.
                            stream = new MemoryStream();
                        }
                    }
                }

                // The session is completed only if no step recorded a failure; otherwise it is
                // disposed at the end of the using block without Complete.
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return stream;
        }

        /// <summary>
        /// Finds farm and harvest-year pairs reached through the given map objects' plots that have
        /// no raster yet for this theme variable and third. It returns one new IntraPlotRaster per
        /// pair with fresh raster and aspect ids. Nothing is written here;
        /// SaveMissingIntraPlotRaster inserts the list with the same variable and third.
        /// </summary>
        public static List<IntraPlotRaster> SearchMissingRaster(IList<Guid> mapObjectIds, Guid themeVariableId, Guid currentThird, BusinessResult businessResult, ConnectBase connect)
        {
            List<IntraPlotRaster> intraPlotRasters = new List<IntraPlotRaster>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"Select  Distinct p.HarvestYearId, p.FarmId
                                                        FROM PV.Plot P
                                                        WHERE P.MapObjectId in (SELECT Id From @MapObjectIds)
                                                                AND P.DomainId = @DomainId
		                                                        AND NOT EXISTS (SELECT Top 1 1
		                                                                        FROM PV.IntraPlotRaster
			                                                                    WHERE DomainId = @DomainId
				                                                                    AND FarmId = P.FarmId
				                                                                    AND HarvestYearId = P.HarvestYearId
				                                                                    AND VariableId = @ThemeVariableId ";
                // A null or empty third matches only rasters whose ThirdId is NULL, so @ThirdId is
                // added below only in the other branch; both branches must change together, or the
                // command would name a parameter that was never added.
                if (GuidHelper.IsNullOrEmpty(currentThird))
                {
                    cmdText += @" AND ThirdId IS NULL);";
                }
                else
                {
                    cmdText += @" AND ThirdId = @ThirdId);";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The map object ids go in as one table-valued parameter, so the id count does
                    // not change the SQL text.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));

                    if (!GuidHelper.IsNullOrEmpty(currentThird))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", currentThird));
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThemeVariableId", themeVariableId));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // DISTINCT in the query makes plots of the same farm and year produce
                            // one raster; for example, three plots over two farms in one year give
                            // two entries.
                            IntraPlotRaster intraPlotRaster = new IntraPlotRaster
                            {
                                IntraPlotRasterId = Guid.NewGuid(),
                                AspectId = Guid.NewGuid(),
                                HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId"),
                                FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId")
                            };

                            intraPlotRasters.Add(intraPlotRaster);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return intraPlotRasters;
        }

        /// <summary>
        /// Returns the ids and aspect ids of rasters that share farm, harvest year and domain with
        /// any of the given plots. Null or empty input returns an empty list without touching the
        /// database.
        /// </summary>
        public static List<IntraPlotRaster> LoadRasterIdsFromPlotIds(IList<Guid> plotIds, BusinessResult businessResult, ConnectBase connect)
        {
            List<IntraPlotRaster> intraPlotRasters = new List<IntraPlotRaster>();

            if (plotIds == null || plotIds.Count == 0)
            {
                return intraPlotRasters;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // DISTINCT removes repeats when several given plots belong to the same farm and
                // year, so each raster appears once.
                string cmdText = @"   SELECT DISTINCT INTRA.Id, AspectId
                                    FROM    PV.Plot PLOT
                                    JOIN    PV.IntraPlotRaster INTRA on INTRA.FarmId = PLOT.FarmId 
									            AND INTRA.HarvestYearId = PLOT.HarvestYearId
									            AND INTRA.DomainId = PLOT.DomainId
									            AND INTRA.FarmId = PLOT.FarmId
                                    WHERE Plot.DomainId = @DomainId ";
                // A single id uses a scalar @PlotId instead of the table parameter. The parameter
                // block below branches on the same count, so the two must stay in step.
                if (plotIds.Count == 1)
                {
                    cmdText += @"AND PLOT.Id = @PlotId;";
                }
                else
                {
                    cmdText += @"AND PLOT.Id in (Select Id from @PlotIds);";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (plotIds.Count == 1)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotIds.FirstOrDefault()));
                    }
                    else
                    {
                        // With two or more plots all ids go in as one table-valued parameter.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IntraPlotRaster raster = new IntraPlotRaster();
                            raster.IntraPlotRasterId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            raster.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                            intraPlotRasters.Add(raster);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return intraPlotRasters;
        }

        /// <summary>
        /// Lists every raster in the domain for the theme variable and third; a null or empty third
        /// selects the rasters stored with no third.
        /// </summary>
        public static List<IntraPlotRaster> LoadIntraPLotRasterIds(Guid? thirdId, Guid themeVariableId, BusinessResult businessResult, ConnectBase connect)
        {
            List<IntraPlotRaster> intraPlotRasters = new List<IntraPlotRaster>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   SELECT  Id, AspectId
                                    FROM    PV.IntraPlotRaster
                                    WHERE   DomainId = @DomainId
                                            AND VariableId = @ThemeVariableId ";
                // The SQL text and the parameter list branch on the same test, so @ThirdId is
                // declared only when the query uses it.
                if (GuidHelper.IsNullOrEmpty(thirdId))
                {
                    cmdText += @" AND ThirdId IS NULL;";
                }
                else
                {
                    cmdText += @" AND ThirdId = @ThirdId;";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (!GuidHelper.IsNullOrEmpty(thirdId))
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));

                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThemeVariableId", themeVariableId));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IntraPlotRaster raster = new IntraPlotRaster();
                            raster.IntraPlotRasterId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            raster.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                            intraPlotRasters.Add(raster);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return intraPlotRasters;
        }

        /// <summary>
        /// A raster counts as unused when no plot of its farm and harvest year is linked to any
        /// intra-plot data source. DeleteUnusedRasterWithTiles removes these rasters.
        /// </summary>
        public static List<IntraPlotRaster> LoadUnusedRasterIds(BusinessResult businessResult, ConnectBase connect)
        {
            List<IntraPlotRaster> intraPlotRasters = new List<IntraPlotRaster>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   SELECT Id, AspectId
                                    FROM PV.IntraPlotRaster Raster
                                    WHERE Raster.DomainId = @DomainId 
                                        AND NOT EXISTS (
                                                        SELECT 1 
                                                        FROM PV.IntraPlotDataSource_Plot IntraPlot
                                                        JOIN PV.Plot P on IntraPlot.PlotId = P.Id 
                                                            AND IntraPlot.DomainId = P.DomainId
                                                        WHERE Raster.DomainId = P.DomainId 
                                                            AND Raster.HarvestYearId = P.HarvestYearId 
                                                            AND Raster.FarmId = P.FarmId
                                                        );";
                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IntraPlotRaster raster = new IntraPlotRaster();
                            raster.IntraPlotRasterId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            raster.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                            intraPlotRasters.Add(raster);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return intraPlotRasters;
        }

        /// <summary>
        /// Selects rasters by farm. Null or empty input returns an empty list and runs no query.
        /// </summary>
        public static List<IntraPlotRaster> LoadIntraPLotRasterIdsFromFarmIds(IList<Guid> farmIds, BusinessResult businessResult, ConnectBase connect)
        {
            List<IntraPlotRaster> intraPlotRasters = new List<IntraPlotRaster>();

            if (farmIds == null || farmIds.Count == 0)
            {
                return intraPlotRasters;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   Select Id, AspectId
                                    FROM PV.IntraPlotRaster
                                    WHERE DomainId = @DomainId 
                                        AND FarmId IN (SELECT Id FROM @FarmIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IntraPlotRaster raster = new IntraPlotRaster();
                            raster.IntraPlotRasterId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            raster.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            intraPlotRasters.Add(raster);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return intraPlotRasters;
        }

        /// <summary>
        /// Works like the farm lookup but matches on ThirdId, so rasters with a NULL third are
        /// never returned here.
        /// </summary>
        public static List<IntraPlotRaster> LoadIntraPLotRasterIdsFromThirdIds(IList<Guid> thirdIds, BusinessResult businessResult, ConnectBase connect)
        {
            List<IntraPlotRaster> intraPlotRasters = new List<IntraPlotRaster>();

            if (thirdIds == null || thirdIds.Count == 0)
            {
                return intraPlotRasters;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   Select Id, AspectId
                                    FROM PV.IntraPlotRaster
                                    WHERE DomainId = @DomainId 
                                        AND ThirdId IN (SELECT Id FROM @ThirdIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IntraPlotRaster raster = new IntraPlotRaster();
                            raster.IntraPlotRasterId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            raster.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            intraPlotRasters.Add(raster);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return intraPlotRasters;
        }

        /// <summary>
        /// Inserts the rasters built by SearchMissingRaster and gives each the given third, theme
        /// variable and current domain. The list supplies id, harvest year, aspect id and farm
        /// through a table parameter. An empty list returns without opening a session.
        /// </summary>
        public static void SaveMissingIntraPlotRaster(IList<IntraPlotRaster> intraPlotRasters, Guid themeVariableId, Guid currentThird, BusinessResult businessResult, ConnectBase connect)
        {
            if (intraPlotRasters.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   INSERT INTO PV.IntraPlotRaster(Id,ThirdId,HarvestYearId,AspectId,VariableId,DomainId,FarmId)
                                                                SELECT  tp.IntraPlotRasterId, @ThirdId, tp.HarvestYearId, tp.AspectId, @ThemeVariableId, @DomainId, tp.FarmId
                                                                FROM @TempTable tp;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntraPlotRasterTableParameter("@TempTable", intraPlotRasters.ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", currentThird));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThemeVariableId", themeVariableId));

                    // One set-based INSERT writes all rows from the table parameter in a single
                    // statement.
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Removes every unused raster with its tiles and aspect inside one outer session. The
        /// nested calls receive session.Connection, so they run on the same connection before this
        /// session decides whether to Complete.
        /// </summary>
        public static void DeleteUnusedRasterWithTiles(ConnectBase connect, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The list is loaded once and reused for all three deletes, so they all act on the
                // same set of rasters.
                List<IntraPlotRaster> rasters = LoadUnusedRasterIds(businessResult, session.Connection);

                if (rasters.Count > 0)
                {
                    // Order matters: tiles go first, then raster rows. The aspect ids come from
                    // the list loaded earlier, so they are still known after the raster rows are
                    // gone.
                    DeleteIntraPLotRasterTiles(rasters, businessResult, session.Connection);
                    DeleteIntraPLotRasters(rasters, businessResult, session.Connection);
                    AspectDalService.DeleteAspects(rasters.Select(item => item.AspectId).ToList(), session.Connection as Connect, businessResult);
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Follows the same load-then-delete sequence as DeleteUnusedRasterWithTiles, choosing
        /// rasters through the given plots. An empty result makes both private delete methods
        /// return early.
        /// </summary>
        public static void DeleteIntraPLotRasterWithTilesFromPlotIds(IList<Guid> plotIds, BusinessResult businessResult, ConnectBase connect)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                List<IntraPlotRaster> rasters = LoadRasterIdsFromPlotIds(plotIds, businessResult, session.Connection);

                DeleteIntraPLotRasterTiles(rasters, businessResult, session.Connection);
                DeleteIntraPLotRasters(rasters, businessResult, session.Connection);
                AspectDalService.DeleteAspects(rasters.Select(item => item.AspectId).ToList(), session.Connection as Connect, businessResult);
                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes the rasters of one theme variable and third, with their tiles and aspects; a
        /// null or empty third targets rasters that have no third.
        /// </summary>
        public static void DeleteRasterWithTilesFromThirdIdandThemeVariableId(Guid? thirdId, Guid themeVariableId, BusinessResult businessResult, ConnectBase connect)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                List<IntraPlotRaster> rasters = LoadIntraPLotRasterIds(thirdId, themeVariableId, businessResult, session.Connection);

                DeleteIntraPLotRasterTiles(rasters, businessResult, session.Connection);
                DeleteIntraPLotRasters(rasters, businessResult, session.Connection);
                AspectDalService.DeleteAspects(rasters.Select(item => item.AspectId).ToList(), session.Connection as Connect, businessResult);

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes all rasters of the given farms with their tiles and aspects, in the same order
        /// as the other delete methods.
        /// </summary>
        public static void DeleteIntraPLotRasterFromFarmIds(IList<Guid> farmIds, BusinessResult businessResult, ConnectBase connect = null)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                List<IntraPlotRaster> rasters = LoadIntraPLotRasterIdsFromFarmIds(farmIds, businessResult, session.Connection);

                DeleteIntraPLotRasterTiles(rasters, businessResult, session.Connection);
                DeleteIntraPLotRasters(rasters, businessResult, session.Connection);
                AspectDalService.DeleteAspects(rasters.Select(item => item.AspectId).ToList(), session.Connection as Connect, businessResult);
                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes the rasters stored for the given thirds with their tiles and aspects; rasters
        /// without a third are not touched.
        /// </summary>
        public static void DeleteIntraPLotRasterFromThirdIds(IList<Guid> thirdIds, BusinessResult businessResult, ConnectBase connect)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                List<IntraPlotRaster> rasters = LoadIntraPLotRasterIdsFromThirdIds(thirdIds, businessResult, session.Connection);

                DeleteIntraPLotRasterTiles(rasters, businessResult, session.Connection);
                DeleteIntraPLotRasters(rasters, businessResult, session.Connection);
                AspectDalService.DeleteAspects(rasters.Select(item => item.AspectId).ToList(), session.Connection as Connect, businessResult);
                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Bulk-inserts all tiles of one generated raster through a table parameter and stamps each
        /// row with the current domain. Existing tiles of that raster are not removed first.
        /// </summary>
        public static void SaveIntraPLotRasterTile(IntraPlotRasterWithTiles generatedIntraTiles, ConnectBase connect, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   INSERT INTO PV.IntraPlotRasterTile (IntraPlotRasterId, TileIndex, DomainId, Image)
                                    SELECT IntraPlotRasterId, TileIndex, @DomainId, Image
                                    FROM @TempTable;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateIntraPlotRasterTileTableParameter("@TempTable", generatedIntraTiles));

                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Fills the tiles of raster addedIntraPlotRaster. It loads the numeric legend for the
        /// theme variable and third, reads each data source's geometries and theme values, classes
        /// them by legend interval and saves the rendered PNG tiles. A null or empty source list
        /// returns before any lookup. Unlike the other methods, it opens no session of its own and
        /// passes connect straight through.
        /// </summary>
        public static void ComputeRasterAndTile(IList<Guid> intraPlotDataSourceIds, string srsId, Guid themeVariableId, Guid thirdId, Guid addedIntraPlotRaster, BusinessResult businessResult, Connect connect)
        {
            if (intraPlotDataSourceIds == null || intraPlotDataSourceIds.Count == 0)
            {
                return;
            }

            NumericLegendDalService numericLegendDalService = new NumericLegendDalService();
            numericLegendDalService.Connect = connect;
            numericLegendDalService.Br = businessResult;

            // Item1 of the tuple is the legend id; only the first legend loaded for that id is
            // used.
            Tuple<Guid, bool> tuple = numericLegendDalService.GetNumericLegendId(themeVariableId, thirdId);
            NumericLegendSettings legend = numericLegendDalService.LoadNoSync(tuple.Item1.Yield().ToList())[0];

            // The variable's Theme decides which column of each data source holds the values to
            // class.
            LegendVariable variable = AspectDalService.GetVariables(themeVariableId.Yield(), connect, businessResult).First();

            List<GeometryIntraValueAssociation> geometryIntraValue = new List<GeometryIntraValueAssociation>();

			// Values from all data sources go into one list, so a single raster covers every
			// source.
			foreach (Guid intraPlotDataSourceId in intraPlotDataSourceIds)
			{
                // Each reader is disposed before the next data source is opened.
                using (IDataReader reader = IntraPlotDalService.LoadContent(intraPlotDataSourceId, CommandBehavior.Default, connect))
                {
                    int ordinalOfTheme = -1;
                    string columnName = EnumHelper.GetDataValue(variable.Theme);
                    // The column name is the data value attached to the Theme enum member; the
                    // value rows are read only when the ordinal is not negative.
                    ordinalOfTheme = reader.GetOrdinal(columnName);
                    if (ordinalOfTheme >= 0)
                    {
                        while (reader.Read())
                        {
                            GeometryIntraValueAssociation association = new GeometryIntraValueAssociation();
                            // Column 0 is read as WKB bytes and parsed in the given spatial
                            // reference.
                            byte[] wkb = reader[0] as byte[];
                            association.Geometry = GeometryBase.FromWKB(wkb, srsId);
                            // A NULL value leaves association.Value null. Such geometries stay in
                            // the list, but the tile builder skips them, so they are not drawn.
                            if (!reader.IsDBNull(ordinalOfTheme))
                                association.Value = reader.GetDouble(ordinalOfTheme);
                            geometryIntraValue.Add(association);
                        }
                    }
                }
            }

            // Tiles are built and saved for the raster id passed in, not for an id derived from
            // the data sources.
            SaveIntraPLotRasterTile(IntraPlotDataSourceTileBuilder(legend.Intervals, geometryIntraValue, addedIntraPlotRaster), connect, businessResult);
        }

        /// <summary>
        /// Deletes raster rows by id within the domain. Null or empty input returns before a
        /// session is opened.
        /// </summary>
        private static void DeleteIntraPLotRasters(IList<IntraPlotRaster> intraPlotRasters, BusinessResult businessResult, ConnectBase connect)
        {
            if (intraPlotRasters == null || intraPlotRasters.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"   DELETE PV.IntraPlotRaster
                                    WHERE DomainId = @DomainId 
                                        AND Id IN (SELECT Id FROM @IntraPLotRasterIds);";
                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Only the raster ids are sent; the aspect ids are handled separately by
                    // AspectDalService.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IntraPLotRasterIds", intraPlotRasters.Select(item => item.IntraPlotRasterId).ToList()));

                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes every tile of the listed rasters. The public delete methods call it before
        /// DeleteIntraPLotRasters.
        /// </summary>
        private static void DeleteIntraPLotRasterTiles(IList<IntraPlotRaster> intraPlotRasters, BusinessResult businessResult, ConnectBase connect)
        {
            if (intraPlotRasters == null || intraPlotRasters.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmdText = @"  DELETE PV.IntraPlotRasterTile
                                    WHERE DomainId = @DomainId 
                                        AND IntraPLotRasterId IN (SELECT Id FROM @IntraPLotRasterIds);";
                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IntraPLotRasterIds", intraPlotRasters.Select(item => item.IntraPlotRasterId).ToList()));

                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Orders legend intervals by Min. A null Min counts as the constant below, so an interval
        /// with no lower bound sorts before the bounded ones.
        /// </summary>
        private class IntervalComparer : IComparer<NumericLegendInterval>
        {
            /// <summary>
            /// Used in comparisons whenever an interval's Min is null.
            /// </summary>
            private const decimal _minValue = -39614081257132168796771975168m;

            public int Compare(NumericLegendInterval x, NumericLegendInterval y)
            {
                // Math.Sign turns the decimal difference into -1, 0 or 1 for the sort and the
                // search.
                return Math.Sign((x.Min ?? _minValue) - (y.Min ?? _minValue));
            }
        }

        /// <summary>
        /// Turns classed geometries into PNG tiles drawn on a 256 by 256 bitmap. It sorts a copy of
        /// the legend intervals and finds each value's interval by binary search. It then draws
        /// each geometry with that interval's fill colour on one sheet and renders every tile index
        /// returned by GetTileIndices.
        /// </summary>
        private static IntraPlotRasterWithTiles IntraPlotDataSourceTileBuilder(List<NumericLegendInterval> intervals, List<GeometryIntraValueAssociation> geometryIntraValueAssociation, Guid intraPlotRasterId)
        {
            IntraPlotRasterWithTiles result = new IntraPlotRasterWithTiles();
            // The list is copied before sorting so the legend's own Intervals list keeps its
            // order.
            intervals = intervals.ToList();
            IntervalComparer intervalComparer = new IntervalComparer();
            intervals.Sort(intervalComparer);
            // When the last interval has no Max, an interval with a very large Min is added after
            // it. This gives the search a slot past the open top interval, so the step-back below
            // can land on it. Example: with mins 0, 10 and 20 and the last interval open, a value
            // of 25 falls at index 3, the added interval; it compares greater, so the index steps
            // back to the interval starting at 20.
            if (intervals.Count != 0 && intervals[intervals.Count - 1].Max == null)
                intervals.Add(new NumericLegendInterval { Min = 39614081257132168796771975168m });

            using (DrawBitmap map = new DrawBitmap(new System.Drawing.Size(256, 256)))
            {
                // Transparent background with no scale bar or grid, so the tiles hold only the
                // filled geometries.
                map.Engine.Content.Settings.BackgroundColor = System.Drawing.Color.Transparent;
                map.Engine.Content.Settings.ScaleBar.Visible = false;
                map.Engine.Content.Settings.Grid.Visible = false;
                map.Engine.ToolManager.Zoom.ZoomToFitAdjust = 1;

                // All geometries go onto one sheet; GetTileIndices and HasIntra later search this
                // sheet to decide which tiles to render.
                SheetRef sheet = map.Engine.Content.Map.Sheets.Add(Guid.NewGuid());
                foreach (GeometryIntraValueAssociation association in geometryIntraValueAssociation)
                {
                    // Geometries with no value, or with a value that fits no interval, are never
                    // added to the sheet.
                    Guid aspectId = Guid.Empty;
                    if (association.Value != null)
                    {
                        NumericLegendInterval findItem = new NumericLegendInterval();
                        findItem.Min = (decimal)association.Value.Value;
                        int lower_bound = intervals.LowerBound(findItem, 0, intervals.Count, intervalComparer);
                        // The search runs off the end when the value is above every Min. If the
                        // last interval has a Max and the value is below it, the index moves back
                        // to that interval. A value at or above that Max stays at Count and is
                        // skipped.
                        if (lower_bound == intervals.Count && intervals.Count != 0 && findItem.Min < intervals[intervals.Count - 1].Max)
                            --lower_bound;
                        if (lower_bound != intervals.Count)
                        {
                            // The interval found may start above the value; then the value belongs
                            // to the previous interval. Example: with mins 0, 10 and 20, the value
                            // 15 lands on Min 20, which compares greater, so the index becomes 1
                            // (Min 10). A value of exactly 20 compares equal and stays in the
                            // interval that starts at 20.
                            if (intervalComparer.Compare(intervals[lower_bound], findItem) > 0)
                                 --lower_bound;
                            // A value below the first Min steps back to -1 and is not drawn,
                            // unless the first interval has a null Min, which sorts lowest and
                            // catches it.
                            if (lower_bound >= 0)
                            {
                                NumericLegendInterval numericLegend = intervals[lower_bound];
                                aspectId = numericLegend.Aspect.Id;
                                // Each aspect is added to the map content once, with the
                                // interval's fill colour and a transparent line style, so no
                                // outline is drawn.
                                if (!map.Engine.Content.Aspects.Contains(aspectId))
                                {
                                    AspectRef aspect = map.Engine.Content.Aspects.Add(aspectId);
                                    aspect.Surface = new AspectSurfaceRef();
                                    aspect.Surface.FillColor = numericLegend.Aspect.AspectSurface.FillColor;
                                    aspect.Surface.LineStyle = Lanlavik.IC.Core.Representation.LineStyle.Transparent;
                                }

                                // Multi-part geometries are split into their parts; each part is
                                // cloned into its own GeoObject with a new id and the interval's
                                // aspect.
                                sheet.AddRange(association.Geometry.AsCollectionables().Select(g => new GeoObject(Guid.NewGuid(), ((GeometryBase)g).Clone(), aspectId)));
                            }
                        }
                    }
                }

                // Tile indices and their extents come from the spherical Mercator world tile
                // schema.
                TileSchema schema = TileSchema.CreateSphericalMercatorWorldSchema();
                List<IntraPlotTile> intraPlotTiles = new List<IntraPlotTile>();
                foreach (TileIndex index in GetTileIndices(sheet, schema))
                {
                    IntraPlotTile intraPlotTile = new IntraPlotTile();
                    intraPlotTile.TileIndex = index;

                    TileIndex tileIDx = index;
                    Rectangle2d rect = schema.GetTileExtent(tileIDx);

                    // Each tile is drawn by zooming the bitmap to that tile's extent, drawing, and
                    // then encoding the result as PNG bytes.
                    map.Engine.ToolManager.Zoom.ZoomToFit(rect);

                    map.Draw();

                    using (System.Drawing.Bitmap bitmap = map.GetBitmap())
                    {
                        // get image in stream
                        using (MemoryStream stream = new MemoryStream())
                        {
                            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            intraPlotTile.Image = stream.ToArray();
                        }
                    }

                    intraPlotTiles.Add(intraPlotTile);
                }

                // When no tile index holds a geometry, the Tiles list is empty; the raster id is
                // still set, and the later insert writes no rows.
                result.IntraPlotRasterId = intraPlotRasterId;
                result.Tiles = intraPlotTiles;
            }


            return result;
        }

        /// <summary>
        /// Collects the tile indices to render. It starts from the tiles at the first configured
        /// level that cover the sheet's bounds and hold geometry, then walks child tiles
        /// depth-first down to the last configured level, skipping children without geometry. Only
        /// indices whose level is in the configured set are kept, and post-order yields each tile
        /// after its children.
        /// </summary>
        private static IEnumerable<TileIndex> GetTileIndices(SheetRef intraSheet, TileSchema schema)
        {
            int[] intraPlotTileLevels = MapHelper.GetIntraPlotTileLevels();
            var levels = new HashSet<int>(intraPlotTileLevels);
            // The first entry of the level array is used as the top level and the last as the
            // deepest, so the array must be ordered from coarse to fine.
            int minLevel = intraPlotTileLevels[0];
            int bottomLevel = intraPlotTileLevels[intraPlotTileLevels.Length - 1];
            Rectangle2d rect = intraSheet.Bounding.Rect;
            // Levels between configured ones are still walked to reach deeper tiles but are
            // dropped by the final filter; for example, with levels 12, 14 and 16, levels 13 and
            // 15 are traversed but not rendered.
            return schema.GetTilesInView(rect, minLevel).Select(item => item.Tile)
                         .Where(idx => HasIntra(intraSheet, idx, schema))
                         .DepthFirstPostOrder(idx => idx.Level != bottomLevel ?
                            idx.GetDownTileIndexes().Where(idx2 => HasIntra(intraSheet, idx2, schema)) : Array.Empty<TileIndex>())
                         .Where(idx => levels.Contains(idx.Level));
        }

        /// <summary>
        /// True when a search of the sheet over the tile's extent returns any geometry; order is
        /// not needed because only existence is tested.
        /// </summary>
        private static bool HasIntra(SheetRef intraSheet, TileIndex idx, TileSchema schema)
        {
            Rectangle2d extent = schema.GetTileExtent(idx);
            return intraSheet.Search(extent, Lanlavik.IC.Core.GeometryOrder.NotOrdered).Any();
        }
    }
}
