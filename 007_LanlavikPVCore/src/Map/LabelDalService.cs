/*
 * Reads, writes and reprojects map label data stored in SQL Server: the text shown for each map
 * object and the anchor and base points of its label. Loading first collects map object ids, then
 * builds label text with an Extractor configured from label SQL settings chosen by sheet kind, and
 * merges it with positions stored per map sheet settings. Writes and deletes run inside a
 * DataAccessSession that is completed only while the supplied BusinessResult is still successful.
 * GetPositionTableName picks the position table for each MapObjectTables value and feeds every
 * position query here, including sync loading and SRS reprojection, which reuses
 * UpdateLabelsPosition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map
{
    public static class LabelDalService
    {
        /// <summary>
        /// Each MapObjectTables family has its own position table. Any other value throws
        /// NotImplementedException, so every method below rejects a new table family until it gets
        /// a case here. The result is spliced into SQL text with string.Format, so only these fixed
        /// literals ever reach the query.
        /// </summary>
        public static string GetPositionTableName(MapObjectTables tbl)
        {
            switch (tbl)
            {
                case MapObjectTables.NormalObjectDomain:
                    return "PV.LabelPosition";
                case MapObjectTables.SecondaryObjectDomain:
                    return "PV.LabelPositionSecondaryObjectDomain";
                case MapObjectTables.ExclZntZone:
                    return "PV.LabelPositionExclusionZntZone";
                case MapObjectTables.ExcludedZntArea:
                    return "PV.LabelPositionExcludedZntArea";
                default:
                    throw new NotImplementedException();
            }
        }

        /*
         * Get all MapObjects IDs (from SelectRequest) which are in thematic
         * and make extraction for these objects
         */
        public static Dictionary<Guid, LabelMapDescription> LoadLabels(
            Connect connect,
            Guid mapSheetSettingsId,
            Guid themeId,
            SheetBusinessKindKind sheetBusinessKindKind,
            string selectResquest,
            string fromRequest,
            string whereRequest,
            List<SqlParameter> sqlParams,
            BusinessResult br)
        {
            // The three SQL fragments are concatenated as is, so the caller must supply their
            // separating whitespace and a select that exposes a MapObjectId column.
            List<Guid> mapObjectIds = new List<Guid>();
            string sqlText = selectResquest + fromRequest + whereRequest;
            Dictionary<Guid, LabelMapDescription> labels = new Dictionary<Guid, LabelMapDescription>();
            using (var com = connect.CreateSqlCommand(sqlText))
            {
                // The caller's parameter list is attached directly to this command, which is why
                // it is cleared again before disposal.
                com.Parameters.AddRange(sqlParams.ToArray());
                SqlQueryService.CompleteQuery(com, string.Empty, string.Empty);

                using (var r = com.ExecuteReader())
                {
                    while (r.Read())
                    {
                        mapObjectIds.Add(SqlQueryService.GetGuidFromDataReader(r, "MapObjectId"));
                    }
                }

                // Clearing detaches the caller's SqlParameter objects; ADO.NET refuses to add a
                // parameter that still belongs to another command's collection, so without this
                // the caller could not reuse them.
                com.Parameters.Clear();
            }

            if (mapObjectIds.Count > 0)
            {
                // The other overload opens its own connection, so the connect passed in here is
                // used only for the id query.
                labels = LoadLabels(mapObjectIds, mapSheetSettingsId, themeId, sheetBusinessKindKind, br);
            }

            return labels;
        }

        /// <summary>
        /// Builds one LabelMapDescription per requested id by combining extracted label text with
        /// stored positions. Because each id is added to the result dictionary, a duplicate id in
        /// mapObjectIds throws ArgumentException.
        /// </summary>
        public static Dictionary<Guid, LabelMapDescription> LoadLabels(
            List<Guid> mapObjectIds,
            Guid mapSheetSettingsId,
            Guid themeId,
            SheetBusinessKindKind sheetBusinessKindKind,
            BusinessResult br,
            MapObjectTables tbl = MapObjectTables.NormalObjectDomain)
        {
            // Returning before any connection is opened avoids running the third, rights and
            // settings lookups for nothing.
            if (mapObjectIds.Count == 0)
            {
                return new Dictionary<Guid, LabelMapDescription>();
            }

            Dictionary<Guid, LabelMapDescription> labels = new Dictionary<Guid, LabelMapDescription>();

            Dictionary<Guid, string> labelContents;
            Dictionary<Guid, LabelPosition> labelPositions;

            using (Connect connect = new Connect())
            {
                connect.Open();

                var factory = new ExtractorFactory();
                factory.Connect = connect;
                factory.Br = br;
                factory.SheetBusinessKind = sheetBusinessKindKind;
                factory.MapObjectTable = tbl;
                // The third is resolved from the map sheet settings, so the extractor works for
                // the owner of those settings rather than from any caller-supplied third.
                factory.ThirdId = MapDalService.GetThirdIdFromMapSheetSettings(mapSheetSettingsId, connect, br);
                factory.FunctionManager = ComputeRightDalService.GetFunctions(connect, br, false);

                var dalService = new LabelSettingsDalService();
                dalService.Connect = connect;
                dalService.Br = br;
                // The settings service and the extractor share the same function manager, so both
                // evaluate label variables against one set of loaded functions.
                dalService.FunctionManager = factory.FunctionManager;

                LabelSqlSettings labelSqlSettings;
                // Sheet kinds fall into two groups: those that load the label SQL settings saved
                // for this sheet settings and theme, and those that get empty settings with no
                // variables. Any kind not listed throws NotSupportedException, so a new
                // SheetBusinessKindKind must be placed in one group.
                switch (sheetBusinessKindKind)
                {
                    case SheetBusinessKindKind.Detail:
                    case SheetBusinessKindKind.Enquiry:
                    case SheetBusinessKindKind.NBOR:
                    case SheetBusinessKindKind.ParcelleIndiviEdit:
                    case SheetBusinessKindKind.GlobalSurfacesEnquiry:
                    case SheetBusinessKindKind.Search:
                    case SheetBusinessKindKind.Selection:
                    case SheetBusinessKindKind.SelectionParcelle:
                    case SheetBusinessKindKind.RefLinéaire:
                    case SheetBusinessKindKind.Ilot:
                    case SheetBusinessKindKind.Segment:
                    case SheetBusinessKindKind.RefPointSansCroquis:
                    case SheetBusinessKindKind.RefPointAvecCroquis:
                    case SheetBusinessKindKind.ObjetSpatial:
                    case SheetBusinessKindKind.Croquis:
                    case SheetBusinessKindKind.Carto:
                    case SheetBusinessKindKind.PartialCarto:
                    case SheetBusinessKindKind.Planning:
                    case SheetBusinessKindKind.Photo:
                    case SheetBusinessKindKind.PlacettesSondage:
                    case SheetBusinessKindKind.ArbresIsoles:
                    case SheetBusinessKindKind.ExclusionZntZone:
                    case SheetBusinessKindKind.ExcludedZntArea:
                    case SheetBusinessKindKind.SecondaryObject:
                    case SheetBusinessKindKind.Intervention:
                    case SheetBusinessKindKind.Observation:
                        labelSqlSettings = dalService.LoadCurrentSqlSettings(mapSheetSettingsId, themeId);

                        break;
                    case SheetBusinessKindKind.CartoEdit:
                    case SheetBusinessKindKind.CartoOverall:
                    case SheetBusinessKindKind.RightZoomMax:
                    case SheetBusinessKindKind.CompareZone:
                    case SheetBusinessKindKind.OverallParcelsAuto:
                        // These kinds still go through the extractor and the position lookup, but
                        // with no variables to render.
                        labelSqlSettings = MakeEmptyDescription();
                        break;
                    default:
                        throw new NotSupportedException();
                }

                using (Extractor extractor = factory.Make(labelSqlSettings))
                {
                    // ToDictionary throws if the extractor yields the same key twice, so its
                    // output must be unique per object.
                    labelContents = extractor.Extract(mapObjectIds).ToDictionary(item => item.Key, item => item.Value);
                }

                // Positions are read on the same connection before it is disposed at the end of
                // the using block.
                labelPositions = LoadLabelsPosition(tbl, mapObjectIds, mapSheetSettingsId, connect);

                foreach (Guid mapObjectId in mapObjectIds)
                {
                    // Objects missing from the extraction get an empty string, and objects with no
                    // stored position get a null LabelPosition, so every requested id is present
                    // in the result.
                    labels.Add(mapObjectId, new LabelMapDescription()
                    {
                        LabelContent = labelContents.ContainsKey(mapObjectId) ? labelContents[mapObjectId] : string.Empty,
                        LabelPosition = labelPositions.ContainsKey(mapObjectId) ? labelPositions[mapObjectId] : null
                    });
                }
            }
            return labels;
        }

        /// <summary>
        /// Settings with no variables and the OneLabelForAll mode, used for sheet kinds whose
        /// labels are not configured.
        /// </summary>
        private static LabelSqlSettings MakeEmptyDescription()
        {
            return new LabelSqlSettings()
            {
                ConcatMode = ConcatMode.OneLabelForAll,
                Variables = new List<LabelSqlVariable>()
            };
        }

        /// <summary>
        /// Returns stored label positions keyed by map object id for the current domain. When a
        /// second, parameter-level sheet settings id is found, each object takes its position from
        /// either the user's settings or that one, preferring the user's.
        /// </summary>
        private static Dictionary<Guid, LabelPosition> LoadLabelsPosition(MapObjectTables tbl, List<Guid> mapObjectIds, Guid userMapSheetSettingsId, Connect connect)
        {
            Dictionary<Guid, LabelPosition> result = new Dictionary<Guid, LabelPosition>();

            int domainId = SqlQueryService.GetCurrentDomainId();

            // Lookup failures are recorded only in this local result and the method then returns
            // an empty dictionary, so the caller's BusinessResult never sees them and all labels
            // come back without a position.
            BusinessResult br = new BusinessResult();
            SheetIdMapId sheetIdMapId = MapDalService.GetSheetIdMapId(connect, br, userMapSheetSettingsId, domainId);
            if (!br.IsSuccess)
            {
                return result;
            }

            // A null here means only positions saved under the user's own sheet settings are read.
            Guid? mapSheetSettings = MapDalService.GetMapSheetSettings(connect, br, sheetIdMapId, domainId, null);
            if (!br.IsSuccess)
            {
                return result;
            }

            string positionTableName = LabelDalService.GetPositionTableName(tbl);

            string query = string.Format(CultureInfo.InvariantCulture,
@"
SELECT
    Position.MapObjectId,
    Position.AnchorX,
    Position.AnchorY,
    Position.BaseX,
    Position.BaseY
FROM {0} Position", positionTableName);

            // For each object the subquery picks one settings id among the two. The ORDER BY puts
            // the user's id first (0 before 1), so if an object has rows under both ids the user's
            // row wins; if it has only a row under the parameter id, that row is used.
            if (mapSheetSettings != null)
            {
                query += string.Format(CultureInfo.InvariantCulture,
@"
INNER JOIN (
    SELECT DISTINCT
        DomainId,
        MapObjectId,
        (
            SELECT TOP 1 LP.MapSheetSettingsId
            FROM {0} LP
            WHERE
                LP.MapSheetSettingsId IN (@ParameterMapSheetSettingsId, @UserMapSheetSettingsId)
                AND LP.DomainId = Pos.DomainId
                AND LP.MapObjectId = Pos.MapObjectId
            ORDER BY 
                CASE 
                    WHEN LP.MapSheetSettingsId = @ParameterMapSheetSettingsId THEN 1
                    WHEN LP.MapSheetSettingsId = @UserMapSheetSettingsId THEN 0
                END
        ) AS MapSheetSettingsId
    FROM {0} Pos
    WHERE Pos.MapSheetSettingsId IN (@ParameterMapSheetSettingsId, @UserMapSheetSettingsId)
) TT ON
    Position.DomainId = TT.DomainId
    AND Position.MapObjectId = TT.MapObjectId
    AND Position.MapSheetSettingsId = TT.MapSheetSettingsId", positionTableName);
            }

            // The object ids come through a table-valued parameter rather than an inline list, so
            // the SQL text does not grow with the number of ids.
            query +=
@"
WHERE
    Position.DomainId = @DomainId
    AND Position.MapObjectId IN (SELECT Id FROM @MapObjectIds)";

            // The outer filter repeats the two allowed settings ids; without the join branch, only
            // the user's settings id is accepted.
            if (mapSheetSettings != null)
            {
                query +=
@"
    AND Position.MapSheetSettingsId IN (@ParameterMapSheetSettingsId, @UserMapSheetSettingsId)";
            }
            else
            {
                query +=
@"
    AND Position.MapSheetSettingsId = @UserMapSheetSettingsId";
            }

            query += ";";

            using (SqlCommand com = connect.CreateSqlCommand(query))
            {
                // Parameters are added only after the full query text is built, and
                // @ParameterMapSheetSettingsId is added only in the branch whose SQL references
                // it.
                com.Parameters.Clear();
                com.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));
                com.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserMapSheetSettingsId", userMapSheetSettingsId));

                if (mapSheetSettings != null)
                {
                    com.Parameters.Add(SqlQueryService.CreateGuidParameter("@ParameterMapSheetSettingsId", mapSheetSettings.Value));
                }

                using (var reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // result.Add throws on a repeated MapObjectId, so the query must return at
                        // most one row per object; the join branch does this by keeping a single
                        // settings id per object. Null coordinates are read with -1 given as the
                        // default.
                        result.Add(
                           SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"),
                           new LabelPosition
                           {
                               Anchor = new Point2d(
                                   SqlQueryService.GetDoubleFromDataReader(reader, "AnchorX", -1),
                                   SqlQueryService.GetDoubleFromDataReader(reader, "AnchorY", -1)
                                   ),
                               Base = new Point2d(
                                   SqlQueryService.GetDoubleFromDataReader(reader, "BaseX", -1),
                                   SqlQueryService.GetDoubleFromDataReader(reader, "BaseY", -1)
                                   )
                           }
                        );
                    }
                }

                com.Parameters.Clear();
            }

            return result;
        }

        /// <summary>
        /// Upserts label positions: rows matching on domain, sheet settings and map object get new
        /// coordinates, others are inserted. Each LabelPosition must carry its MapObjectId and
        /// MapSheetSettingsId, since those form the match key.
        /// </summary>
        public static void UpdateLabelsPosition(MapObjectTables tbl, IEnumerable<LabelPosition> labelPositions, ConnectBase connect, BusinessResult br)
        {
            // The domain id is passed into the data table, so every row written carries the
            // current domain rather than a value from the positions themselves.
            int domainId = SqlQueryService.GetCurrentDomainId(true);

            // HOLDLOCK keeps the matched key range locked for the whole MERGE, so two concurrent
            // calls cannot both see a row as missing and both insert it.
            var query = string.Format(CultureInfo.InvariantCulture,
@"
MERGE INTO {0} WITH (HOLDLOCK) AS LP
USING @Source AS S
ON (
    LP.DomainId = S.DomainId
    AND LP.MapSheetSettingsId = S.MapSheetSettingsId
    AND LP.MapObjectId = S.MapObjectId)
WHEN MATCHED THEN
    UPDATE SET
        LP.AnchorX = S.AnchorX,
        LP.AnchorY = S.AnchorY,
        LP.BaseX = S.BaseX,
        LP.BaseY = S.BaseY
WHEN NOT MATCHED THEN
    INSERT (MapObjectId, MapSheetSettingsId, DomainId, AnchorX, AnchorY, BaseX, BaseY)
    VALUES (S.MapObjectId, S.MapSheetSettingsId, S.DomainId, S.AnchorX, S.AnchorY, S.BaseX, S.BaseY);", GetPositionTableName(tbl));

            // The positions are copied into a DataTable shaped for the table type named by
            // LabelPositionTableTypeFactory, which the MERGE reads as @Source.
            using (DataTable dataTable = LabelPositionTableTypeFactory.CreateDataTableWithRows(labelPositions, domainId))
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
                {
                    using (DataAccessCommand com = session.CreateSqlCommand(query))
                    {
                        com.Parameters.Add(
                            SqlQueryService.CreateDataTableParameter(
                                "@Source",
                                LabelPositionTableTypeFactory.TableTypeName,
                                dataTable));

                        // Only synchronized table families get the sync context attached to the
                        // command; others are written without it.
                        if (MapObjectDalService.IsSynchronized(tbl))
                        {
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.Label, com);
                        }

                        com.ExecuteNonQuery();

                        // The session is completed only when execution left the BusinessResult
                        // successful; on failure Complete is skipped and the error stays in br for
                        // the caller.
                        if (br.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes stored positions of the given objects in the current domain, across all sheet
        /// settings. An empty list returns at once without opening a session.
        /// </summary>
        public static void DeleteLabelsPosition(MapObjectTables tbl, IList<Guid> mapObjectIds, ConnectBase connect, BusinessResult br)
        {
            if (mapObjectIds.Count == 0)
            {
                return;
            }

            // The object ids are passed as a table-valued parameter and the domain id comes from
            // CreateDomainIdParameter, matching @DomainId in the text.
            string query = string.Format(CultureInfo.InvariantCulture,
@"
DELETE LP FROM {0} LP
WHERE 
    LP.MapObjectId IN (SELECT Id FROM @mapObjectIds) 
    AND LP.DomainId = @DomainId;", GetPositionTableName(tbl));

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand com = session.CreateSqlCommand(query))
                {
                    com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", mapObjectIds));
                    com.ExecuteNonQuery();

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes positions of every object whose sheet is in sheetIds, looked up through the
        /// object table of the same family. Unlike the id-based delete, an empty list still runs
        /// the statement, which then matches nothing.
        /// </summary>
        public static void DeleteLabelsPositionFromSheets(MapObjectTables tbl, List<Guid> sheetIds, ConnectBase connect, BusinessResult br)
        {
            // The subquery joins the object table to PV.Sheet_Domain on SheetId, so only objects
            // whose sheet appears there are affected.
            string query = string.Format(CultureInfo.InvariantCulture,
@"
DELETE LP FROM {0} LP
WHERE
    LP.MapObjectId IN (
        SELECT Id
        FROM {1} MO
            INNER JOIN PV.Sheet_Domain ON PV.Sheet_Domain.SheetId IN (SELECT Id FROM @SheetIds) AND PV.Sheet_Domain.SheetId = MO.SheetId)
    AND LP.DomainId = @DomainId;", GetPositionTableName(tbl), MapObjectDalService.GetTableName(tbl));

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand com = session.CreateSqlCommand(query))
                {
                    com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", sheetIds));
                    com.ExecuteNonQuery();

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes positions saved under any map sheet settings owned by one of the given thirds in
        /// the current domain, whatever objects they belong to.
        /// </summary>
        public static void DeleteLabelsPositionFromThird(MapObjectTables tbl, List<Guid> thirdIds, ConnectBase connect, BusinessResult br)
        {
            string query = string.Format(CultureInfo.InvariantCulture,
                @"
DELETE LP FROM {0} LP
INNER JOIN PV.MapSheetSettings MSS
    ON (MSS.id = LP.MapSheetSettingsId AND MSS.domainid = LP.DomainId)
WHERE
    MSS.ThirdId IN (SELECT id FROM @thirdIds)
    AND MSS.Domainid = @DomainId;",
                GetPositionTableName(tbl));

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand com = session.CreateSqlCommand(query))
                {
                    com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    com.ExecuteNonQuery();

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes positions saved under sheet settings of the given map category sheets. Unlike
        /// the other deletes it creates and returns its own BusinessResult, so callers must inspect
        /// the returned value for errors.
        /// </summary>
        public static BusinessResult DeleteLabelsPositionFromMapCategorySheet(MapObjectTables tbl, ConnectBase connect, List<Guid> mapCategorySheetIds)
        {
            BusinessResult br = new BusinessResult();

            string query = string.Format(CultureInfo.InvariantCulture,
                @"
DELETE LP FROM {0} LP
INNER JOIN PV.MapSheetSettings MSS ON MSS.id = LP.MapSheetSettingsId AND MSS.domainid = LP.DomainId
WHERE MSS.MapCategorySheetId IN (Select id FROM @mapCategorySheetIds) AND MSS.domainid = @DomainId;",
                GetPositionTableName(tbl));

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand com = session.CreateSqlCommand(query))
                {
                    com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapCategorySheetIds", mapCategorySheetIds));
                    com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    com.ExecuteNonQuery();

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Reads label positions for synchronization, one batch at a time, for the current third
        /// and domain. A Delete action loads only the key columns; other actions also load category
        /// sheet, third and coordinates.
        /// </summary>
        internal static BusinessResult<SyncLabelPositionCollection> SyncLoadLabelsPosition(FilterBase filter, MapObjectTables tbl)
        {
            BusinessResult<SyncLabelPositionCollection> results = new BusinessResult<SyncLabelPositionCollection>();
            results.Value = new SyncLabelPositionCollection();

            // The action comes from the ambient sync context, so this must run inside one; it
            // decides both the selected columns and what is read from each row.
            SyncAction syncAction = SyncSqlQueryService.CurrentSyncContext.SyncAction;

            string query =
@"
@SELECT
    LP.MapObjectId,
    LP.MapSheetSettingsId";

            if (syncAction != SyncAction.Delete)
            {
                query +=
@",
    MSS.MapCategorySheetId,
    MSS.ThirdId,
    LP.AnchorX,
    LP.AnchorY,
    LP.BaseX,
    LP.BaseY";
            }

            // Rows are limited to settings of the current third or with no third, whose category
            // sheet links to a Sheet_Domain entry with RightsLinkLevelId 1 or 2.
            query += string.Format(CultureInfo.InvariantCulture,
@"
@FROM {0} AS LP
    INNER JOIN PV.MapSheetSettings MSS ON LP.MapSheetSettingsId = MSS.Id AND LP.DomainId = MSS.DomainId
        INNER JOIN PV.MapCategorySheet MCS ON MSS.DomainId = MCS.DomainId AND MSS.MapCategorySheetId = MCS.Id
            INNER JOIN PV.Sheet_Domain S_D ON MCS.SheetId = S_D.SheetId AND MCS.DomainId = S_D.DomainId AND S_D.RightsLinkLevelId IN (1, 2)
@WHERE
    (MSS.ThirdId = @ThirdId OR MSS.ThirdId IS NULL)
    AND LP.DomainId = @DomainId",
            GetPositionTableName(tbl));

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(results))
            {
                using (DataAccessCommand com = session.CreateSqlCommand(query))
                {
                    // The third lookup needs the session's connection, so it runs after the
                    // session opens; a failure returns at once without completing the session.
                    Guid currentThirdId = PVContextService.GetCurrentThird(session.Connection as Connect, results);
                    if (!results.IsSuccess)
                    {
                        return results;
                    }

                    com.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId));
                    com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // The sync threshold is read from configuration and then passed both to
                    // CompleteQuery and to SaveLastEntityId, so the same value bounds the batch.
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SyncLabel45, session.Connection as Connect, results);
                    if (!results.IsSuccess)
                    {
                        return results;
                    }

                    // CompleteQuery receives the position table, the LP alias, the Id column, the
                    // threshold and the filter to finish the command before it runs.
                    SqlQueryService.CompleteQuery(com, LabelDalService.GetPositionTableName(tbl), "LP", "Id", threshold, filter);

                    // Holds the sync order of the last row read; it stays 0 when no row is
                    // returned.
                    int lastEntityId = 0;
                    using (DataAccessReaderResult reader = com.ExecuteReader())
                    {
                        results.Value = new SyncLabelPositionCollection();

                        while (reader.Read())
                        {
                            var row = new SyncLabelPosition
                            {
                                MapObjectId = reader.GetGuidValue("MapObjectId"),
                                MapSheetSettingsId = reader.GetGuidValue("MapSheetSettingsId")
                            };

                            if (syncAction != SyncAction.Delete)
                            {
                                row.MapCategorySheetId = reader.GetGuidValue("MapCategorySheetId");
                                // ThirdId is read as nullable because the WHERE clause also
                                // accepts settings with no third.
                                row.ThirdId = reader.GetNullableValue<Guid>("ThirdId");

                                row.Anchor = new Point2d(
                                    SqlQueryService.GetDoubleFromDataReader(reader, "AnchorX", -1),
                                    SqlQueryService.GetDoubleFromDataReader(reader, "AnchorY", -1));

                                row.Base = new Point2d(
                                    SqlQueryService.GetDoubleFromDataReader(reader, "BaseX", -1),
                                    SqlQueryService.GetDoubleFromDataReader(reader, "BaseY", -1));
                            }

                            results.Value.Add(row);

                            // Overwritten on each row, so after the loop it holds the order of the
                            // final row, which the next batch continues from.
                            lastEntityId = SqlQueryService.GetLastSyncOrder(reader);
                        }
                    }

                    // Every item maps to the same lastEntityId, the order of the final row, rather
                    // than to its own value.
                    SyncSqlQueryService.SaveLastEntityId<SyncLabelPosition, int>(
                        results.Value,
                        item => lastEntityId,
                        threshold);

                    if (results.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Reprojects every stored label position of the current domain into the given spatial
        /// reference system and writes the results back. Each position's source system is taken
        /// from the map object it labels.
        /// </summary>
        public static void UpdateSRSLabelPositions(MapObjectTables tbl, int spatialReferenceSystemId, ConnectBase connect, BusinessResult businessResult)
        {
            var labelPositions = new List<Tuple<LabelPosition, string>>();

            // The join to the object table supplies each object's SrsId, which drives the grouping
            // below.
            string queryGetLabelPostiions = string.Format(CultureInfo.InvariantCulture,
@"
SELECT
    LP.MapObjectId, LP.MapSheetSettingsId, LP.AnchorX, LP.AnchorY, LP.BaseX, LP.BaseY, M.SpatialReferenceSystemId as SrsId
FROM {0} LP
    INNER JOIN {1} as M on M.Id = LP.MapObjectId AND M.DomainId = LP.DomainId
WHERE
    LP.DomainId = @DomainId", GetPositionTableName(tbl), MapObjectDalService.GetTableName(tbl));

            using (var com = connect.CreateSqlCommand(queryGetLabelPostiions))
            {
                com.Parameters.Clear();
                com.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));

                using (var reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each position is paired with the string tag of its source projection,
                        // obtained by casting SrsId to PVProjection and passing it to
                        // EnumHelperPV.StringValueOf.
                        Tuple<LabelPosition, string> labelPosition = new Tuple<LabelPosition, string>(
                            new LabelPosition
                            {
                                MapObjectId = SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"),
                                MapSheetSettingsId = SqlQueryService.GetGuidFromDataReader(reader, "MapSheetSettingsId"),
                                Anchor = new Point2d(
                                    SqlQueryService.GetDoubleFromDataReader(reader, "AnchorX", -1),
                                    SqlQueryService.GetDoubleFromDataReader(reader, "AnchorY", -1)
                                ),
                                Base = new Point2d(
                                    SqlQueryService.GetDoubleFromDataReader(reader, "BaseX", -1),
                                    SqlQueryService.GetDoubleFromDataReader(reader, "BaseY", -1)
                                )
                            },
                            EnumHelperPV.StringValueOf((PVProjection)SqlQueryService.GetIntFromDataReader(reader, "SrsId"))
                        );

                        labelPositions.Add(labelPosition);
                    }
                }

                // With no positions there is nothing to transform or write, so no MERGE is issued.
                if (labelPositions.Count == 0)
                {
                    return;
                }

                // The cache is disposed once all groups are processed.
                using (var transformationCache = new TransformationCache())
                {
                    // The destination tag is computed once and reused for every source group.
                    string destinationCRSTag = EnumHelperPV.StringValueOf((PVProjection)spatialReferenceSystemId);

                    // On ne boucle pas sur tout les SRS de la carte car on ne fait la transformation que
                    // lorsque la table des LabelPositions pour une carte contient une position associé 
                    // au SRS dont on a besoin...
                    foreach (IGrouping<string, Tuple<LabelPosition, string>> labelPositionGroupePerSRS in labelPositions.GroupBy(item => item.Item2))
                    {
                        // One transformation per distinct source tag; for example, positions from
                        // two source systems give two groups and two Get calls, each to the same
                        // destination.
                        Transformation transformation = transformationCache.Get(labelPositionGroupePerSRS.Key, destinationCRSTag);

                        // Utilisation d'un tableau plutot qu'une liste pour pouvoir utiliser
                        // la méthode Transformation.Forward
                        var anchors = new ListEx<Point2d>(labelPositionGroupePerSRS.Select(item => item.Item1.Anchor));
                        var bases = new ListEx<Point2d>(labelPositionGroupePerSRS.Select(item => item.Item1.Base));
                        // Forward transforms the points in place over the first Count entries, so
                        // anchors and bases are rewritten in their arrays before being copied
                        // back.
                        transformation.Forward(anchors.Data, 0, anchors.Count);
                        transformation.Forward(bases.Data, 0, bases.Count);

                        int index = 0;
                        // The group is enumerated again in the same order as the Select calls
                        // above, so index i refers to the same position in both arrays and in this
                        // loop.
                        foreach (Tuple<LabelPosition, string> labelPosition in labelPositionGroupePerSRS)
                        {
                            labelPosition.Item1.Anchor = anchors[index];
                            labelPosition.Item1.Base = bases[index];
                            index++;
                        }
                    }
                }

                // The transformed positions still carry their MapObjectId and MapSheetSettingsId,
                // so the MERGE updates the existing rows in place; errors are reported through
                // businessResult.
                UpdateLabelsPosition(tbl, labelPositions.Select(obj => obj.Item1), connect, businessResult);
            }
        }
    }
}
