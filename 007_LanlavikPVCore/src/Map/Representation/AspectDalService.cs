using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.SqlParsing;
using Lanlavik.PV.Common.Sync;
using LineStyle = Lanlavik.IC.Core.Representation.LineStyle;
using ColorConverter = Lanlavik.PV.Common.ColorConverter;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary> Permet de sauvegarder l'affichage spécifique d'un objet cartographique </summary>


    public class AspectDalService : IAspectDataAccess
    {
        /// <summary>
        /// Sync context handed to SyncSqlQueryService.LockRecordWithSyncContext by both lock
        /// helpers. It is only read when UpdateAspects is asked to lock, so instances built without
        /// it can still add, load, delete and copy aspects.
        /// </summary>
        public SyncConcept SyncConcept { get; set; }

        /// <summary>
        /// Leaves SyncConcept null. CreateAndSaveMissingIntraPlotRasterAspects uses this form
        /// because it only calls AddAspects, which takes no lock.
        /// </summary>
        public AspectDalService() { }
        
        /// <summary>
        /// Use this form when UpdateAspects will be called with lockMainConcept set, since the lock
        /// calls pass this value on.
        /// </summary>
        public AspectDalService(SyncConcept syncConcept)
        {
            SyncConcept = syncConcept;
        }

        #region IAspectDataAccess Members

        /// <summary>
        /// Returns one entry for each map object the chosen path can resolve, keyed by map object
        /// id with the aspect id as value. tbl is passed to the extractor factory only, and the
        /// raster path ignores it.
        /// </summary>
        public Dictionary<Guid, Guid> GetAspectIds(List<Guid> mapObjectIds, SheetBusinessKindKind sheetBusinessKindKind, Guid mapSheetSettingsId, Guid themeVariableId, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.None)
        {
            // A missing result object is replaced with a local one, so errors recorded during this
            // call are then not visible to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty list returns at once, before any connection is opened or any legend
            // variable is read.
            if (mapObjectIds.Count == 0)
            {
                return new Dictionary<Guid, Guid>();
            }

            // This overload owns its connection: it opens a new Connect and disposes it when the
            // using block ends, so callers cannot pass in a connection for it to use.
            using (var connect = new Connect())
            {
                connect.Open();

                // First throws if the theme variable is not a legend variable in the Lanlavik
                // domain.
                LegendVariable variable = GetVariables(themeVariableId.Yield(), connect, businessResult).First();
                // The third id read for the sheet settings feeds both paths. It filters raster
                // records on the raster path and is set on the factory for the extractor path.
                Guid thirdId = MapDalService.GetThirdIdFromMapSheetSettings(mapSheetSettingsId, connect, businessResult);
                // Only an IntraPlotRaster theme kind on a Thematic sheet takes the raster path. An
                // IntraPlotRaster variable on any other sheet kind goes to the extractor like
                // every other variable.
                if (variable.ThemeKind == ThemeKind.IntraPlotRaster && sheetBusinessKindKind == SheetBusinessKindKind.Thematic)
                {
                    // Finds the rasters missing for these objects through
                    // IntraPlotRasterDalService, stores an aspect and a raster record for each,
                    // and returns the rasters it added.
                    var missingRaster = AddMissingIntraPlotRaster(mapObjectIds, themeVariableId, thirdId, connect, businessResult);

                    // Tiles are computed only for the rasters just added, not for those that were
                    // already stored.
                    if (missingRaster.Count > 0)
                    {
                        RasterStreamingService.ComputeIntraPlotRasterTile(mapObjectIds, themeVariableId, thirdId, missingRaster, connect, businessResult);
                    }

                    // Reads the aspect of each map object from the raster records. Objects whose
                    // plot has no data source get variable.DefaultAspectId, which is Guid.Empty
                    // when the current domain has no default row for the variable.
                    return LoadIntraPlotRasterAspects(variable.Id, mapObjectIds, thirdId, variable.DefaultAspectId, connect, businessResult);
                }

                // The factory carries everything the extractor needs apart from the variable: the
                // open connection, the result object, the sheet kind, the map object table and the
                // third.
                var f = new ExtractorFactory {
                    Connect = connect,
                    Br = businessResult,
                    SheetBusinessKind = sheetBusinessKindKind,
                    MapObjectTable = tbl,
                    ThirdId = thirdId
                };
                // Make chooses the extractor from the variable, and the extractor is disposed as
                // soon as the dictionary has been built.
                using (var extractor = f.Make(variable))
                {
                    // ToDictionary copies the extracted pairs into a new dictionary. It throws
                    // ArgumentException if the extractor yields the same map object id twice.
                    return extractor.Extract(mapObjectIds).ToDictionary(item => item.Key, item => item.Value);
                }
            }
        }

        /// <summary>
        /// Obtenir le(s) id(s) de(s) l'aspect(s) selon les objets cartographiques
        /// </summary>
        /// <param name="connect">Connexion</param>
        /// <param name="mapSheetSettingsId">Theme</param>
        /// <param name="selectResquest">Clause select avec identifiant de l'objet cartographique peux contenir plusieurs colonnes</param>
        /// <param name="fromRequest">Clause from</param>
        /// <param name="whereRequest">Clause where</param>
        /// <param name="sqlParams">Variables de la requête avec leurs valeurs</param>
        /// <param name="br">BusinessResult du service</param>
        public Dictionary<Guid, Guid> GetAspectIds(Connect connect, Guid mapSheetSettingsId, SheetBusinessKindKind sheetBusinessKindKind, string selectResquest, string fromRequest, string whereRequest, List<SqlParameter> sqlParams, BusinessResult br)
        {
            // With a null br, errors stay in a local object the caller never sees, as in the other
            // overload.
            if (br == null)
            {
                br = new BusinessResult();
            }

            // Récupération de l'identifiant du thème
            Guid themeVariableId = GetLegendVariableIdFromMapSheetSettings(mapSheetSettingsId, connect, br);
            // Filled from the caller's query and then handed to the list-based overload, which
            // opens its own connection for the rest of the work.
            List<Guid> mapObjectIds = new List<Guid>();
            // The three clauses are joined with no separator, so each must bring its own leading
            // or trailing whitespace. For example, "SELECT MapObjectId" + "FROM X" would give
            // "SELECT MapObjectIdFROM X".
            using (SqlCommand cmd = connect.CreateSqlCommand(selectResquest + fromRequest + whereRequest))
            {
                // The caller's parameter objects are attached to this command directly, not
                // copied.
                cmd.Parameters.AddRange(sqlParams.ToArray());

                SqlQueryService.CompleteQuery(cmd, string.Empty, string.Empty);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the MapObjectId column is read, so the select clause must return a
                        // column with that name. Any other selected columns are ignored.
                        mapObjectIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"));
                    }
                }

                // An ADO.NET SqlParameter can belong to only one parameter collection at a time,
                // so clearing here frees the caller's parameters for use on another command.
                cmd.Parameters.Clear();
            }

            // The map object table argument is left at its default, MapObjectTables.None.
            return GetAspectIds(mapObjectIds, sheetBusinessKindKind, mapSheetSettingsId, themeVariableId, br);
        }

        /// <summary>
        /// Loads the legend variables for the given ids. Ids that match nothing are left out of the
        /// result, not reported as errors. The default aspect is read from the current domain, and
        /// the variable itself from the Lanlavik domain.
        /// </summary>
        public static List<LegendVariable> GetVariables(IEnumerable<Guid> ids, Connect connect, BusinessResult br)
        {
            // Only rows found are added, so the list can be shorter than ids. Its order follows
            // the rows returned, not the order of ids.
            var legendVariables = new List<LegendVariable>();

            // The variable and its code come from the domain given by @LanlavikDomainId, while the
            // default aspect is left-joined from the current domain. A variable with no default
            // row still comes back, with a NULL DefaultAspectId.
            string q = @"
SELECT 
    LV.VariableId, 
    LV.BDDAspectIdPath, 
    LV.BDDAspectLabelPath, 
    LVDA.AspectId AS DefaultAspectId, 
    V.Code,
    LV.ThemeKindId,
    " + SqlQueryService.GetResourceStringFromTarget("V.ResourceId", "Name") + @"
FROM PV.LegendVariable LV
    INNER JOIN PV.Variable V ON LV.DomainId = V.DomainId AND LV.VariableId = V.Id
    LEFT OUTER JOIN PV.LegendVariable_DefaultAspect LVDA ON LVDA.DomainId = @DomainId AND LV.VariableId = LVDA.LegendVariableId
WHERE LV.DomainId = @LanlavikDomainId AND LV.VariableId IN (SELECT Id FROM @VariableIds)
";
            // The session and the command are both disposed at the end of this block. The
            // session's handler type decides how data access exceptions are reported into br.
            using (var session = new DataAccessSession<Progiciel.Data.SqlClient.DataAccessExceptionHandler>(connect, br))
            using (var command = session.CreateSqlCommand(q))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                // All ids travel in one table-valued parameter, so one round trip serves any
                // number of ids. An empty sequence yields an empty list.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VariableIds", ids));

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var variable = new LegendVariable { 
                            Id = reader.GetValue<Guid>("VariableId"),
                        };

                        // Both path columns are read as null when the database value is NULL,
                        // which leaves the matching AST property unset below.
                        string bddAspectLabelPath = reader.GetValue<string>("BDDAspectLabelPath", null);
                        string bddAspectIdPath = reader.GetValue<string>("BDDAspectIdPath", null);
                        // Guid.Empty stands for no default aspect in the current domain.
                        // LoadIntraPlotRasterAspects hands this value out as the fallback aspect.
                        variable.DefaultAspectId = reader.GetValue<Guid>("DefaultAspectId", Guid.Empty);
                        // The theme is derived from the variable's code, which is read as null
                        // when the column is NULL.
                        variable.Theme = MapHelper.GetThemeFromCode(reader.GetValue<string>("Code", null));
                        // The stored id is cast straight to ThemeKind with no range check.
                        // GetAspectIds compares the result with ThemeKind.IntraPlotRaster to pick
                        // its path.
                        variable.ThemeKind = (ThemeKind)reader.GetValue<int>("ThemeKindId");
                        variable.Name = reader.GetValue<string>("Name", null);

                        // A path that fails to parse makes BuildAst throw ArgumentException. That
                        // leaves this method before any remaining rows are read and before the
                        // session is completed.
                        if (bddAspectLabelPath != null)
                        {
                            variable.AspectLabelPathAst = BuildAst(bddAspectLabelPath);
                        }

                        if (bddAspectIdPath != null)
                        {
                            variable.AspectIdPathAst = BuildAst(bddAspectIdPath);
                        }

                        legendVariables.Add(variable);
                    }
                }

                // The session is completed only if br reports success, and this also counts
                // failures that were recorded in br before this method was called.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return legendVariables;
        }

        /// <summary>
        /// Parses a stored SQL expression into an AST, starting at token zero. The parser's syntax
        /// error text is not kept, and a null result becomes an ArgumentException naming the
        /// sqlExpression parameter.
        /// </summary>
        private static AstNode BuildAst(string sqlExpression)
        {
            int idx = 0;
            string syntaxError;
            AstNode aspectNode = SqlExpressionParser.TryParse(Tokenizer.Tokenize(sqlExpression), ref idx, out syntaxError);
            if (aspectNode == null) throw new ArgumentException("Parse failed.", "sqlExpression");
            return aspectNode;
        }

        /// <summary>
        /// Returns the theme variable of one map sheet settings row in the current domain, or
        /// Guid.Empty when no row matches.
        /// </summary>
        private static Guid GetLegendVariableIdFromMapSheetSettings(Guid mapSheetSettingsId, Connect connect, BusinessResult businessResult)
        {
            Guid themeVariableId = Guid.Empty;
            // The session reports SQL errors into businessResult through its handler type. It is
            // completed only when businessResult still reports success.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string q = @"
SELECT ThemeVariableId
FROM PV.MapSheetSettings
WHERE DomainId = @DomainId AND Id = @MapSheetSettingsId;";

                using (var cmd = session.CreateSqlCommand(q))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapSheetSettingsId", mapSheetSettingsId));

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read, and Guid.Empty stays the result when there
                        // is none.
                        if (reader.Read()) 
                        {
                            themeVariableId = SqlQueryService.GetGuidFromDataReader(reader, "ThemeVariableId");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return themeVariableId;
        }

        /// <summary>
        /// recupere aspect par defaut d'un objet cartographique suivant l'affectation de l'objet cartographique
        /// </summary>
        /// <param name="themeVariableId">identifiant du theme</param>
        public static Guid GetDefaultAspectId(Connect connect, Guid themeVariableId, BusinessResult businessResult)
        {
            // Stays Guid.Empty unless a row is read, so a caught SqlException also yields
            // Guid.Empty.
            Guid aspectId = Guid.Empty;

            // The argument is replaced with a fresh object here. The NotExistError added below and
            // any analysed SqlException are therefore recorded only in this local result, not in
            // the caller's.
            businessResult = new BusinessResult();
            string query = @"SELECT   PV.LegendVariable_DefaultAspect.AspectId
                            FROM PV.LegendVariable_DefaultAspect
                                WHERE PV.LegendVariable_DefaultAspect.LegendVariableId = @VariableId
                            AND  (PV.LegendVariable_DefaultAspect.DomainId = @DomainId)";

            // DalHelper supplies the connection this query runs on. The finally block hands it
            // back through DisposeConnectLocal, paired with the original connect, on every exit
            // path including the early return.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", themeVariableId));

                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read. If the variable has several default
                        // rows in the domain, the one returned first is used.
                        if (reader.Read())
                        {
                            aspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                        }
                        else
                        {
                            // A variable with no default row in the current domain is reported as
                            // NotExistError with an empty message, and Guid.Empty is returned.
                            businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError, string.Empty);
                            return Guid.Empty;
                        }
                    }

                }
                catch (SqlException sqlException)
                {
                    // The handler turns the SqlException into errors on the local result, and
                    // execution falls through to return Guid.Empty.
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return aspectId;
        }

        /// <summary>
        /// Returns the subset of aspectIds that already have a PV.Aspect row in the given domain,
        /// in the order the server returns them. Callers must not rely on that order; AddAspects
        /// sorts the list itself before searching it.
        /// </summary>
        public static List<Guid> GetExistingIds(IEnumerable<Guid> aspectIds, int domainId, ConnectBase connect, BusinessResult br)
        {
            var res = new List<Guid>();
            // The ids go in as a table-valued parameter, so one query checks any number of ids.
            const string q = @"
SELECT PV.Aspect.Id FROM PV.Aspect WHERE PV.Aspect.DomainId = @DomainId AND PV.Aspect.Id IN (SELECT Id FROM @Ids)
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Aspect>>(connect, br))
            using (var cmd = session.CreateSqlCommand(q))
            {
                cmd.SetParam("DomainId", domainId);
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", aspectIds));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) {
                        // IN matches each stored row once, however often its id is listed. For
                        // example, input [A, A, B] with only A stored returns [A].
                        res.Add(reader.GetValue<Guid>("Id"));                    
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return res;
        }

        /// <summary>
        /// Inserts the given aspects into domainId in one session and returns a new BusinessResult
        /// holding any errors from that work. Aspects already stored in that domain are skipped,
        /// not updated.
        /// </summary>
        public BusinessResult AddAspects(IEnumerable<Aspect> aspects, int domainId, ConnectBase connect)
        {
            var br = new BusinessResult();

            // aspects is enumerated several times: here, for the id list, and while filling the
            // tables. A lazily computed sequence is therefore evaluated once per pass.
            if (!aspects.Any())
            {
                return br;
            }
   
            // The existence check shares br with the inserts, so an error here keeps the final
            // session from being completed.
            var existingIds = GetExistingIds(aspects.Select(item => item.Id), domainId, connect, br);
            // Sorted because InitializeDataTables uses List.BinarySearch, which gives correct
            // answers only on a sorted list.
            existingIds.Sort();

            // Six in-memory tables, one per target table. Their columns must match the
            // user-defined table types named in the inserts below, and all six are disposed when
            // the block ends.
            using (DataTable aspectTbl = AspectDataTable.CreateAspect())
            using (DataTable pointAspectTbl = AspectDataTable.CreatePointAspect())
            using (DataTable lineAspectTbl = AspectDataTable.CreateLineAspect())
            using (DataTable surfaceAspectTbl = AspectDataTable.CreateSurfaceAspect())
            using (DataTable penTbl = AspectDataTable.CreatePen())
            using (DataTable brushTbl = AspectDataTable.CreateBrush()) {

                // The tables are filled before any SQL runs, so each of the six statements below
                // moves one whole batch.
                InitializeDataTables(aspects, domainId, existingIds, aspectTbl, pointAspectTbl, lineAspectTbl, surfaceAspectTbl, penTbl, brushTbl);

                // All six inserts run in this one session, which is completed only at the end and
                // only if br still reports success.
                using (var session = new DataAccessSession<SqlDataExceptionHandler<Aspect>>(connect, br))
                {
                    // Brush and pen rows are written first and aspect rows next, ahead of the
                    // surface, line and point rows that carry the same ids.
                    string q = @"
INSERT INTO PV.Brush (Id, DomainId, BrushPatternId, BackgroundColor, PatternColor)
SELECT Id, DomainId, BrushPatternId, BackgroundColor, PatternColor
FROM @Brushes;";

                    using (var cmd = session.CreateSqlCommand(q))
                    {
                        // The DataTable is sent as a table-valued parameter of type
                        // PV.BrushTableType. When no new aspect has a surface the table is empty
                        // and the SELECT inserts no rows.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Brushes", "PV.BrushTableType", brushTbl));
                        cmd.ExecuteNonQuery();
                    }

                    q = @"
INSERT INTO PV.Pen (Id, DomainId, PenStyleId, Color, Width)
                    SELECT Id, DomainId, PenStyleId, Color, Width
                    FROM @Pens;";

                    using (var cmd = session.CreateSqlCommand(q))
                    {
                        // Pens come only from surface parts, so penTbl holds one row for each new
                        // aspect that has a surface.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Pens", "PV.PenTableType", penTbl));
                        cmd.ExecuteNonQuery();
                    }

                    q = @"
INSERT INTO PV.Aspect (Id, DomainId)
                    SELECT Id, DomainId
                    FROM @Aspects;";

                    using (var cmd = session.CreateSqlCommand(q))
                    {
                        // Holds one row for each new aspect that has at least one part. Aspects
                        // with no part never reach this table.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Aspects", "PV.AspectTableType", aspectTbl));
                        cmd.ExecuteNonQuery();
                    }

                    q = @"
INSERT INTO PV.SurfaceAspect (SurfaceAspectId, DomainId, BrushId, PenId)
                    SELECT SurfaceAspectId, DomainId, BrushId, PenId
                    FROM @SurfaceAspects;";

                    using (var cmd = session.CreateSqlCommand(q))
                    {
                        // Each surface row links an aspect id to the pen and brush ids taken from
                        // its AspectSurface, which the two statements above inserted.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@SurfaceAspects", "PV.SurfaceAspectTableType", surfaceAspectTbl));
                        cmd.ExecuteNonQuery();
                    }

                    q = @"
INSERT INTO PV.LineAspect (LineAspectId, DomainId, PenStyleId, InsideColor, InsideWidth, OutsideColor, OutSideWidth)
                    SELECT LineAspectId, DomainId, PenStyleId, InsideColor, InsideWidth, OutsideColor, OutSideWidth
                    FROM @LineAspects;";

                    using (var cmd = session.CreateSqlCommand(q))
                    {
                        // Line rows come straight from each AspectLine and are keyed by the
                        // aspect's id.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@LineAspects", "PV.LineAspectTableType", lineAspectTbl));
                        cmd.ExecuteNonQuery();
                    }

                    q = @"
INSERT INTO PV.PointAspect (PointAspectId, DomainId, ImageId, Color, Size, DisplayMode)
                    SELECT PointAspectId, DomainId, ImageId, Color, Size, DisplayMode
                    FROM @PointAspects;";

                    using (var cmd = session.CreateSqlCommand(q))
                    {
                        // Point rows, one for each new aspect with an AspectPoint.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PointAspects", "PV.PointAspectTableType", pointAspectTbl));
                        cmd.ExecuteNonQuery();
                    }

                    // Checked after all six statements, so a failure anywhere, including in
                    // GetExistingIds, leaves the session uncompleted.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Adds one row per new aspect and per part to the matching tables. For example, an aspect
        /// with a surface and a line adds one aspect row, one surface row, one pen row, one brush
        /// row and one line row.
        /// </summary>
        private static void InitializeDataTables(
            IEnumerable<Aspect> aspects, 
            int domainId, 
            List<Guid> existingIds, 
            DataTable aspectTbl, 
            DataTable pointAspectTbl, 
            DataTable lineAspectTbl, 
            DataTable surfaceAspectTbl,
            DataTable penTbl,
            DataTable brushTbl)
        {
            foreach (var aspect in aspects) {                
            
                // existingIds must be sorted. A non-negative index means the id is already stored,
                // so the whole aspect, parts included, is skipped.
                if (existingIds.BinarySearch(aspect.Id) >= 0) continue;

                // An aspect with no part adds no row at all, not even to the aspect table, so this
                // path does not store it.
                if (aspect.AspectSurface == null && aspect.AspectPoint == null && aspect.AspectLine == null)
                {
                    continue;
                }

                // The aspect row is added only once at least one part is known to exist.
                AspectDataTable.InsertAspect(aspectTbl, domainId, aspect);

                // A surface part needs three rows: the surface link plus its own pen and brush,
                // which use PenId and BrushId from the AspectSurface.
                if (aspect.AspectSurface != null)
                {
                    AspectDataTable.InsertSurfaceAspect(surfaceAspectTbl, domainId, aspect.AspectSurface);
                    AspectDataTable.InsertPen(penTbl, domainId, aspect.AspectSurface);
                    AspectDataTable.InsertBrush(brushTbl, domainId, aspect.AspectSurface);
                }

                // The line row does not depend on the surface rows; an aspect can carry any mix of
                // the three parts.
                if (aspect.AspectLine != null)
                {
                    AspectDataTable.InsertLineAspect(lineAspectTbl, domainId, aspect.AspectLine);
                }

                if (aspect.AspectPoint != null)
                {
                    AspectDataTable.InsertPointAspect(pointAspectTbl, domainId, aspect.AspectPoint);
                }
            }
        }
        #endregion

        /// <summary>
        /// Inserts the pen, brush and surface rows for one aspect in one batch, in that order, and
        /// a null domainId falls back to the current domain. The returned result is new and nothing
        /// is added to it, so SQL failures reach the caller as exceptions.
        /// </summary>
        private static BusinessResult AddAspectSurface(Aspect aspect, int? domainId, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            string query = @"   INSERT INTO PV.Pen (Id, 
                                                    DomainId, 
                                                    PenStyleId, 
                                                    Color, 
                                                    Width)
                                VALUES  (   @PenId, 
                                            @DomainId, 
                                            @PenStyleId, 
                                            @PenColor, 
                                            @PenWidth);

                                INSERT INTO PV.Brush (  Id, 
                                                        DomainId, 
                                                        BrushPatternId, 
                                                        BackgroundColor, 
                                                        PatternColor)
                                VALUES (    @BrushId, 
                                            @DomainId, 
                                            @BrushPatternId, 
                                            @BackgroundColor, 
                                            @PatternColor);

                                INSERT INTO PV.SurfaceAspect (  SurfaceAspectId, 
                                                                DomainId, 
                                                                BrushId, 
                                                                PenId)
                                VALUES (    @AspectId,
                                            @DomainId, 
                                            @BrushId, 
                                            @PenId);";
            // All three statements share @DomainId, @PenId and @BrushId, which ties the surface
            // row to the pen and brush written just before it.
            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                // Passing a domain writes the rows there. UpdateAspects passes null, so the
                // surfaces it re-adds go to the current domain.
                if (domainId.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId.Value));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                }
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));
                // The pen style goes through AspectDataTable.LineStyleToInt32, the same conversion
                // UpdateAspectSurface uses for the pen.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenStyleId", AspectDataTable.LineStyleToInt32(aspect.AspectSurface.LineStyle)));
                // Colors are stored as integers produced by ColorConverter.FromColor, and the Load
                // methods turn them back with ColorConverter.FromInt.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenColor", ColorConverter.FromColor(aspect.AspectSurface.LineColor)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenWidth", aspect.AspectSurface.LineWidth));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PenId", aspect.AspectSurface.PenId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@BrushId", aspect.AspectSurface.BrushId));
                // IdNoBrush and Guid.Empty are both stored as a NULL pattern. LoadSurfaceAspects
                // turns a NULL pattern back into IdNoBrush.
                if (aspect.AspectSurface.BrushPattern.Id == BrushPattern.IdNoBrush || aspect.AspectSurface.BrushPattern.Id == Guid.Empty)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BrushPatternId", null));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BrushPatternId", aspect.AspectSurface.BrushPattern.Id));
                }
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BackgroundColor", ColorConverter.FromColor(aspect.AspectSurface.FillColor)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PatternColor", ColorConverter.FromColor(aspect.AspectSurface.PatternColor)));
                cmd.ExecuteNonQuery();
            }
            return businessResult;
        }

        /// <summary>
        /// Inserts the line row for one aspect, keyed by the aspect id. As with the surface insert,
        /// the returned result has nothing added to it.
        /// </summary>
        private static BusinessResult AddAspectLine(Aspect aspect, int? domainId, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            string query = @"   INSERT INTO PV.LineAspect( LineAspectId, 
                                                            DomainId, 
                                                            PenStyleId, 
                                                            InsideColor, 
                                                            InsideWidth, 
                                                            OutsideColor, 
                                                            OutSideWidth)
                                VALUES (@AspectId,
                                        @DomainId, 
                                        @PenStyleId, 
                                        @InsideColor, 
                                        @InsideWidth, 
                                        @OutsideColor, 
                                        @OutsideWidth);";
            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                if (domainId.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId.Value));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                }
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));
                // The line style is cast straight to int here, not passed through LineStyleToInt32
                // as surface pens are. LoadLineAspects reads it back through PVLineStyle.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenStyleId", (int)aspect.AspectLine.LineStyle));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@InsideColor", ColorConverter.FromColor(aspect.AspectLine.LineColor)));
                // Widths are sent as doubles. LoadLineAspects reads InsideWidth back as a decimal
                // and converts it.
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@InsideWidth", aspect.AspectLine.LineWidth));
                // The stored line's outside color comes from the aspect's BackgroundColor, and
                // LoadLineAspects maps OutsideColor back to BackgroundColor.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OutsideColor", ColorConverter.FromColor(aspect.AspectLine.BackgroundColor)));
                // The outside width takes the same LineWidth value as the inside width, so both
                // columns hold one number. For example, LineWidth 1.5 stores 1.5 in both
                // InsideWidth and OutSideWidth.
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@OutSideWidth", aspect.AspectLine.LineWidth));
                cmd.ExecuteNonQuery();
            }
            return businessResult;
        }

        /// <summary>
        /// Inserts the point row for one aspect, keyed by the aspect id, and returns a result
        /// object that nothing is added to.
        /// </summary>
        private static BusinessResult AddAspectPoint(Aspect aspect, int? domainId, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            string query = @"INSERT INTO PV.PointAspect (   PointAspectId, 
                                                            DomainId, 
                                                            ImageId, 
                                                            Color, 
                                                            Size, 
                                                            DisplayMode)
                            VALUES (@AspectId,
                                    @DomainId,
                                    @ImageId, 
                                    @Color,
                                    @Size, 
                                    @DisplayMode);";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();

                if (domainId.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId.Value));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                }

                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", aspect.AspectPoint.ImageId));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Color", ColorConverter.FromColor(aspect.AspectPoint.Color)));
                // Size is sent as a double here, while UpdateAspectPoint sends it as an int.
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@Size", aspect.AspectPoint.Size));
                // DisplayMode is stored as the int value of its enum and cast back to Aspect2D3D
                // when loaded.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayMode", (int)aspect.AspectPoint.DisplayMode));
                cmd.ExecuteNonQuery();
            }

            return businessResult;
        }

        /// <summary>
        /// Ajoute des aspects
        /// </summary>
        /// <param name="aspects">Aspects à ajouter</param>
        /// <param name="connect">Connexion</param>
        /// <returns>Résultat de l'opértation</returns>
        public BusinessResult AddAspects(IEnumerable<Aspect> aspects, ConnectBase connect)
        {
            // aspects is checked through ParameterHelper before the current domain id is read and
            // passed to the domain-specific overload.
            ParameterHelper.CheckNullParameter(aspects, "aspects");

            return AddAspects(aspects, SqlQueryService.GetCurrentDomainId(), connect);
        }

        /// <summary>
        /// For each non-null aspect, inserts it whole if it is not stored yet. Otherwise it updates
        /// each part the aspect carries, adds the part when no stored row changed, and, when
        /// deleteNullAspect is set, deletes stored parts the aspect leaves null. Everything runs in
        /// one transaction scope.
        /// </summary>
        public void UpdateAspects(bool deleteNullAspect, bool lockMainConcept, IList<Aspect> aspects, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(aspects, "aspects");

            // Declared outside the try so the finally block can hand it back even when
            // GetConnectLocal or a later step throws.
            Connect connectLocal = null;

            // On supprime les nulls
            var collection = aspects.Where(item => item != null).ToList();

            // A null result object is replaced with a local one, so errors are then not returned
            // to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option comes from the caller's connection. Unless Complete is called
            // below, disposing the scope does not commit the work done inside it.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Existing ids are read once, before the loop, so an aspect inserted during
                    // this loop is not in the list.
                    var existingIds = GetExistingIds(collection.Select(it => it.Id).ToList(), SqlQueryService.GetCurrentDomainId(true), connectLocal, businessResult);
                    foreach (Aspect aspect in collection)
                    {
                        // The record that owns the aspect is locked before any of its rows change,
                        // using this instance's SyncConcept.
                        if (lockMainConcept)
                        {
                            //lock du concept de l'aspect
                            LockMainConcept(businessResult, connectLocal, aspect);
                        }
                        // Checked after the optional lock. A failed lock, or any error already in
                        // businessResult, stops the loop before this aspect and every later one is
                        // touched.
                        if (!businessResult.IsSuccess)
                        {
                            break;
                        }

                        // List.Contains scans the list linearly. An aspect missing from the domain
                        // is inserted with all its parts through AddAspects in the current domain.
                        if (!existingIds.Contains(aspect.Id))
                        {
                            // The nested AddAspects runs its own session on connectLocal inside
                            // this scope, and its errors are merged into businessResult.
                            businessResult.Merge(AddAspects(new List<Aspect> { aspect }, connectLocal));
                        }
                        else
                        {
                            // ExecuteNonQuery on the two UPDATE statements returns their combined
                            // row count, so 0 means neither the brush nor the pen was found. If
                            // only the brush row exists the count is 1 and nothing is re-added.
                            if (aspect.AspectSurface != null)
                            {
                                if (UpdateAspectSurface(aspect, connectLocal) == 0)
                                {
                                    // The old surface row, brush and pen are deleted first so that
                                    // the new surface row, keyed by the aspect id, does not meet
                                    // an existing one.
                                    businessResult.Merge(DeleteAspectSurfaces(new List<Guid> { aspect.Id }, connectLocal));
                                    // null makes AddAspectSurface write to the current domain. Its
                                    // pen and brush use the ids the aspect carries.
                                    businessResult.Merge(AddAspectSurface(aspect, null, connectLocal));
                                }
                            }
                            else if (deleteNullAspect)
                            {
                                // Deletes the surface row together with its pen and brush. The
                                // result of this call is not merged.
                                DeleteAspectSurfaces(new List<Guid> { aspect.Id }, connectLocal);
                            }
                            if (aspect.AspectPoint != null)
                            {
                                // A point part with no stored row gives a count of 0 and is
                                // inserted instead.
                                if (UpdateAspectPoint(aspect, connectLocal) == 0)
                                {
                                    AddAspectPoint(aspect, null, connectLocal);
                                }
                            }
                            else if (deleteNullAspect)
                            {
                                // Deletes the stored point row when the aspect has none and
                                // deleteNullAspect is set.
                                DeleteAspectPoints(new List<Guid> { aspect.Id }, connectLocal);
                            }
                            if (aspect.AspectLine != null)
                            {
                                // The line part follows the same update-or-insert rule.
                                if (UpdateAspectLine(aspect, connectLocal) == 0)
                                {
                                    AddAspectLine(aspect, null, connectLocal);
                                }
                            }
                            else if (deleteNullAspect)
                            {
                                // Deletes the stored line row when the aspect has none and
                                // deleteNullAspect is set.
                                DeleteAspectLines(new List<Guid> { aspect.Id }, connectLocal);
                            }
                        }
                    }

                    // The scope commits only when HasViolations reports none, and this also counts
                    // violations that were in businessResult before this call.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // A SqlException is turned into errors on businessResult. Complete has not
                    // been reached, so the scope does not commit.
                    new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    // Runs on every exit path; connectLocal can still be null here if
                    // GetConnectLocal itself threw.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Forwards with deleteNullAspect set to false, so parts left null on an aspect keep their
        /// stored rows.
        /// </summary>
        public void UpdateAspects(bool lockMainConcept, AspectCollection aspects, Connect connect, BusinessResult businessResult)
        {
            UpdateAspects(false, lockMainConcept, aspects, connect, businessResult);
        }

        /// <summary>
        /// Updates the brush and pen rows named by the aspect's BrushId and PenId, leaving the
        /// surface row itself untouched. Returns the total rows changed by both statements, which
        /// is 0 to 2 when each id matches one row.
        /// </summary>
        private int UpdateAspectSurface(Aspect aspect, Connect connect)
        {
            string query =
                @"  UPDATE PV.Brush SET
                                                PV.Brush.BrushPatternId = @BrushPatternId,
                                                PV.Brush.BackgroundColor = @BackgroundColor,
                                                PV.Brush.PatternColor = @PatternColor
                                            WHERE PV.Brush.Id = @BrushId
                                            AND PV.Brush.DomainId = @DomainId;

                                            UPDATE PV.Pen SET
                                                PV.Pen.Color = @PenColor,
                                                PV.Pen.Width = @PenWidth,
                                                PV.Pen.PenStyleId = @PenStyleId
                                            WHERE PV.Pen.Id = @PenId
                                            AND PV.Pen.DomainId = @DomainId;";
            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Only IdNoBrush is turned into NULL here, so a Guid.Empty pattern id is written
                // as that value, whereas AddAspectSurface maps both to NULL.
                if (aspect.AspectSurface.BrushPattern.Id == BrushPattern.IdNoBrush)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BrushPatternId", null));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BrushPatternId", aspect.AspectSurface.BrushPattern.Id));
                }
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@BrushId", aspect.AspectSurface.BrushId));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BackgroundColor", ColorConverter.FromColor(aspect.AspectSurface.FillColor)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PatternColor", ColorConverter.FromColor(aspect.AspectSurface.PatternColor)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenStyleId", AspectDataTable.LineStyleToInt32(aspect.AspectSurface.LineStyle)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenColor", ColorConverter.FromColor(aspect.AspectSurface.LineColor)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenWidth", aspect.AspectSurface.LineWidth));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PenId", aspect.AspectSurface.PenId));
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the point row keyed by the aspect id in the current domain and returns the rows
        /// changed, which is 0 when the aspect has no stored point.
        /// </summary>
        private int UpdateAspectPoint(Aspect aspect, Connect connect)
        {
            string query =
                @" UPDATE PV.PointAspect SET
                                                PV.PointAspect.ImageId = @ImageId,
                                                PV.PointAspect.Color = @Color,
                                                PV.PointAspect.Size = @Size,
                                                PV.PointAspect.DisplayMode = @DisplayMode
                                            WHERE PV.PointAspect.PointAspectId = @AspectId
                                            AND PV.PointAspect.DomainId = @DomainId;";
            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", aspect.AspectPoint.ImageId));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Color", ColorConverter.FromColor(aspect.AspectPoint.Color)));
                // Convert.ToInt32 rounds the double to the nearest integer, with halves going to
                // even. A Size of 2.5 is sent as 2 and 3.5 as 4.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Size", Convert.ToInt32(aspect.AspectPoint.Size)));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayMode", (int)aspect.AspectPoint.DisplayMode));

                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the line row keyed by the aspect id in the current domain and returns the rows
        /// changed, which is 0 when there is no stored line.
        /// </summary>
        private int UpdateAspectLine(Aspect aspect, Connect connect)
        {
            string query =
                @" UPDATE  PV.LineAspect SET
                                                PV.LineAspect.PenStyleId = @PenStyleId,
                                                PV.LineAspect.InsideColor = @InsideColor,
                                                PV.LineAspect.InsideWidth = @InsideWidth,
                                                PV.LineAspect.OutsideColor = @OutsideColor,
                                                PV.LineAspect.OutSideWidth = @OutsideWidth
                                        WHERE PV.LineAspect.LineAspectId = @AspectId
                                        AND PV.LineAspect.DomainId = @DomainId;";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PenStyleId", (int)aspect.AspectLine.LineStyle));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@InsideColor", ColorConverter.FromColor(aspect.AspectLine.LineColor)));
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@InsideWidth", aspect.AspectLine.LineWidth));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OutsideColor", ColorConverter.FromColor(aspect.AspectLine.BackgroundColor)));
                // As on insert, both stored widths take LineWidth.
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@OutsideWidth", aspect.AspectLine.LineWidth));

                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds a T-SQL IF / ELSE IF chain that checks, in order, link tables whose owner key is
        /// an int. The first table holding the aspect returns its rows as KeyValue, tableName and
        /// KeyName; when none holds it, one fallback row with KeyValue 0 and empty names is
        /// returned. LockMainConcept runs this only after the Guid-keyed chain found no owner.
        /// </summary>
        private static string GetLockMainSystemConceptQuery()
        {
            return @" if exists(SELECT 1 FROM PV.FarmingKind_Aspect WHERE PV.FarmingKind_Aspect.AspectId = @AspectId AND PV.FarmingKind_Aspect.DomainId = @DomainId)
                                                    SELECT PV.FarmingKind_Aspect.FarmingKindId as KeyValue, 'PV.FarmingKind_Aspect' as tableName, 'FarmingKindId' as KeyName
                                                        FROM PV.FarmingKind_Aspect 
                                                        WHERE PV.FarmingKind_Aspect.AspectId = @AspectId
                                                            AND PV.FarmingKind_Aspect.DomainId = @DomainId

else if exists(SELECT 1 FROM PV.ALRARIXComparisonKind_Aspect WHERE PV.ALRARIXComparisonKind_Aspect.AspectId = @AspectId AND PV.ALRARIXComparisonKind_Aspect.DomainId = @DomainId)
                                                    SELECT PV.ALRARIXComparisonKind_Aspect.ALRARIXComparisonKindId as KeyValue, 'PV.ALRARIXComparisonKind_Aspect' as tableName, 'ALRARIXComparisonKindId' as KeyName
                                                        FROM PV.ALRARIXComparisonKind_Aspect 
                                                        WHERE PV.ALRARIXComparisonKind_Aspect.AspectId = @AspectId
                                                            AND PV.ALRARIXComparisonKind_Aspect.DomainId = @DomainId

 else if exists(SELECT 1 FROM PV.AdviceMode_Aspect WHERE PV.AdviceMode_Aspect.AspectId = @AspectId AND PV.AdviceMode_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.AdviceMode_Aspect.AdviceModeId as KeyValue, 'PV.AdviceMode_Aspect' as tableName, 'AdviceModeId' as KeyName
                                                                                FROM PV.AdviceMode_Aspect 
                                                                                WHERE PV.AdviceMode_Aspect.AspectId = @AspectId
                                                                                    AND PV.AdviceMode_Aspect.DomainId = @DomainId
 else if exists(SELECT 1 FROM PV.CulturalPractice_Aspect WHERE PV.CulturalPractice_Aspect.AspectId = @AspectId AND PV.CulturalPractice_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.CulturalPractice_Aspect.CulturalPracticeId as KeyValue, 'PV.CulturalPractice_Aspect' as tableName, 'CulturalPracticeId' as KeyName
                                                                                FROM PV.CulturalPractice_Aspect 
                                                                                WHERE PV.CulturalPractice_Aspect.AspectId = @AspectId
                                                                                    AND PV.CulturalPractice_Aspect.DomainId = @DomainId
 else if exists(SELECT 1 FROM PV.IrrigationKind_Aspect WHERE PV.IrrigationKind_Aspect.AspectId = @AspectId AND PV.IrrigationKind_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.IrrigationKind_Aspect.IrrigationKindId as KeyValue, 'PV.IrrigationKind_Aspect' as tableName, 'IrrigationKindId' as KeyName
                                                                                FROM PV.IrrigationKind_Aspect 
                                                                                WHERE PV.IrrigationKind_Aspect.AspectId = @AspectId
                                                                                    AND PV.IrrigationKind_Aspect.DomainId = @DomainId

 else if exists(SELECT 1 FROM PV.SensitiveArea_Aspect WHERE PV.SensitiveArea_Aspect.AspectId = @AspectId AND PV.SensitiveArea_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.SensitiveArea_Aspect.SensitiveAreaId as KeyValue, 'PV.SensitiveArea_Aspect' as tableName, 'SensitiveAreaId' as KeyName
                                                                                FROM PV.SensitiveArea_Aspect 
                                                                                WHERE PV.SensitiveArea_Aspect.AspectId = @AspectId
                                                                                    AND PV.SensitiveArea_Aspect.DomainId = @DomainId

 else if exists(SELECT 1 FROM PV.SpecificAreaKind_Aspect WHERE PV.SpecificAreaKind_Aspect.AspectId = @AspectId AND PV.SpecificAreaKind_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.SpecificAreaKind_Aspect.SpecificAreaKindId as KeyValue, 'PV.SpecificAreaKind_Aspect' as tableName, 'SpecificAreaKindId' as KeyName
                                                                                FROM PV.SpecificAreaKind_Aspect 
                                                                                WHERE PV.SpecificAreaKind_Aspect.AspectId = @AspectId
                                                                                    AND PV.SpecificAreaKind_Aspect.DomainId = @DomainId

 else if exists(SELECT 1 FROM PV.ProtectionKind_Aspect WHERE PV.ProtectionKind_Aspect.AspectId = @AspectId AND PV.ProtectionKind_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.ProtectionKind_Aspect.ProtectionKindId as KeyValue, 'PV.ProtectionKind_Aspect' as tableName, 'ProtectionKindId' as KeyName
                                                                                FROM PV.ProtectionKind_Aspect 
                                                                                WHERE PV.ProtectionKind_Aspect.AspectId = @AspectId
                                                                                    AND PV.ProtectionKind_Aspect.DomainId = @DomainId

 else if exists(SELECT 1 FROM PV.ZDHDensity_Aspect WHERE PV.ZDHDensity_Aspect.AspectId = @AspectId AND PV.ZDHDensity_Aspect.DomainId = @DomainId)
                                                                            SELECT PV.ZDHDensity_Aspect.ZDHDensityId as KeyValue, 'PV.ZDHDensity_Aspect' as tableName, 'ZDHDensityId' as KeyName
                                                                                FROM PV.ZDHDensity_Aspect
                                                                                WHERE PV.ZDHDensity_Aspect.AspectId = @AspectId
                                                                                    AND PV.ZDHDensity_Aspect.DomainId = @DomainId
 else if exists(SELECT 1 FROM PV.GrassingKind_Aspect WHERE PV.GrassingKind_Aspect.AspectId = @AspectId AND PV.GrassingKind_Aspect.DomainId = @DomainId)
							                                                SELECT PV.GrassingKind_Aspect.GrassingKindId as KeyValue, 'PV.GrassingKind_Aspect' as tableName, 'GrassingKindId' as KeyName
								                                                FROM PV.GrassingKind_Aspect 
								                                                WHERE PV.GrassingKind_Aspect.AspectId = @AspectId
									                                                AND PV.GrassingKind_Aspect.DomainId = @DomainId
 else if exists(SELECT 1 FROM PV.SpreadingAbility_Aspect WHERE PV.SpreadingAbility_Aspect.AspectId = @AspectId AND PV.SpreadingAbility_Aspect.DomainId = @DomainId)
							                                                SELECT PV.SpreadingAbility_Aspect.SpreadingAbilityId as KeyValue, 'PV.SpreadingAbility_Aspect' as tableName, 'SpreadingAbilityId' as KeyName
								                                                FROM PV.SpreadingAbility_Aspect 
								                                                WHERE PV.SpreadingAbility_Aspect.AspectId = @AspectId
									                                                AND PV.SpreadingAbility_Aspect.DomainId = @DomainId
						                        else
							                        select 0 as KeyValue, '' as tableName, '' as KeyName";
        }

        /// <summary>
        /// Builds the matching chain for owners with a Guid key, checked in the order written, so
        /// an aspect used by two owners is attributed to the first table listed. The last branch
        /// returns one fallback row with empty table and key names.
        /// </summary>
        private static string GetLockMainConceptQuery()
        {
            // Some branches report a different table from the one searched. A Third row joined to
            // ExternalThird or Company is reported as PV.ExternalThird or PV.Company with the
            // Third id as key, and a NumericLegendInterval row is reported as PV.NumericLegend
            // with its NumericLegendId under the key name Id.
            return @"if exists(
SELECT 1 FROM PV.ObjectBusinessKind WHERE PV.ObjectBusinessKind.AspectId = @AspectId AND PV.ObjectBusinessKind.DomainId = @DomainId)
    SELECT PV.ObjectBusinessKind.Id as KeyValue, 'PV.ObjectBusinessKind' as tableName, 'Id' as KeyName 
        FROM PV.ObjectBusinessKind 
        WHERE PV.ObjectBusinessKind.AspectId = @AspectId
            AND PV.ObjectBusinessKind.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.City WHERE PV.City.AspectId = @AspectId AND PV.City.DomainId = @DomainId)
    SELECT PV.City.Id as KeyValue, 'PV.City' as tableName, 'Id' as KeyName 
        FROM PV.City 
        WHERE PV.City.AspectId = @AspectId
            AND PV.City.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.Islet WHERE PV.Islet.AspectId = @AspectId AND PV.Islet.DomainId = @DomainId)
    SELECT PV.Islet.Id as KeyValue, 'PV.Islet' as tableName, 'Id' as KeyName 
        FROM PV.Islet 
        WHERE PV.Islet.AspectId = @AspectId
            AND PV.Islet.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.Farm WHERE PV.Farm.AspectId = @AspectId AND PV.Farm.DomainId = @DomainId)
    SELECT PV.Farm.FarmId as KeyValue, 'PV.Farm' as tableName, 'FarmId' as KeyName 
        FROM PV.Farm 
        WHERE PV.Farm.AspectId = @AspectId
            AND PV.Farm.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.Crop WHERE PV.Crop.AspectId = @AspectId AND PV.Crop.DomainId = @DomainId)
    SELECT PV.Crop.CropId as KeyValue, 'PV.Crop' as tableName, 'CropId' as KeyName 
        FROM PV.Crop 
        WHERE PV.Crop.AspectId = @AspectId
            AND PV.Crop.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.Variety WHERE PV.Variety.AspectId = @AspectId AND PV.Variety.DomainId = @DomainId)
    SELECT PV.Variety.VarietyId as KeyValue, 'PV.Variety' as tableName, 'VarietyId' as KeyName 
        FROM PV.Variety 
        WHERE PV.Variety.AspectId = @AspectId	
            AND PV.Variety.DomainId = @DomainId				
else
if exists(SELECT 1 FROM PV.SoilKind_Aspect WHERE PV.SoilKind_Aspect.AspectId = @AspectId AND PV.SoilKind_Aspect.DomainId = @DomainId)
    SELECT PV.SoilKind_Aspect.SoilKindId as KeyValue, 'PV.SoilKind_Aspect' as tableName, 'SoilKindId' as KeyName
        FROM PV.SoilKind_Aspect 
        WHERE PV.SoilKind_Aspect.AspectId = @AspectId
            AND PV.SoilKind_Aspect.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.LegendVariable_DefaultAspect WHERE PV.LegendVariable_DefaultAspect.AspectId = @AspectId AND PV.LegendVariable_DefaultAspect.DomainId = @DomainId)
    SELECT PV.LegendVariable_DefaultAspect.LegendVariableId as KeyValue, 'PV.LegendVariable_DefaultAspect' as tableName, 'LegendVariableId' as KeyName
        FROM PV.LegendVariable_DefaultAspect 
        WHERE PV.LegendVariable_DefaultAspect.AspectId = @AspectId
            AND PV.LegendVariable_DefaultAspect.DomainId = @DomainId
else
if exists(  SELECT 1 
            FROM PV.Third
            INNER JOIN PV.ExternalThird ON (PV.ExternalThird.ExternalThirdId = PV.Third.Id AND PV.ExternalThird.DomainId = PV.Third.DomainId)
            WHERE PV.Third.AspectId = @AspectId AND PV.Third.DomainId = @DomainId)
    SELECT PV.Third.Id as KeyValue, 'PV.ExternalThird' as tableName, 'ExternalThirdId' as KeyName 
        FROM PV.Third
        WHERE PV.Third.AspectId = @AspectId	
            AND PV.Third.DomainId = @DomainId				
else
    if exists(  SELECT 1 
                FROM PV.Third
                INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.Third.Id AND PV.Company.DomainId = PV.Third.DomainId)
                WHERE PV.Third.AspectId = @AspectId AND PV.Third.DomainId = @DomainId)
        SELECT PV.Third.Id as KeyValue, 'PV.Company' as tableName, 'CompanyId' as KeyName 
            FROM PV.Third
            WHERE PV.Third.AspectId = @AspectId	
                AND PV.Third.DomainId = @DomainId
else
    if exists(SELECT 1 FROM PV.OADFertilizing_Aspect WHERE PV.OADFertilizing_Aspect.AspectId = @AspectId AND PV.OADFertilizing_Aspect.DomainId = @DomainId)
        SELECT PV.OADFertilizing_Aspect.OADFertilizingId as KeyValue, 'PV.OADFertilizing_Aspect' as tableName, 'OADFertilizingId' as KeyName
            FROM PV.OADFertilizing_Aspect 
            WHERE PV.OADFertilizing_Aspect.AspectId = @AspectId
                AND PV.OADFertilizing_Aspect.DomainId = @DomainId
else
    if exists(SELECT 1 FROM PV.PACCrop_Aspect WHERE PV.PACCrop_Aspect.AspectId = @AspectId AND PV.PACCrop_Aspect.DomainId = @DomainId)
        SELECT PV.PACCrop_Aspect.PACCropId as KeyValue, 'PV.PACCrop_Aspect' as tableName, 'PACCropId' as KeyName
            FROM PV.PACCrop_Aspect 
            WHERE PV.PACCrop_Aspect.AspectId = @AspectId
                AND PV.PACCrop_Aspect.DomainId = @DomainId
else
    if exists(SELECT 1 FROM PV.RootStock WHERE PV.RootStock.AspectId = @AspectId AND PV.RootStock.DomainId = @DomainId)
    SELECT PV.RootStock.Id as KeyValue, 'PV.RootStock' as tableName, 'Id' as KeyName 
        FROM PV.RootStock 
        WHERE PV.RootStock.AspectId = @AspectId
            AND PV.RootStock.DomainId = @DomainId
else
    if exists(SELECT 1 FROM PV.Naming WHERE PV.Naming.AspectId = @AspectId AND PV.Naming.DomainId = @DomainId)
    SELECT PV.Naming.Id as KeyValue, 'PV.Naming' as tableName, 'Id' as KeyName 
        FROM PV.Naming 
        WHERE PV.Naming.AspectId = @AspectId
            AND PV.Naming.DomainId = @DomainId
else
    if exists(SELECT 1 FROM PV.Claim WHERE PV.Claim.AspectId = @AspectId AND PV.Claim.DomainId = @DomainId)
    SELECT PV.Claim.Id as KeyValue, 'PV.Claim' as tableName, 'Id' as KeyName 
        FROM PV.Claim 
        WHERE PV.Claim.AspectId = @AspectId
            AND PV.Claim.DomainId = @DomainId
else
if exists(SELECT 1 FROM PV.NumericLegendInterval WHERE PV.NumericLegendInterval.AspectId = @AspectId AND PV.NumericLegendInterval.DomainId = @DomainId)
    SELECT PV.NumericLegendInterval.NumericLegendId as KeyValue, 'PV.NumericLegend' as tableName, 'Id' as KeyName
        FROM PV.NumericLegendInterval
        WHERE PV.NumericLegendInterval.AspectId = @AspectId
            AND PV.NumericLegendInterval.DomainId = @DomainId

else
if exists(SELECT 1 FROM PV.Operation WHERE PV.Operation.AspectId = @AspectId AND PV.Operation.DomainId = @DomainId)
    SELECT PV.Operation.Id as KeyValue, 'PV.Operation' as tableName, 'Id' as KeyName
        FROM PV.Operation
        WHERE PV.Operation.AspectId = @AspectId
            AND PV.Operation.DomainId = @DomainId

else
     select cast(cast(0 as binary) as uniqueidentifier) as KeyValue, '' as tableName, '' as KeyName";
        }

        /// <summary>
        /// Finds the record that owns the aspect and locks it. The Guid-keyed chain runs first;
        /// when it yields a key other than Guid.Empty, that record is locked and the int-keyed
        /// chain is skipped. Otherwise the int-keyed chain runs and its result is locked.
        /// </summary>
        private void LockMainConcept(BusinessResult businessResult, Connect connectLocal, Aspect aspect)
        {
            // Stays Guid.Empty when no row is read, which sends control on to the int-keyed chain.
            Guid lockKeyValue = Guid.Empty;
            string lockTableName = null;
            string lockKeyName = null;
            int lockKeyValue2 = 0;

            using (SqlCommand getLockMainConceptQueryCmd = connectLocal.CreateSqlCommand(GetLockMainConceptQuery()))
            {
                getLockMainConceptQueryCmd.Parameters.Clear();
                getLockMainConceptQueryCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                getLockMainConceptQueryCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));

                using (SqlDataReader readerNew = getLockMainConceptQueryCmd.ExecuteReader())
                {
                    // Only the first row is read, even though the query returns one row for each
                    // matching owner row of the first table that holds the aspect.
                    if (readerNew.Read())
                    {
                        lockKeyValue = SqlQueryService.GetGuidFromDataReader(readerNew, "KeyValue");
                        lockTableName = SqlQueryService.GetStringFromDataReader(readerNew, "TableName");
                        lockKeyName = SqlQueryService.GetStringFromDataReader(readerNew, "KeyName");
                    }
                }
            }

            // A Guid owner was found, so only that record is locked.
            if (lockKeyValue != Guid.Empty)
            {
                // The lock's errors are merged into the caller's result, which UpdateAspects
                // checks before changing the aspect.
                businessResult.Merge(LockMainConceptWithGuidKey(aspect, lockTableName, lockKeyName, lockKeyValue, connectLocal));
                return;
            }

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(GetLockMainSystemConceptQuery()))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspect.Id));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The int key is read from KeyValue. When only the fallback row comes
                        // back, its values are still passed on to the lock below.
                        lockKeyValue2 = SqlQueryService.GetIntFromDataReader(reader, "KeyValue");
                        lockTableName = SqlQueryService.GetStringFromDataReader(reader, "TableName");
                        lockKeyName = SqlQueryService.GetStringFromDataReader(reader, "KeyName");
                    }
                }
            }

            // Runs whenever no Guid owner was found, including when the int-keyed chain found none
            // either.
            businessResult.Merge(this.LockMainConceptWithIntKey(aspect, lockTableName, lockKeyName, lockKeyValue2, connectLocal));
        }

        /// <summary>
        /// Builds the key of the owner record and locks it through SyncSqlQueryService.
        /// lockTableName must not be null, because it is upper-cased.
        /// </summary>
        private BusinessResult LockMainConceptWithGuidKey(Aspect aspect, string lockTableName, string lockKeyName, Guid lockKeyValue, Connect connect)
        {
            var businessResult = new BusinessResult();

            List<TableKeyColumn> lockTableKey;

            // The names are compared in upper-cased invariant form, so they match in any letter
            // case. The four link tables listed are keyed by owner id and AspectId together; every
            // other table is keyed by the owner id alone.
            if (lockTableName.ToUpperInvariant() != "PV.SOILKIND_ASPECT" 
                && lockTableName.ToUpperInvariant() != "PV.LEGENDVARIABLE_DEFAULTASPECT"
                && lockTableName.ToUpperInvariant() != "PV.OADFERTILIZING_ASPECT" 
                && lockTableName.ToUpperInvariant() != "PV.PACCROP_ASPECT")
            {
                lockTableKey = new List<TableKeyColumn> {
                    new TableKeyColumn { Name = lockKeyName, Value = lockKeyValue.ToString() }
                };
            }
            else
            {
                // A link table gets a two-column key. For example, PV.SoilKind_Aspect gets
                // SoilKindId set to the soil kind id and AspectId set to this aspect's id.
                lockTableKey = new List<TableKeyColumn> {
                    new TableKeyColumn { Name = lockKeyName, Value = lockKeyValue.ToString() },
                    new TableKeyColumn { Name = "AspectId", Value = aspect.Id.ToString() }
                };
            }

            // The lock writes into its own result, which is then merged into the one returned.
            var br = new BusinessResult();
            // Passes this instance's SyncConcept, which is null for an instance built with the
            // parameterless constructor.
            SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, lockTableName, lockTableKey, connect, br);
            businessResult.Merge(br);
            return businessResult;
        }

        /// <summary>
        /// Works like the Guid variant but for int-keyed owners, with the key value formatted in
        /// the invariant culture.
        /// </summary>
        private BusinessResult LockMainConceptWithIntKey(Aspect aspect, string lockTableName, string lockKeyName, int lockKeyValue, Connect connect)
        {
            var businessResult = new BusinessResult();
            List<TableKeyColumn> lockTableKey;

            // The nine tables listed get a composite key with AspectId. PV.ZDHDensity_Aspect and
            // PV.SpreadingAbility_Aspect, which the int-keyed chain can return, are not in the
            // list and so get the single owner key.
            if (lockTableName.ToUpperInvariant() != "PV.FARMINGKIND_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.ALRARIXCOMPARISONKIND_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.ADVICEMODE_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.IRRIGATIONKIND_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.SENSITIVEAREA_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.SPECIFICAREAKIND_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.PROTECTIONKIND_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.CULTURALPRACTICE_ASPECT"
                && lockTableName.ToUpperInvariant() != "PV.GRASSINGKIND_ASPECT")
            {
                // InvariantCulture keeps culture-specific formatting out of the key text; for
                // example, 1234 becomes "1234".
                lockTableKey = new List<TableKeyColumn> {
                    new TableKeyColumn { Name = lockKeyName, Value = lockKeyValue.ToString(CultureInfo.InvariantCulture) }
                };
            }
            else
            {
                // A composite key; for example, PV.FarmingKind_Aspect gets FarmingKindId and
                // AspectId.
                lockTableKey = new List<TableKeyColumn> {
                    new TableKeyColumn { Name = lockKeyName, Value = lockKeyValue.ToString(CultureInfo.InvariantCulture) },
                    new TableKeyColumn { Name = "AspectId", Value = aspect.Id.ToString() }
                };
            }

            var br = new BusinessResult();
            SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, lockTableName, lockTableKey, connect, br);
            businessResult.Merge(br);

            return businessResult;
        }

        /// <summary>
        /// Deletes the given aspects with all their parts from the current domain in one
        /// transaction scope. An empty list does nothing and opens no scope.
        /// </summary>
        public static void DeleteAspects(List<Guid> aspectIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(aspectIds, "aspectIds");

            Connect connectLocal = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (aspectIds.Any())
            {
                using (var transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    try
                    {

                        connectLocal = DalHelper.GetConnectLocal(connect);

                        // The parts are deleted before the aspect rows, and the surface deletion
                        // also removes each surface's brush and pen.
                        businessResult.Merge(DeleteAspectSurfaces(aspectIds, connectLocal));
                        businessResult.Merge(DeleteAspectLines(aspectIds, connectLocal));
                        businessResult.Merge(DeleteAspectPoints(aspectIds, connectLocal));
                        // One statement removes all the aspect rows at once through a table-valued
                        // parameter of ids.
                        string query =
                            @"  DELETE PV.Aspect 
                                        FROM PV.Aspect 
                                        WHERE PV.Aspect.Id IN (SELECT Id FROM @AspectIds) 
                                        AND PV.Aspect.DomainId = @DomainId;";

                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds));

                            cmd.ExecuteNonQuery();
                        }

                        // Success is tested with IsSuccess here, so any error already in
                        // businessResult, including one a caller added, keeps the scope from
                        // committing.
                        if (businessResult.IsSuccess)
                        {
                            transaction.Complete();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // A SqlException is recorded on businessResult and the scope is left
                        // without Complete, so nothing is committed.
                        new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the surface rows of the given aspects along with their brushes and pens. The
        /// result it returns is new and nothing is added to it.
        /// </summary>
        private static BusinessResult DeleteAspectSurfaces(List<Guid> aspectIds, Connect connect)
        {
            var businessResult = new BusinessResult();

            // The brush and pen ids are read first, because deleting the surface rows would lose
            // the link to them.
            string query =
                @"  SELECT PV.SurfaceAspect.BrushId AS BrushId
                                        , PV.SurfaceAspect.PenId AS PenId
                                        FROM PV.SurfaceAspect
                                        WHERE PV.SurfaceAspect.SurfaceAspectId IN (SELECT Id FROM @AspectIds)
                                        AND PV.SurfaceAspect.DomainId = @DomainId;";
            // The lists start small and grow by one entry for each surface row found.
            var brushIds = new List<Guid>(1);
            var penIds = new List<Guid>(1);

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        brushIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "BrushId"));
                        penIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "PenId"));
                    }
                }
            }

            // Surface rows are deleted before the brush and pen rows they point to.
            query = @"  DELETE PV.SurfaceAspect 
                                        FROM PV.SurfaceAspect 
                                        WHERE PV.SurfaceAspect.SurfaceAspectId IN (SELECT Id FROM @AspectIds) 
                                        AND PV.SurfaceAspect.DomainId = @DomainId;";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds));

                cmd.ExecuteNonQuery();
            }

            // Skipped when no aspect had a surface, so no empty delete is sent.
            if (brushIds.Any())
            {
                query =
                    @"  DELETE PV.Brush 
                                        FROM PV.Brush
                                        WHERE 
                                        PV.Brush.Id IN (SELECT Id FROM @BrushIds)
                                        AND PV.Brush.DomainId = @DomainId;";

                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@BrushIds", brushIds));

                    cmd.ExecuteNonQuery();
                }
            }

            // The same applies to pens; the two lists are the same length, with one entry per
            // surface row.
            if (penIds.Any())
            {
                query =
                    @"  DELETE PV.Pen
                                        FROM PV.Pen
                                        WHERE 
                                        PV.Pen.Id IN (SELECT Id FROM @PenIds)
                                        AND PV.Pen.DomainId = @DomainId;";

                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PenIds", penIds));

                    cmd.ExecuteNonQuery();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Removes the line rows of the given aspects in the current domain. Ids without a line row
        /// simply match nothing.
        /// </summary>
        private static BusinessResult DeleteAspectLines(List<Guid> aspectIds, Connect connect)
        {
            var businessResult = new BusinessResult();

            string query =
                @"  DELETE PV.LineAspect 
                        FROM PV.LineAspect 
                        WHERE PV.LineAspect.LineAspectId IN (SELECT Id FROM @AspectIds) 
                        AND PV.LineAspect.DomainId = @DomainId;";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds));

                cmd.ExecuteNonQuery();
            }

            return businessResult;
        }

        /// <summary>
        /// Removes the point rows of the given aspects in the current domain. Ids without a point
        /// row match nothing.
        /// </summary>
        private static BusinessResult DeleteAspectPoints(List<Guid> aspectIds, Connect connect)
        {
            var businessResult = new BusinessResult();

            string query =
                @"  DELETE PV.PointAspect 
                        FROM PV.PointAspect 
                        WHERE PV.PointAspect.PointAspectId IN (SELECT Id FROM @AspectIds) 
                        AND PV.PointAspect.DomainId = @DomainId;";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds));

                cmd.ExecuteNonQuery();
            }

            return businessResult;
        }

        /// <summary>
        /// Copies the Lanlavik-domain object business kinds into the current domain, together with
        /// their sheet links and their aspects. Each copy is then pointed at its own copy of the
        /// aspect. Everything runs in one transaction scope.
        /// </summary>
        public void DuplicateObjectBusinessKind(Connect connect, BusinessResult businessResult)
        {
            // Declared before the scope so the finally block can hand it back.
            Connect connectLocal = null;
            // Holds one entry for each source object kind that has an aspect, in read order, so
            // the same aspect id can appear more than once.
            var aspectIdsToDuplicate = new List<Guid>();
            // Holds one entry for each source object kind that has at least one sheet link,
            // grouped from the join rows read below.
            var objKindLabels = new List<ObjectBusinessKindLabels>();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The copies, links and re-pointing below all run while this scope is open. It commits
            // only when Complete is reached at the end.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Only source object kinds that have an aspect are read here. Kinds with a
                    // NULL AspectId keep that NULL when copied.
                    string query =
@"  SELECT PV.ObjectBusinessKind.AspectId AS AspectId
                                FROM PV.ObjectBusinessKind
                                WHERE PV.ObjectBusinessKind.DomainId = @LanlavikDomainId 
                                and PV.ObjectBusinessKind.AspectId is not null;";

                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        // Source rows are read from the domain given by @LanlavikDomainId.
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                aspectIdsToDuplicate.Add(SqlQueryService.GetGuidFromDataReader(reader, "AspectId"));
                            }
                        }
                    }

                    // Every aspect used by a Lanlavik object kind is copied once per occurrence.
                    // ToDictionary throws if the same aspect id is used by two object kinds,
                    // because the id then appears twice in the list.
                    var aspectIdsDuplicated = DuplicateAspects(connectLocal, businessResult, aspectIdsToDuplicate)
                        .ToDictionary(i => i.Item1, i => i.Item2);

                    // Returns one row per link between a source object kind and a sheet kind.
                    // Because of the inner joins, object kinds with no link do not appear.
                    query =
@"  SELECT PV.ObjectBusinessKind.Id AS Id,
                                       PV.SheetBusinessKind.Id AS SheetBusinessKindId,
                                        PV.ObjectBusKind_SheetBusKind.DisplayOrder
                                FROM PV.ObjectBusinessKind
                                    INNER JOIN PV.ObjectBusKind_SheetBusKind ON PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId = PV.ObjectBusinessKind.Id
                                    INNER JOIN PV.SheetBusinessKind ON  PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId = PV.SheetBusinessKind.Id
                                WHERE PV.ObjectBusinessKind.DomainId = @LanlavikDomainId ";

                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid objectBusinessKindId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                Guid sheetBusinessKindId = SqlQueryService.GetGuidFromDataReader(reader, "SheetBusinessKindId");
                                int displayOrder = SqlQueryService.GetIntFromDataReader(reader, "DisplayOrder");

                                // FirstOrDefault scans the list for each row, grouping the rows by
                                // object kind in memory.
                                var objectBusinessKindLabel = objKindLabels.FirstOrDefault(obj => obj.ObjectBusinessKindId == objectBusinessKindId);
                                if (objectBusinessKindLabel == null)
                                {
                                    objectBusinessKindLabel = new ObjectBusinessKindLabels
                                    {
                                        ObjectBusinessKindId = objectBusinessKindId,
                                        SheetBusinessKindIds = new List<Guid> { sheetBusinessKindId },
                                        DispalyOrder = displayOrder
                                    };
                                    objKindLabels.Add(objectBusinessKindLabel);
                                }
                                else
                                {
                                    // Each later row overwrites the display order, so the copy
                                    // keeps the order of the last row read. For example, links
                                    // read with orders 3 and then 5 are all copied with 5.
                                    objectBusinessKindLabel.DispalyOrder = displayOrder;
                                    // A sheet kind that appears twice for the same object kind is
                                    // copied once.
                                    if (!objectBusinessKindLabel.SheetBusinessKindIds.Contains(sheetBusinessKindId))
                                    {
                                        objectBusinessKindLabel.SheetBusinessKindIds.Add(sheetBusinessKindId);
                                    }
                                }
                            }
                        }
                    }

                    // Only object kinds with a sheet link are copied, while the aspects read above
                    // are copied even when their object kind is not.
                    foreach (var objectBusinessKindLabel in objKindLabels)
                    {
                        // Each copy gets a fresh id, and the copy records the source id in
                        // ParentObjectBusinessKindId.
                        var newObjectBusinessKindId = Guid.NewGuid();
                        // The object kind row is copied first, then its sheet links, which carry
                        // the new id.
                        DuplicateObjectBusinessKind(connectLocal, objectBusinessKindLabel, newObjectBusinessKindId);
                        DuplicateObjectBusKindSheetBusKind(connectLocal, objectBusinessKindLabel, newObjectBusinessKindId);
                    }

                    // Runs after every copy exists, because it finds each exclusion cause copy
                    // through its parent id.
                    AssociateObjectKindExclusionCause(connectLocal, businessResult);
                    // The copied object kinds still carry the Lanlavik aspect ids. This statement
                    // re-points them, in the current domain, to the new aspect copies.
                    query =
@"UPDATE PV.ObjectBusinessKind
                       SET PV.ObjectBusinessKind.AspectId = @NewAspectId
                     WHERE PV.ObjectBusinessKind.AspectId = @OldAspectId
                    AND PV.ObjectBusinessKind.DomainId = @DomainId";

                    // Runs one UPDATE per (source aspect, new aspect) pair. Each is restricted to
                    // the current domain, so the source object kinds keep their aspects.
                    foreach (var aspectId in aspectIdsDuplicated)
                    {
                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewAspectId", aspectId.Value));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId.Key));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                            cmd.ExecuteNonQuery();
                        }
                    }
                    
                    // Commits only when businessResult has no violations, including any merged
                    // from the nested calls.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SqlException is recorded, and without Complete the scope does not
                    // commit.
                    new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

        }

        /// <summary>
        /// Copies one Lanlavik object kind into the current domain under objectBusinessKindId.
        /// ParentObjectBusinessKindId receives the source id, which later steps rely on to match
        /// each copy with its original.
        /// </summary>
        private void DuplicateObjectBusinessKind(Connect connect, ObjectBusinessKindLabels objectBusinessKindLabel, Guid objectBusinessKindId)
        {
            // The new row takes its columns from the source row in the @LanlavikDomainId domain,
            // including AspectId, which still names the source aspect until the caller re-points
            // it. If the source id does not exist there, nothing is inserted and no error is
            // raised.
            const string query =
                @" INSERT INTO PV.ObjectBusinessKind (Id
                                                                    , AspectId
                                                                    , DomainId
                                                                    , ObjectKindId
                                                                    , ResourceId
                                                                    , MapObjectKindId
                                                                    , OpenModalAfterCreated
                                                                    , Visible
                                                                    , Icon
                                                                    , IsDefault
                                                                    , IsSystem
                                                                    , ParentObjectBusinessKindId)
                                                            SELECT @NewId
                                                                    , PV.ObjectBusinessKind.AspectId
                                                                    , @DomainId
                                                                  , PV.ObjectBusinessKind.ObjectKindId
                                                                    , PV.ObjectBusinessKind.ResourceId
                                                                    , PV.ObjectBusinessKind.MapObjectKindId
                                                                    , PV.ObjectBusinessKind.OpenModalAfterCreated
                                                                    , PV.ObjectBusinessKind.Visible
                                                                    , PV.ObjectBusinessKind.Icon
                                                                    , PV.ObjectBusinessKind.IsDefault
                                                                    , PV.ObjectBusinessKind.IsSystem
                                                                    , PV.ObjectBusinessKind.Id
                                                            FROM PV.ObjectBusinessKind
                                                            WHERE 
                                                                PV.ObjectBusinessKind.Id = @IdToCopy
                                                                AND PV.ObjectBusinessKind.DomainId = @LanlavikDomainId";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewId", objectBusinessKindId));
                // Through the SELECT list, the source id also becomes ParentObjectBusinessKindId.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IdToCopy", objectBusinessKindLabel.ObjectBusinessKindId));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one link row per sheet kind of the source. All of them point at the new object
        /// kind id and share the single display order kept for it.
        /// </summary>
        private void DuplicateObjectBusKindSheetBusKind(Connect connect, ObjectBusinessKindLabels objectBusinessKindLabels, Guid objectBusinessKindId)
        {
            const string query =
                @" INSERT INTO PV.ObjectBusKind_SheetBusKind (ObjectBusinessKindId
                                                                            ,SheetBusinessKindId, DomainId, DisplayOrder)
                                        VALUES (@NewId, @SheetBusinessKindId, @DomainId,@DisplayOrder)";

            foreach (var sheetBusinessKindId in objectBusinessKindLabels.SheetBusinessKindIds)
            {
                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewId", objectBusinessKindId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetBusinessKindId", sheetBusinessKindId));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayOrder", objectBusinessKindLabels.DispalyOrder));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets, on each object kind of the current domain, the exclusion cause that its Lanlavik
        /// parent has. The value written is the copy in the current domain, found by its own parent
        /// id, not the Lanlavik record itself. Object kinds with no parent, or whose parent has no
        /// exclusion cause, are left unchanged.
        /// </summary>
        private static void AssociateObjectKindExclusionCause(Connect connect, BusinessResult br)
        {
            // Example: copy C1 has parent P1, P1's exclusion cause is P2, and copy C2 in the same
            // domain has parent P2, so C1.AssociatedExclusionCauseId becomes C2. If no copy of P2
            // exists in C1's domain, the last inner join drops C1 and it is not updated.
            const string q = @"
UPDATE OBK
SET AssociatedExclusionCauseId = OBKAss.Id
FROM PV.ObjectBusinessKind OBK
   INNER JOIN PV.ObjectBusinessKind OBKLanlavik ON OBK.ParentObjectBusinessKindId = OBKLanlavik.Id AND OBKLanlavik.DomainId = @LanlavikDomainId
      INNER JOIN PV.ObjectBusinessKind OBKAssLanlavik ON OBKLanlavik.AssociatedExclusionCauseId = OBKAssLanlavik.Id AND OBKLanlavik.DomainId = OBKAssLanlavik.DomainId
         INNER JOIN PV.ObjectBusinessKind OBKAss ON OBKAss.DomainId = OBK.DomainId AND OBKAss.ParentObjectBusinessKindId = OBKAssLanlavik.Id
WHERE OBK.DomainId = @DomainId
";
            // Runs in its own session on the given connection. Its errors go into br, and it is
            // completed only when br reports success.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (var cmd = session.CreateSqlCommand(q))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.ExecuteNonQuery();

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Copies each Lanlavik-domain aspect into the current domain under new ids. It returns
        /// (source id, new id) pairs in input order. The aspect row is always inserted. A part is
        /// copied only if the source has one.
        /// </summary>
        public List<Tuple<Guid, Guid>> DuplicateAspects(Connect connect, BusinessResult businessResult, IList<Guid> aspectIdsToDuplicate)
        {
            var aspectIdsCreated = new List<Tuple<Guid, Guid>>();
            // Declared once and reassigned on each pass of the loop.
            Guid newAspectId, newBrushId, newPenId;
            // Declared outside the try so the finally block can hand it back.
            Connect connectLocal = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option follows the caller's connection, and the copies commit only if
            // Complete is reached.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Each entry gets new aspect, brush and pen ids, so an id listed twice yields
                    // two separate copies and two pairs.
                    foreach (var aspectId in aspectIdsToDuplicate)
                    {
                        newAspectId = Guid.NewGuid();
                        newBrushId = Guid.NewGuid();
                        newPenId = Guid.NewGuid();
                        // The pair is recorded before the inserts run, so it is in the returned
                        // list even if a later insert throws.
                        aspectIdsCreated.Add(Tuple.Create(aspectId, newAspectId));

                        //aspect
                        DuplicateAspect(newAspectId, connectLocal);
                        // The surface copy uses the newly made brush and pen ids. If the source
                        // has no surface, those ids go unused.
                        DuplicateSurfaceAspect(aspectId, newAspectId, newBrushId, newPenId, connectLocal);
                        // Point and line parts are copied only when the source has them in the
                        // @LanlavikDomainId domain; otherwise each INSERT ... SELECT inserts
                        // nothing.
                        DuplicatePointAspect(aspectId, newAspectId, connectLocal);
                        DuplicateLineAspect(aspectId, newAspectId, connectLocal);
                    }

                    // Commits only when businessResult has no violations.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }

                }
                catch (SqlException sqlException)
                {
                    // A SqlException is recorded in businessResult, and the scope is then left
                    // without Complete.
                    new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // The list is returned on every path, including after a caught SqlException, when its
            // pairs may name rows that were not committed.
            return aspectIdsCreated;
        }

        public void DuplicateLineAspect(Guid aspectId, Guid newAspectId, Connect connectLocal)
        {
            const string query =
                @" INSERT INTO PV.LineAspect (LineAspectId, DomainId, PenStyleId, InsideColor, InsideWidth, OutsideColor, OutsideWidth)
                                    SELECT  @NewLineAspectId
                                            , @DomainId
                                            , PenStyleId
                                            , InsideColor
                                            , InsideWidth
                                            , OutsideColor
                                            , OutsideWidth
                                    FROM PV.LineAspect
                                    WHERE PV.LineAspect.DomainId = @LanlavikDomainId
                                    AND PV.LineAspect.LineAspectId = @OldAspectId;";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewLineAspectId", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same statement for a ConnectBase argument. A caller holding a Connect gets the
        /// Connect overload, since that is the closer match.
        /// </summary>
        public void DuplicateLineAspect(Guid aspectId, Guid newAspectId, ConnectBase connectLocal)
        {
            const string query =
                @" INSERT INTO PV.LineAspect (LineAspectId, DomainId, PenStyleId, InsideColor, InsideWidth, OutsideColor, OutsideWidth)
                                    SELECT  @NewLineAspectId
                                            , @DomainId
                                            , PenStyleId
                                            , InsideColor
                                            , InsideWidth
                                            , OutsideColor
                                            , OutsideWidth
                                    FROM PV.LineAspect
                                    WHERE PV.LineAspect.DomainId = @LanlavikDomainId
                                    AND PV.LineAspect.LineAspectId = @OldAspectId;";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewLineAspectId", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies the point row of one source aspect into the current domain under newAspectId.
        /// Nothing is inserted when the source has no point row.
        /// </summary>
        public void DuplicatePointAspect(Guid aspectId, Guid newAspectId, Connect connectLocal)
        {
            const string query =
                @" INSERT INTO PV.PointAspect (PointAspectId, DomainId, ImageId, Color, Size, DisplayMode)
                                     SELECT  @NewPointAspectId
                                            , @DomainId
                                            , ImageId
                                            , Color
                                            , Size
                                            ,DisplayMode
                                    FROM PV.PointAspect
                                    WHERE PV.PointAspect.DomainId = @LanlavikDomainId
                                    AND PV.PointAspect.PointAspectId = @OldAspectId;";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPointAspectId", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same statements for a ConnectBase argument.
        /// </summary>
        public void DuplicatePointAspect(Guid aspectId, Guid newAspectId, ConnectBase connectLocal)
        {
            const string query =
                @" INSERT INTO PV.PointAspect (PointAspectId, DomainId, ImageId, Color, Size, DisplayMode)
                                     SELECT  @NewPointAspectId
                                            , @DomainId
                                            , ImageId
                                            , Color
                                            , Size
                                            ,DisplayMode
                                    FROM PV.PointAspect
                                    WHERE PV.PointAspect.DomainId = @LanlavikDomainId
                                    AND PV.PointAspect.PointAspectId = @OldAspectId;";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPointAspectId", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies the brush, then the pen, then the surface row that points to both. Only the
        /// source rows in the Lanlavik domain are read. When the source has no surface, none of the
        /// three statements inserts anything, and the new brush and pen ids stay unused.
        /// </summary>
        public void DuplicateSurfaceAspect(Guid aspectId, Guid newAspectId, Guid newBrushId, Guid newPenId, Connect connectLocal)
        {
            // The source brush is found through the source surface row, so a source with no
            // surface row copies no brush.
            const string brushQuery =
                @" INSERT INTO PV.Brush (Id, DomainId, BrushPatternId, BackgroundColor, PatternColor)
                                    SELECT  @NewBrushId
                                            , @DomainId
                                            , BrushPatternId
                                            , BackgroundColor
                                            , PatternColor
                                    FROM PV.Brush
                                    INNER JOIN PV.SurfaceAspect
                                    ON PV.Brush.Id = PV.SurfaceAspect.BrushId
                                    WHERE PV.Brush.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.SurfaceAspectId = @OldAspectId;";

            // The pen is found the same way, through the surface row.
            const string penQuery =
                @" INSERT INTO PV.Pen (Id, DomainId, PenStyleId, Color, Width)
                                    SELECT  @NewPenId
                                            , @DomainId
                                            , PenStyleId
                                            , Color
                                            , Width
                                    FROM PV.Pen
                                    INNER JOIN PV.SurfaceAspect
                                    ON PV.Pen.Id = PV.SurfaceAspect.PenId
                                    WHERE PV.Pen.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.SurfaceAspectId = @OldAspectId;";

            // The SELECT reads the source surface row only to decide whether one row is inserted;
            // every inserted value comes from parameters.
            const string aspectQuery =
                @" INSERT INTO PV.SurfaceAspect (SurfaceAspectId, DomainId, BrushId, PenId)
                                        SELECT  @NewSurfaceAspectId
                                            , @DomainId
                                            , @NewBrushId
                                            , @NewPenId
                                    FROM PV.SurfaceAspect
                                    WHERE PV.SurfaceAspect.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.SurfaceAspectId = @OldAspectId;";

            // Brush and pen are written before the surface row that points at them.
            using (SqlCommand cmd = connectLocal.CreateSqlCommand(brushQuery))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewBrushId", newBrushId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(penQuery))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPenId", newPenId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }

            // Inserted last, linking the new aspect id to the new brush and pen ids.
            using (SqlCommand cmd = connectLocal.CreateSqlCommand(aspectQuery))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewSurfaceAspectId", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewBrushId", newBrushId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPenId", newPenId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same three statements in the same order for a ConnectBase argument.
        /// </summary>
        public void DuplicateSurfaceAspect(Guid aspectId, Guid newAspectId, Guid newBrushId, Guid newPenId, ConnectBase connectLocal)
        {
            const string brushQuery =
                @" INSERT INTO PV.Brush (Id, DomainId, BrushPatternId, BackgroundColor, PatternColor)
                                    SELECT  @NewBrushId
                                            , @DomainId
                                            , BrushPatternId
                                            , BackgroundColor
                                            , PatternColor
                                    FROM PV.Brush
                                    INNER JOIN PV.SurfaceAspect
                                    ON PV.Brush.Id = PV.SurfaceAspect.BrushId
                                    WHERE PV.Brush.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.SurfaceAspectId = @OldAspectId;";

            const string penQuery =
                @" INSERT INTO PV.Pen (Id, DomainId, PenStyleId, Color, Width)
                                    SELECT  @NewPenId
                                            , @DomainId
                                            , PenStyleId
                                            , Color
                                            , Width
                                    FROM PV.Pen
                                    INNER JOIN PV.SurfaceAspect
                                    ON PV.Pen.Id = PV.SurfaceAspect.PenId
                                    WHERE PV.Pen.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.SurfaceAspectId = @OldAspectId;";

            const string aspectQuery =
                @" INSERT INTO PV.SurfaceAspect (SurfaceAspectId, DomainId, BrushId, PenId)
                                        SELECT  @NewSurfaceAspectId
                                            , @DomainId
                                            , @NewBrushId
                                            , @NewPenId
                                    FROM PV.SurfaceAspect
                                    WHERE PV.SurfaceAspect.DomainId = @LanlavikDomainId
                                    AND PV.SurfaceAspect.SurfaceAspectId = @OldAspectId;";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(brushQuery))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewBrushId", newBrushId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(penQuery))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPenId", newPenId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(aspectQuery))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewSurfaceAspectId", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewBrushId", newBrushId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPenId", newPenId));
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the bare aspect row in the current domain, with no check that a source aspect
        /// exists.
        /// </summary>
        public void DuplicateAspect(Guid newAspectId, Connect connectLocal)
        {
            const string query = @" INSERT INTO PV.Aspect (Id,DomainId) VALUES (@Id, @DomainId);";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same insert for a ConnectBase argument.
        /// </summary>
        public void DuplicateAspect(Guid newAspectId, ConnectBase connectLocal)
        {
            const string query = @" INSERT INTO PV.Aspect (Id,DomainId) VALUES (@Id, @DomainId);";

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", newAspectId));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps a stored pen style number to a LineStyle. Each value from 0 to 10 maps to one
        /// style, and any other value, such as 11 or -1, falls back to Solid.
        /// </summary>
        public static LineStyle LineStyleFromInt(int id)
        {
            switch (id)
            {
                case 0: return LineStyle.Solid;
                case 1: return LineStyle.Dash;
                case 2: return LineStyle.Dot;
                case 3: return LineStyle.DashDot;
                case 4: return LineStyle.DashDotDot;
                case 5: return LineStyle.Inside;
                case 6: return LineStyle.Insetrim;
                case 7: return LineStyle.Outline;
                case 8: return LineStyle.Outrim;
                case 9: return LineStyle.ShadowedLline;
                case 10: return LineStyle.DoubleLine;
                default: return LineStyle.Solid;
            }
        }

        /// <summary>
        /// Builds one Aspect per requested id from three separate reads of surface, point and line
        /// rows. It is virtual, so a subclass can change how aspects are loaded.
        /// </summary>
        public virtual AspectCollection LoadAspects(Connect connect, List<Guid> aspectIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(aspectIds, "aspectIds");
            var aspectCollection = new AspectCollection();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty list, or one holding only Guid.Empty, returns an empty collection without
            // running any query.
            if (!aspectIds.Any(id => id != Guid.Empty)) return aspectCollection;

            // The load stops as soon as one read reports a violation, and the collection returned
            // then is empty even if some parts were read.
            List<AspectSurface> aspectSurfaces = LoadSurfaceAspects(connect, aspectIds, businessResult);
            if (businessResult.HasViolations()) return aspectCollection;
            List<AspectPoint> aspectPoints = LoadPointAspects(connect, aspectIds, businessResult);
            if (businessResult.HasViolations()) return aspectCollection;
            List<AspectLine> aspectLines = LoadLineAspects(connect, aspectIds, businessResult);
            if (businessResult.HasViolations()) return aspectCollection;

            // Creates one Aspect per input id, in input order, so duplicates and Guid.Empty ids
            // each get their own entry. For example, [A, Empty, A] yields three aspects, the
            // middle one with no parts.
            foreach (Guid aspectId in aspectIds)
            {
                var aspect = new Aspect();
                aspect.Id = aspectId;
                // Find stops at the first match. If one aspect id matched rows in both the current
                // domain and the Lanlavik domain, only the first row read is kept.
                aspect.AspectSurface = aspectSurfaces.Find(asp => asp.Id == aspectId);
                // Parts that are not found stay null.
                aspect.AspectPoint = aspectPoints.Find(asp => asp.Id == aspectId);
                aspect.AspectLine = aspectLines.Find(asp => asp.Id == aspectId);
                aspectCollection.Add(aspect);
            }

            return aspectCollection;
        }

        /// <summary>
        /// Reads the surface rows of the given aspects from both the current and the Lanlavik
        /// domain. An aspect with no surface, pen or brush row is missing from the result because
        /// of the inner joins.
        /// </summary>
        private List<AspectSurface> LoadSurfaceAspects(Connect connect, List<Guid> aspectIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(aspectIds, "aspectIds");
            var aspectSurfaces = new List<AspectSurface>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty list returns before a connection is requested.
            if (!aspectIds.Any())
            {
                return aspectSurfaces;
            }

            // Rows from both the current domain and @LanlavikDomainId match, so one id can produce
            // two rows. The raster join is limited to the current domain.
            string query = @"SELECT 
                                        PV.Aspect.Id as Id,
                                        PV.SurfaceAspect.PenId as PenId,
                                        PV.SurfaceAspect.BrushId as BrushId,
                                        PV.Brush.BackgroundColor as BackgroundColor,
                                        PV.Brush.PatternColor as PatternColor,
                                        PV.BrushPattern.ResourceId as PatternIconId,
                                        PV.BrushPattern.Id as BrushPatternId,
                                        PV.Pen.PenStyleId as PenStyleId,
                                        PV.Pen.Color as PenColor,
                                        PV.Pen.Width as PenWidth,    
                                        PV.IntraPlotRaster.Id as IntraPlotRasterId
                                    FROM PV.Aspect
                                        INNER JOIN PV.SurfaceAspect ON (PV.Aspect.Id = PV.SurfaceAspect.SurfaceAspectId AND PV.Aspect.DomainId = PV.SurfaceAspect.DomainId)
                                        INNER JOIN PV.Pen ON (PV.SurfaceAspect.PenId = PV.Pen.Id AND PV.SurfaceAspect.DomainId = PV.Pen.DomainId)
                                        INNER JOIN PV.Brush ON (PV.SurfaceAspect.BrushId = PV.Brush.Id AND PV.SurfaceAspect.DomainId = PV.Brush.DomainId)
                                        LEFT OUTER JOIN PV.BrushPattern ON (PV.BrushPattern.Id = PV.Brush.BrushPatternId)
                                        LEFT OUTER JOIN PV.IntraPlotRaster ON (PV.IntraPlotRaster.AspectId = PV.Aspect.Id AND PV.IntraPlotRaster.DomainId = @DomainId)
                                    WHERE PV.Aspect.Id IN (SELECT Id FROM @AspectIds)
                                        AND PV.Aspect.DomainId IN (@DomainId, @LanlavikDomainId)";

            // The finally block hands the connection back through DisposeConnectLocal on every
            // exit path.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    // Guid.Empty ids are dropped before the query, so a list holding only them
                    // yields no rows.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds.Where(id => id != Guid.Empty).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("LanlavikDomainId"));

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL or empty pattern id is loaded as IdNoBrush, the value the
                            // write methods turn into NULL.
                            Guid? brushPatternId = SqlQueryService.GetNullableGuidFromDataReader(reader, "BrushPatternId");
                            var aspectSurface = new AspectSurface
                            {
                                BrushPattern = new BrushPattern
                                {
                                    Id = !brushPatternId.IsNullOrEmpty() ? brushPatternId.Value : BrushPattern.IdNoBrush,
                                    ResourceId = SqlQueryService.GetStringFromDataReader(reader, "PatternIconId")
                                },
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                BrushId = SqlQueryService.GetGuidFromDataReader(reader, "BrushId"),
                                FillColor = ColorConverter.FromInt(SqlQueryService.GetNullableIntFromDataReader(reader, "BackgroundColor")),
                                LineColor = ColorConverter.FromInt(SqlQueryService.GetNullableIntFromDataReader(reader, "PenColor")),
                                LineStyle = LineStyleFromInt(SqlQueryService.GetIntFromDataReader(reader, "PenStyleId")),
                                LineWidth = SqlQueryService.GetIntFromDataReader(reader, "PenWidth"),
                                PatternColor = ColorConverter.FromInt(SqlQueryService.GetIntFromDataReader(reader, "PatternColor")),
                                PenId = SqlQueryService.GetGuidFromDataReader(reader, "PenId"),
                                IntraPlotRasterId = SqlQueryService.GetGuidFromDataReader(reader, "IntraPlotRasterId")
                            };

                            aspectSurfaces.Add(aspectSurface);
                        }
                    }

                }
            }
            catch
            (SqlException
                sqlException)
            {
                // A SqlException is recorded in businessResult and the rows read so far are still
                // returned. LoadAspects checks HasViolations right after this call.
                new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return aspectSurfaces;
        }

        /// <summary>
        /// Reads the point rows of the given aspects from both the current and the Lanlavik domain.
        /// Size is stored as a decimal and converted to a double.
        /// </summary>
        private List<AspectPoint> LoadPointAspects(Connect connect, List<Guid> aspectIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(aspectIds, "aspectIds");
            var aspectPoints = new List<AspectPoint>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (!aspectIds.Any())
            {
                return aspectPoints;
            }

            // Inner join: only aspects with a point row in one of the two domains are returned.
            string query = @"SELECT 
                                        PV.Aspect.Id as Id,
                                        PV.PointAspect.Color as Color,
                                        PV.PointAspect.Size as Size,
                                        PV.PointAspect.ImageId as ImageId,
                                        PV.PointAspect.DisplayMode as DisplayMode
                                    FROM PV.Aspect
                                        INNER JOIN PV.PointAspect ON (PV.Aspect.Id = PV.PointAspect.PointAspectId AND PV.Aspect.DomainId = PV.PointAspect.DomainId)
                                    WHERE PV.Aspect.Id IN (SELECT Id FROM @AspectIds)
                                        AND PV.Aspect.DomainId IN (@DomainId, @LanlavikDomainId)";

            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds.Where(id => id != Guid.Empty).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("LanlavikDomainId"));

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Size is read as a decimal and cast to double. DisplayMode is cast
                            // from its int to Aspect2D3D with no range check.
                            var aspectPoint = new AspectPoint
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                Color = ColorConverter.FromInt(SqlQueryService.GetIntFromDataReader(reader, "Color")),
                                Size = (double)SqlQueryService.GetDecimalFromDataReader(reader, "Size"),
                                ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId"),
                                DisplayMode = (Aspect2D3D)SqlQueryService.GetIntFromDataReader(reader, "DisplayMode")
                            };

                            aspectPoints.Add(aspectPoint);
                        }
                    }

                }
            }
            catch
            (SqlException
                sqlException)
            {
                new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return aspectPoints;
        }

        /// <summary>
        /// Reads the line rows of the given aspects from both the current and the Lanlavik domain.
        /// </summary>
        private List<AspectLine> LoadLineAspects(Connect connect, List<Guid> aspectIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(aspectIds, "aspectIds");
            var aspectLines = new List<AspectLine>();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (!aspectIds.Any())
            {
                return aspectLines;
            }

            // Only aspects with a line row in one of the two domains are returned.
            string query = @"SELECT 
                                        PV.Aspect.Id as Id,
                                        PV.LineAspect.PenStyleId as PenStyleId,
                                        PV.LineAspect.InsideColor as InsideColor,
                                        PV.LineAspect.InsideWidth as InsideWidth,
                                        PV.LineAspect.OutsideColor as OutsideColor,
                                        PV.LineAspect.OutSideWidth as OutsideWidth
                                    FROM PV.Aspect
                                        INNER JOIN PV.LineAspect ON (PV.Aspect.Id = PV.LineAspect.LineAspectId AND PV.Aspect.DomainId = PV.LineAspect.DomainId)
                                    WHERE PV.Aspect.Id IN (SELECT Id FROM @AspectIds)
                                        AND PV.Aspect.DomainId IN (@DomainId, @LanlavikDomainId)";

            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AspectIds", aspectIds.Where(id => id != Guid.Empty).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("LanlavikDomainId"));

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var aspectLine = new AspectLine();
                            aspectLine.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            // BackgroundColor is loaded from OutsideColor, matching how the write
                            // methods store it.
                            aspectLine.BackgroundColor = ColorConverter.FromInt(SqlQueryService.GetNullableIntFromDataReader(reader, "OutsideColor"));
                            aspectLine.LineColor = ColorConverter.FromInt(SqlQueryService.GetNullableIntFromDataReader(reader, "InsideColor"));
                            var lineStyle = SqlQueryService.GetIntFromDataReader(reader, "PenStyleId");
                            // The style number is turned into text with the invariant culture and
                            // then parsed as a PVLineStyle; for example, 3 becomes "3".
                            aspectLine.LineStyle = EnumHelperPV.EnumValueOf<PVLineStyle>(lineStyle.ToString(CultureInfo.InvariantCulture));
                            // InsideWidth must not be NULL here, because .Value on an empty
                            // Nullable throws InvalidOperationException, which the SqlException
                            // handler below does not catch.
                            aspectLine.LineWidth = Convert.ToDouble(SqlQueryService.GetNullableDecimalFromDataReader(reader, "InsideWidth").Value);

                            aspectLines.Add(aspectLine);
                        }
                    }
                }
            }
            catch
            (SqlException
                sqlException)
            {
                new SqlDataExceptionHandler<Aspect>().Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return aspectLines;
        }

        /// <summary>
        /// Permet de renvoyer l'id de la légende par défaut associé à un concept
        /// </summary>
        /// <param name="conceptId">Identifiant du concept</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Resultat de l'opération</param>
        /// <returns>Identifiant de la variable - Thème</returns>
        public Guid GetDefaultThemeForConcept(int conceptId, Connect connect, BusinessResult businessResult)
        {
            // The argument is replaced with a fresh object, so errors recorded here are not
            // returned to the caller.
            businessResult = new BusinessResult();

            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // Looks up, for the concept, the legend variable whose code is the string value of
                // the ObjectKind theme.
                string query = @"SELECT PV.LegendVariable.VariableId as ThemeId                                          
                                      FROM PV.LegendVariable
                                        INNER JOIN PV.Variable ON PV.Variable.Id = PV.LegendVariable.VariableId AND PV.Variable.ConceptId= @ConceptId  AND PV.Variable.Code = @Code
                                      WHERE  PV.LegendVariable.DomainId = @DomainId;";

                using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", conceptId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", Theme.ObjectKind.StringValueOf()));
                    // ExecuteScalar returns the first column of the first row, or null when there
                    // is no row, so only one theme id is taken even if several rows match.
                    Guid? nullableGuid = (Guid?)cmd.ExecuteScalar();

                    // IsNullOrEmpty treats both null and Guid.Empty as not found.
                    if (!nullableGuid.IsNullOrEmpty())
                    {
                        return nullableGuid.Value;
                    }

                    // Not found adds NotExistError to the local result and returns Guid.Empty.
                    businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError, string.Empty);
                    return Guid.Empty;
                }

            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Reached only after a caught SqlException.
            return Guid.Empty;
        }

        /// <summary>
        /// Duplique une liste d'aspects
        /// </summary>
        internal static void DuplicateAspects(List<Tuple<DuplicatedAspect, DuplicatedAspect>> aspectsToDuplicate, Connect connect, BusinessResult br)
        {
            // Item1 of each pair describes the source aspect and Item2 the new one. The new aspect
            // rows are inserted first, then pens and brushes, and last the surface rows that need
            // the new pen and brush ids; only the surface part is copied. The temp table lives
            // only while this using block is open.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (new TempTable(session.Connection, "#AspectIds", @"
               Dst uniqueidentifier"))
            {
                // One command is reused: its parameter value is swapped before each execution, so
                // the temp table gets one row per pair.
                using (var cmd = session.CreateSqlCommand("INSERT INTO #AspectIds (Dst) VALUES (@Dst)"))
                {
                    // The initial value only serves to create the parameter; each pair's value
                    // replaces it before every execution.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Dst", Guid.Empty));

                    foreach (var t in aspectsToDuplicate)
                    {
                        ((SqlParameter)cmd.Parameters[0]).Value = t.Item2.Id;
                        cmd.ExecuteNonQuery();
                    }
                }

                // One set-based insert moves every new id from the temp table into PV.Aspect for
                // the current domain.
                var q = @"
                INSERT INTO PV.Aspect (Id, DomainId) SELECT #AspectIds.Dst, @DomainId FROM  #AspectIds
            ";

                using (var cmd = session.CreateSqlCommand(q))
                {
                    // The target domain is the current one, read through SqlQueryService.
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // These run after the session above has been disposed, each in a session of its own.
            // They run in this order because the surface rows refer to the new pen and brush ids.
            DuplicatePens(aspectsToDuplicate, connect, br);
            DuplicateBrushes(aspectsToDuplicate, connect, br);
            DuplicateSurfaceAspect(aspectsToDuplicate, connect, br);
        }

        /// <summary>
        /// Inserts a surface row for each pair whose source has one in the Lanlavik domain. It uses
        /// the new pen and brush ids from Item2, so DuplicatePens and DuplicateBrushes must run
        /// first.
        /// </summary>
        internal static void DuplicateSurfaceAspect(List<Tuple<DuplicatedAspect, DuplicatedAspect>> aspectsToDuplicate, Connect connect, BusinessResult br)
        {
            // Fills a temp table with the source id and the three new ids of each pair, then
            // inserts the surface rows in one statement.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (new TempTable(session.Connection, 
                "#SurfaceAspectIds",
                @"
                SrcId uniqueidentifier, 
                DstId uniqueidentifier, 
                DstPenId uniqueidentifier,
                DstBrushId uniqueidentifier"))
            {
                using (var cmd = session.CreateSqlCommand(
                    "INSERT INTO #SurfaceAspectIds (SrcId, DstId, DstPenId, DstBrushId) VALUES (@SrcId, @DstId, @DstPenId, @DstBrushId)"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SrcId", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstId", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstPenId", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstBrushId", Guid.Empty));

                    foreach (var t in aspectsToDuplicate)
                    {
                        ((SqlParameter)cmd.Parameters[0]).Value = t.Item1.Id;
                        ((SqlParameter)cmd.Parameters[1]).Value = t.Item2.Id;
                        ((SqlParameter)cmd.Parameters[2]).Value = t.Item2.PenId;
                        ((SqlParameter)cmd.Parameters[3]).Value = t.Item2.BrushId;
                        cmd.ExecuteNonQuery();
                    }
                }

                // The join to source surface rows in @LanlavikDomainId keeps only pairs whose
                // source has a surface. The new row takes all its ids from the temp table.
                var q = @"
                INSERT INTO PV.SurfaceAspect (SurfaceAspectId, DomainId, BrushId, PenId)
                SELECT 
                    #SurfaceAspectIds.DstId, 
                    @DomainId, 
                    #SurfaceAspectIds.DstBrushId, 
                    #SurfaceAspectIds.DstPenId
                FROM PV.SurfaceAspect
                    INNER JOIN #SurfaceAspectIds ON PV.SurfaceAspect.SurfaceAspectId = #SurfaceAspectIds.SrcId
                WHERE PV.SurfaceAspect.DomainId = @LanlavikDomainId
            ";

                using (var cmd = session.CreateSqlCommand(q))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Copies each source brush in the Lanlavik domain under the new brush id from Item2. A pair
        /// whose source brush does not exist adds no row.
        /// </summary>
        internal static void DuplicateBrushes(List<Tuple<DuplicatedAspect, DuplicatedAspect>> aspectsToDuplicate, Connect connect, BusinessResult br)
        {
            // Fills a temp table with (source brush id, new brush id) pairs, then copies every
            // matching source brush in one statement.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (new TempTable(session.Connection, "#BrushIds", @"
               Src uniqueidentifier, 
               Dst uniqueidentifier"))
            {
                using (var cmd = session.CreateSqlCommand("INSERT INTO #BrushIds (Src, Dst) VALUES (@Src, @Dst)"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Src", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Dst", Guid.Empty));

                    foreach (var t in aspectsToDuplicate)
                    {
                        ((SqlParameter)cmd.Parameters[0]).Value = t.Item1.BrushId;
                        ((SqlParameter)cmd.Parameters[1]).Value = t.Item2.BrushId;
                        cmd.ExecuteNonQuery();
                    }
                }

                // Only sources in @LanlavikDomainId are copied. A source brush id that appears in
                // two pairs produces two new brushes.
                var q = @"
                INSERT INTO PV.Brush (Id, DomainId, BrushPatternId, BackgroundColor, PatternColor)
                SELECT 
                    #BrushIds.Dst, 
                    @DomainId, 
                    PV.Brush.BrushPatternId, 
                    PV.Brush.BackgroundColor,
                    PV.Brush.PatternColor
                FROM PV.Brush
                    INNER JOIN #BrushIds ON PV.Brush.Id = #BrushIds.Src
                WHERE PV.Brush.DomainId = @LanlavikDomainId
            ";

                using (var cmd = session.CreateSqlCommand(q))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Copies each source pen in the Lanlavik domain under the new pen id from Item2. A pair
        /// whose source pen does not exist adds no row.
        /// </summary>
        internal static void DuplicatePens(List<Tuple<DuplicatedAspect, DuplicatedAspect>> aspectsToDuplicate, Connect connect, BusinessResult br)
        {
            // Pens follow the same pattern: a temp table of (source pen id, new pen id) pairs,
            // then one set-based copy.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (new TempTable(session.Connection, "#PenIds", @"
               Src uniqueidentifier, 
               Dst uniqueidentifier"))
            {
                using (var cmd = session.CreateSqlCommand("INSERT INTO #PenIds (Src, Dst) VALUES (@Src, @Dst)"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Src", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Dst", Guid.Empty));

                    foreach (var t in aspectsToDuplicate)
                    {
                        ((SqlParameter)cmd.Parameters[0]).Value = t.Item1.PenId;
                        ((SqlParameter)cmd.Parameters[1]).Value = t.Item2.PenId;
                        cmd.ExecuteNonQuery();
                    }
                }

                // A source pen that is not found in @LanlavikDomainId adds nothing for its pair.
                var q = @"
                INSERT INTO PV.Pen (Id, DomainId, PenStyleId, Color, Width)
                SELECT 
                    #PenIds.Dst, 
                    @DomainId, 
                    PV.Pen.PenStyleId, 
                    PV.Pen.Color,
                    PV.Pen.Width
                FROM PV.Pen
                    INNER JOIN #PenIds ON PV.Pen.Id = #PenIds.Src
                WHERE PV.Pen.DomainId = @LanlavikDomainId
            ";

                using (var cmd = session.CreateSqlCommand(q))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// The order is: find the missing rasters, store their aspects, then save the raster
        /// records, so the aspects are in place before the records that carry their AspectId.
        /// </summary>
        private static List<IntraPlotRaster> AddMissingIntraPlotRaster(IList<Guid> mapObjectIds, Guid themeVariableId, Guid currentThird, ConnectBase connect, BusinessResult businessResult)
        {
            // The result of SearchMissingRaster is copied into a list that is passed to both
            // following steps and then returned.
            var missingRaster = new List<IntraPlotRaster>(IntraPlotRasterDalService.SearchMissingRaster(mapObjectIds, themeVariableId, currentThird, businessResult, connect));

            // Stores one surface aspect per missing raster.
            CreateAndSaveMissingIntraPlotRasterAspects(missingRaster, businessResult, connect);

            // Saves the raster records for this variable and third.
            IntraPlotRasterDalService.SaveMissingIntraPlotRaster(missingRaster, themeVariableId, currentThird, businessResult, connect);

            return missingRaster;
        }

        /// <summary>
        /// Builds one surface aspect per raster, using the raster's AspectId, and stores them all
        /// in one AddAspects call. An empty list does nothing.
        /// </summary>
        private static void CreateAndSaveMissingIntraPlotRasterAspects(IList<IntraPlotRaster> intraPlotRasters, BusinessResult businessResult, ConnectBase connect)
        {
            if (intraPlotRasters.Count > 0)
            {
                // The aspects are stored through a new instance made with the parameterless
                // constructor, since adding needs no SyncConcept.
                var aspects = new List<Aspect>();
                foreach (var plot in intraPlotRasters)
                {
                    // The aspect takes the raster's AspectId, so the raster record points at it.
                    var aspect = new Aspect() { Id = plot.AspectId };
                    // Each surface is a dashed black line of width 2 with the no-brush pattern,
                    // and it gets its own new pen and brush ids.
                    aspect.AspectSurface = new AspectSurface { 
                        Id = aspect.Id, 
                        LineStyle = LineStyle.Dash,
                        LineWidth = 2,
                        LineColor = Color.Black,
                        PenId = Guid.NewGuid(),
                        BrushId = Guid.NewGuid(),
                        BrushPattern = new BrushPattern { 
                            Id = BrushPattern.IdNoBrush 
                        } 
                    };
                    aspects.Add(aspect);
                }
                // Création des aspects
                businessResult.Merge(new AspectDalService().AddAspects(aspects, connect));
            }
        }

        /// <summary>
        /// For each map object whose plot matches a raster record of the variable, farm, harvest
        /// year and third, returns the raster's AspectId when the plot has a data source and
        /// defaultAspectId otherwise. Map objects with no match are absent from the result.
        /// </summary>
        public static Dictionary<Guid, Guid> LoadIntraPlotRasterAspects(Guid variableThemeId, List<Guid> mapObjectsId, Guid thirdId, Guid defaultAspectId, ConnectBase connect, BusinessResult businessResult)
        {
            var mapObjectIdWithAspectId = new Dictionary<Guid, Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The CASE yields the raster's AspectId only when a data source row exists for the
                // plot, and NULL otherwise.
                var query = @"   SELECT      P.MapObjectId, CASE WHEN(EXISTS(	SELECT TOP 1 1
                                                                                    FROM PV.IntraPlotDataSource_Plot IPDP
                                                                                    WHERE P.Id = IPDP.PlotId
                                                                                        AND P.DomainId = IPDP.DomainId
                                                                                )
                                                                        )
                                                                    Then AspectId
                                                                    Else Null
                                                                End As AspectId
                                    FROM        PV.Plot P
                                    INNER JOIN  PV.IntraPlotRaster IPR ON IPR.FarmId = P.FarmId
                                        AND IPR.DomainId = P.DomainId
                                        AND IPR.HarvestYearId = P.HarvestYearId ";

                // An empty third matches rasters with no third; otherwise only rasters of that
                // third match. @ThirdId is added in both cases.
                if (thirdId.IsNullOrEmpty())
                {
                    query += " AND IPR.ThirdId IS NULL ";
                }
                else
                {
                    query += " AND IPR.ThirdId = @ThirdId ";
                }

                query += @" AND IPR.VariableId = @VariableId
                                    WHERE P.MapObjectId IN (SELECT Id FROM @MapObjectIds) AND P.DomainId = @DomainId;";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectsId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", variableThemeId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL or empty AspectId falls back to defaultAspectId; for example,
                            // a plot without a data source row gets the variable's default aspect.
                            var aspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId").IsNullOrEmpty() ? defaultAspectId : SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            // Dictionary.Add throws ArgumentException if a map object id comes
                            // back twice, as when two plots or two raster rows match the same map
                            // object.
                            mapObjectIdWithAspectId.Add(SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"), aspectId);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return mapObjectIdWithAspectId;
        }

        /// <summary>
        /// Holds the ids of one side of an aspect copy: Item1 of a pair holds the source aspect's
        /// ids and Item2 the new ids to create.
        /// </summary>
        internal class DuplicatedAspect {
            public Guid Id { get; set; }
            /// <summary>
            /// The source pen and brush ids locate the rows to copy. The new ones become the ids of
            /// the copies and the links of the new surface row.
            /// </summary>
            public Guid PenId { get; set; }
            public Guid BrushId { get; set; }
        }
    }
}
