/*
 * Reads and writes map objects: geometry stored as WKB, plus a bounding box, a surface, a spatial
 * reference id and a business kind. Rows are stored in one of four tables chosen by
 * MapObjectTables, and the static helpers at the top give each table's SQL name, whether its
 * writes carry the sync context, and whether it has a SheetId column. Most writes open a
 * DataAccessSession on the caller's connection and pass the current DomainId. They attach the sync
 * context built from SyncConcept and call Complete only when the BusinessResult reports success.
 * Geometry-changing methods (Transform, UpdateSrs) load rows, rework each geometry in memory,
 * recompute bounding in EPSG:3857 and the area, and write back through UpdateMapObjects.
 * UpdateMapObjects can in turn fall back to AddMapObjects when a row is missing.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Projections;
using Lanlavik.IC.Common.Collections;
using IcRectangle2d = Lanlavik.IC.Common.Rectangle2d;
using IcPoint2d = Lanlavik.IC.Common.Point2d;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Data access for map object rows: an instance carries the SyncConcept used by its write
    /// methods, while the static methods take any sync concept as an argument or do not use one.
    /// </summary>
    public class MapObjectDalService
    {
        /// <summary>
        /// The returned name is spliced into query text with string.Format by most methods here, so
        /// only these four constant names ever reach SQL that way; any other enum value throws
        /// NotImplementedException before a query is built.
        /// </summary>
        public static string GetTableName(MapObjectTables tbl) =>
            tbl switch
            {
                MapObjectTables.MapObject => "PV.MapObject",
                MapObjectTables.MapObjectSecondaryDomain => "PV.MapObjectSecondaryDomain",
                MapObjectTables.MapObjectExclusionZone => "PV.MapObjectExclusionZntZone",
                MapObjectTables.MapObjectExcludedArea => "PV.MapObjectExcludedZntArea",
                _ => throw new NotImplementedException(),
            };

        /// <summary>
        /// In the shown code this decides only whether DeleteMapObject attaches the sync context;
        /// the other write methods attach it whatever the table.
        /// </summary>
        public static bool IsSynchronized(MapObjectTables tbl) =>
            tbl switch
            {
                MapObjectTables.MapObject
                or MapObjectTables.MapObjectExcludedArea
                    => true,

                MapObjectTables.MapObjectSecondaryDomain
                or MapObjectTables.MapObjectExclusionZone
                    => false,
                _ => throw new NotImplementedException(),
            };

        /// <summary>
        /// Add, LoadMapObjects and GetLoadMapObjectsQuery use this to decide whether SheetId
        /// appears in the column lists and filters; the exclusion zone and excluded area tables are
        /// treated as having no sheet column.
        /// </summary>
        public static bool HaveSheetIdColumn(MapObjectTables tbl) =>
            tbl switch
            {
                MapObjectTables.MapObject
                or MapObjectTables.MapObjectSecondaryDomain
                    => true,

                MapObjectTables.MapObjectExclusionZone
                or MapObjectTables.MapObjectExcludedArea
                    => false,
                _ => throw new NotImplementedException(),
            };

        /// <summary>
        /// Picks the table for a sheet kind. Only the Zonings, Parks and Unit branches touch the
        /// database, asking the sheet's right link level: for example, a Parks sheet whose level is
        /// ByOwner maps to MapObjectSecondaryDomain, any other level to MapObject. Protected zones
        /// and areas map to their own tables, and every other kind, including None, falls back to
        /// MapObject.
        /// </summary>
        public static MapObjectTables GetMapObjectTable(ConnectBase connect, BusinessResult br, Guid sheetId, SheetBusinessKindKind sheetBusinessKind) =>
            sheetBusinessKind switch
            {
                SheetBusinessKindKind.Zonings
                or SheetBusinessKindKind.Parks
                or SheetBusinessKindKind.Unit
                    => SheetDalService.GetRightLinkLevel(connect, br, sheetId) != RightLinkLevel.ByOwner
                        ? MapObjectTables.MapObject
                        : MapObjectTables.MapObjectSecondaryDomain,

                SheetBusinessKindKind.ProtectedZones
                    => MapObjectTables.MapObjectExclusionZone,

                SheetBusinessKindKind.ProtectedAreas
                    => MapObjectTables.MapObjectExcludedArea,

                _ => MapObjectTables.MapObject,
            };

        /// <summary>
        /// Handed to SyncSqlQueryService.UseContextInQuery by the instance write methods; an
        /// instance built with the parameterless constructor leaves it unset, and that unset value
        /// is what those calls receive.
        /// </summary>
        public SyncConcept SyncConcept { get; set; }

        public MapObjectDalService() { }

        public MapObjectDalService(SyncConcept syncConcept) => SyncConcept = syncConcept;

        /// <summary>
        /// Opens a dedicated Connect for this call only; the using declaration disposes it once the
        /// insert has run.
        /// </summary>
        public void AddMapObjects(Guid sheetId, IReadOnlyCollection<PVMapObject> mapObjectList, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            using var myConnection = new Connect();
            myConnection.Open();
            AddMapObjects(sheetId, mapObjectList, myConnection, businessResult, tbl);
        }

        /// <summary>
        /// Returns before creating the adder when the list is empty. Each non-null object is
        /// inserted through one shared MapObjectAdder for the sheet, and null entries are skipped
        /// rather than reported. The connection is converted with as, so a ConnectBase that is not
        /// a Connect reaches the adder as null.
        /// </summary>
        public void AddMapObjects(Guid sheetId, IReadOnlyCollection<PVMapObject> mapObjectList, ConnectBase connect, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            if (mapObjectList.Count == 0) return;

            // The adder is built with this instance's SyncConcept and the target table, and the
            // using block disposes it after the last object has gone through Execute.
            using (var adder = new MapObjectAdder(SyncConcept, connect as Connect, businessResult, tbl, true))
            {
                foreach (var mapObject in mapObjectList)
                {
                    if (mapObject == null) continue;

                    adder.Execute(sheetId, mapObject);
                }
            }
        }

        /// <summary>
        /// Static bulk insert into any of the four tables: rows are sent through a table-valued
        /// parameter and copied with INSERT ... SELECT. DomainId always comes from the current
        /// domain, not from the rows. For tables with a SheetId column, sheetId must have a value,
        /// because sheetId.Value is read when the parameter is built; for the other tables it may
        /// be null.
        /// </summary>
        public static void Add(
            Guid? sheetId,
            IReadOnlyCollection<PVMapObject> mos,
            ConnectBase conn,
            BusinessResult br,
            MapObjectTables tbl,
            SyncConcept syncConcept)
        {
            if (mos.Count == 0) return;

            // Both values are derived from tbl once, before the query text is built, so the column
            // list and the parameter list below agree.
            string tblName = GetTableName(tbl);
            bool haveSheetIdColumn = HaveSheetIdColumn(tbl);

            var sbQuery = new StringBuilder();
            sbQuery.Append("INSERT INTO ");
            sbQuery.AppendLine(tblName);
            sbQuery.Append("(Id, ");
            // SheetId is added to the column list and to the select list at the same position, so
            // the INSERT columns and SELECT expressions stay aligned whether or not the table has
            // that column.
            if (haveSheetIdColumn)
            {
                sbQuery.Append("SheetId, ");
            }
            sbQuery.AppendLine("DomainId, ObjectBusinessKindId, SpatialReferenceSystemId, Xmin, Ymin, Xmax, Ymax, MapSurface, BellatroWKB)");
            sbQuery.AppendLine("SELECT");
            sbQuery.Append("Id, ");
            if (haveSheetIdColumn)
            {
                sbQuery.Append("@SheetId, ");
            }
            sbQuery.AppendLine("@DomainId, ObjectBusinessKindId, SpatialReferenceSystemId, Xmin, Ymin, Xmax, Ymax, MapSurface, BellatroWKB");
            sbQuery.AppendLine("FROM @MapObjects");
            string query = sbQuery.ToString();

            // The same command, parameters and data table are reused for every batch; only the
            // content of the data table changes between executions.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(conn, br))
            using (var mapObjectsTable = MapObjectDataTable.Create())
            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (haveSheetIdColumn)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId.Value));
                }
                // The table-valued parameter points at mapObjectsTable itself, so refilling that
                // table before each execution changes what the next ExecuteNonQuery sends.
                command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@MapObjects", "PV.MapObjectTableType", mapObjectsTable));
                SyncSqlQueryService.UseContextInQuery(syncConcept, command);
                // Rows go out in groups of at most 1000: for example, 2500 objects give three
                // executions of 1000, 1000 and 500 rows.
                foreach (var batch in mos.Batch(1000))
                {
                    // Clearing first keeps rows of the previous batch from being inserted a second
                    // time.
                    mapObjectsTable.Clear();
                    MapObjectDataTable.Insert(mapObjectsTable, sheetId, batch);
                    command.ExecuteNonQuery();
                }
                // Complete is reached only when br reports success after all batches have run.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts a copy of one PV.MapObject row under idNewMapObject, keeping its sheet, business
        /// kind, SRS, bounding, surface and WKB. The source row is only found within the current
        /// domain; if it is not there, the INSERT ... SELECT adds nothing and no violation is
        /// recorded.
        /// </summary>
        public void CopyMapObject(Guid idNewMapObject, Guid idMapObjectCopy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(idNewMapObject, "idNewMapObject");
            ParameterHelper.CheckNullParameter(idMapObjectCopy, "idMapObjectCopy");

            const string myQuery = @"INSERT INTO PV.MapObject
                                       (Id
                                       ,DomainId
                                       ,SheetId
                                       ,ObjectBusinessKindId
                                       ,SpatialReferenceSystemId 
                                       ,Xmin
                                       ,Ymin
                                       ,Xmax
                                       ,Ymax
                                       ,MapSurface
                                       ,BellatroWKB)
                                 SELECT @idNewMapObject
                                  ,DomainId
                                  ,SheetId
                                  ,ObjectBusinessKindId
                                  ,SpatialReferenceSystemId 
                                  ,Xmin
                                  ,Ymin
                                  ,Xmax
                                  ,Ymax
                                  ,MapSurface
                                  ,BellatroWKB
                              FROM PV.MapObject
                              where PV.MapObject.Id = @idMapObjectCopy
                                AND PV.MapObject.DomainId = @DomainId";

            // The scope option comes from the caller's connection, and the scope is completed only
            // when businessResult is still successful after the insert.
            using (TransactionScope myTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // DalHelper returns the connection to use for the caller's connect;
                // DisposeConnectLocal in the finally block receives both values for the release.
                Connect myConnection = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (SqlCommand myCommand = myConnection.CreateSqlCommand(myQuery))
                    {
                        myCommand.Parameters.Clear();
                        myCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@idMapObjectCopy", idMapObjectCopy));
                        myCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@idNewMapObject", idNewMapObject));
                        myCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, myCommand);
                        myCommand.ExecuteNonQuery();
                    }

                    if (businessResult.IsSuccess)
                        myTransactionScope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    (new SqlDataExceptionHandlerMapObject()).Analyze(sqlEx, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(myConnection, connect);
                }
            }
        }

        /// <summary>
        /// Convenience overload that opens its own connection for the deletion and disposes it when
        /// the call ends.
        /// </summary>
        public void DeleteMapObjects(List<Guid> mapObjectIds, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            using var myConnection = new Connect();
            myConnection.Open();

            DeleteMapObjects(mapObjectIds, myConnection, businessResult, tbl);
        }

        /// <summary>
        /// Deletes the rows whose ids are listed, restricted to the current domain, together with
        /// their label positions. A null businessResult is replaced so the IsSuccess check at the
        /// end always has an object, and an empty id list returns before any session is opened.
        /// </summary>
        public void DeleteMapObjects(List<Guid> mapObjectIds, ConnectBase connect, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            ParameterHelper.CheckNullParameter(mapObjectIds, "mapObjectIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            businessResult ??= new BusinessResult();

            if (mapObjectIds.IsEmpty())
                return;

            // The session is opened before the label positions are removed, and those positions
            // are deleted before the map object rows with the same ids, both on the caller's
            // connection.
            using var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, businessResult);
            LabelDalService.DeleteLabelsPosition(tbl, mapObjectIds, connect, businessResult);

            // Ids are matched through a join on the @Ids table parameter, and the domain condition
            // sits in the join so rows of other domains with the same id are never deleted.
            var query = string.Format(CultureInfo.InvariantCulture, @"DELETE MO
FROM {0} MO WITH (FORCESEEK)
    INNER JOIN @Ids I ON (MO.DomainId = @DomainId AND MO.Id = I.Id)
", GetTableName(tbl));

            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", mapObjectIds));
                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                command.ExecuteNonQuery();
            }

            // Complete is called only when neither the label deletion nor the row deletion
            // reported a problem in businessResult.
            if (businessResult.IsSuccess)
                session.Complete();
        }

        /// <summary>
        /// Deletes every row of the given sheets in the current domain, with their label positions,
        /// directly on the caller's connection, without opening a session of its own. The sync
        /// context is attached only for the tables IsSynchronized marks. SqlException is turned
        /// into violations in businessResult instead of propagating.
        /// </summary>
        public void DeleteMapObject(MapObjectTables tbl, List<Guid> sheetIds, BusinessResult businessResult, ConnectBase connect)
        {
            try
            {
                // Label positions of the sheets are removed before the map object rows are
                // deleted.
                LabelDalService.DeleteLabelsPositionFromSheets(tbl, sheetIds, connect, businessResult);                

                var query = string.Format(CultureInfo.InvariantCulture, @"
DELETE FROM {0}
WHERE DomainId = @DomainId
    AND SheetId IN (SELECT Id FROM @SheetIds);", GetTableName(tbl));

                using (var myCommand = connect.CreateSqlCommand(query))
                {
                    myCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", sheetIds));
                    myCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (IsSynchronized(tbl))
                    {
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, myCommand);
                    }
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException sqlEx)
            {
                new SqlDataExceptionHandlerMapObject().Analyze(sqlEx, businessResult);
            }
        }

        /// <summary>
        /// Wraps one object in a list and goes through the overload that opens its own connection,
        /// which also removes the object's label positions before updating.
        /// </summary>
        public void UpdateMapObject(PVMapObject mapObject, Guid sheetId, bool addMapObjectIfNotExist, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            ParameterHelper.CheckNullParameter(mapObject, "mapObject");

            UpdateMapObjects(new List<PVMapObject> { mapObject }, sheetId, addMapObjectIfNotExist, businessResult, tbl);
        }

        /// <summary>
        /// Opens a dedicated connection and calls the main overload with deleteLabelPos set to
        /// true.
        /// </summary>
        public void UpdateMapObjects(List<PVMapObject> mapObjects, Guid sheetId, bool addMapObjectIfNotExist, BusinessResult businessResult, MapObjectTables tbl)
        {
            using var myConnection = new Connect();
            myConnection.Open();

            UpdateMapObjects(mapObjects, sheetId, addMapObjectIfNotExist, myConnection, businessResult, tbl, true);
        }

        /// <summary>
        /// Updates each non-null object by Id within the current domain; SheetId is not part of the
        /// WHERE clause, so sheetId only matters when a row is missing. A null businessResult is
        /// replaced, and an empty list returns before any label or row change. Label positions are
        /// removed first only when deleteLabelPos is true.
        /// </summary>
        public void UpdateMapObjects(List<PVMapObject> mapObjects, Guid sheetId, bool addMapObjectIfNotExist, ConnectBase connect, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject, bool deleteLabelPos = false)
        {
            ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");
            ParameterHelper.CheckNullParameter(connect, "connect");

            businessResult ??= new BusinessResult();

            if (mapObjects.Count < 1)
                return;

            if (deleteLabelPos)
            {
                // The ids of all objects in the list are passed at once, before any row is
                // updated.
                LabelDalService.DeleteLabelsPosition(
                    tbl,
                    mapObjects.Select(item => item.Id).ToList(),
                    connect,
                    businessResult);
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, businessResult))
            {
                foreach (PVMapObject mapObject in mapObjects)
                {
                    if (mapObject == null) continue;

                    string query;
                    // An empty ObjectBusinessKindId selects the query that leaves the stored
                    // business kind unchanged. A set one selects the query that also overwrites
                    // it.
                    if (mapObject.ObjectBusinessKindId.IsNullOrEmpty())
                    {
                        query = string.Format(CultureInfo.InvariantCulture, @"  
                                UPDATE {0}
                                   SET 
                                      SpatialReferenceSystemId = @SrsId
                                      ,Xmin = @Xmin
                                      ,Ymin = @Ymin
                                      ,Xmax = @Xmax
                                      ,Ymax = @Ymax
                                      ,MapSurface = @MapSurface
                                      ,BellatroWKB = @BellatroWKB
                                 WHERE DomainId = @DomainId
                                   AND Id = @MapObjectId
                                ", GetTableName(tbl));
                    }
                    else
                    {
                        query = string.Format(CultureInfo.InvariantCulture, @"  
                                UPDATE {0}
                                   SET 
                                      ObjectBusinessKindId = @ObjectBusinessKindId
                                      , SpatialReferenceSystemId = @SrsId
                                      ,Xmin = @Xmin
                                      ,Ymin = @Ymin
                                      ,Xmax = @Xmax
                                      ,Ymax = @Ymax
                                      ,MapSurface = @MapSurface
                                      ,BellatroWKB = @BellatroWKB
                                 WHERE DomainId = @DomainId
                                   AND Id = @MapObjectId
                                ", GetTableName(tbl));
                    }

                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", mapObject.Id));
                        // The rectangle maps to the row as Left to Xmin, Bottom to Ymin, Right to
                        // Xmax and Top to Ymax. The explicit double to decimal casts throw
                        // OverflowException for NaN, infinities or values beyond the decimal
                        // range.
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Xmin", (decimal)mapObject.Bounding.Left));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Ymin", (decimal)mapObject.Bounding.Bottom));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Xmax", (decimal)mapObject.Bounding.Right));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Ymax", (decimal)mapObject.Bounding.Top));
                        command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@BellatroWKB", mapObject.Wkb));
                        // This parameter is added only in the case where the chosen query
                        // references it.
                        if (!mapObject.ObjectBusinessKindId.IsNullOrEmpty())
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ObjectBusinessKindId", mapObject.ObjectBusinessKindId));

                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MapSurface", (decimal)mapObject.Area));

                        // [Garder la valeur Int au lieu de faire un enum]. 
                        // Car le nombre d'enum vont augmenter + haut code + code facile à suivre + code + simple à passer en prod 
                        int spatialReferenceSystemId = (int)mapObject.SrsId.GetProjection();

                        // The integer value of the projection parsed from the SRS string is what
                        // gets written to SpatialReferenceSystemId.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SrsId", spatialReferenceSystemId));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                        // A CommandResult of 0 means no row matched. With a non-empty sheetId, the
                        // object is inserted when it has a business kind and
                        // addMapObjectIfNotExist is true, and otherwise gets a critical NotExist
                        // violation on that entity. With Guid.Empty, as UpdateSrs passes, a
                        // missing row is silently skipped.
                        var myRecordResult = command.ExecuteNonQuery();

                        //pas d'objet dans la base
                        if ((myRecordResult.CommandResult == 0) && (sheetId != Guid.Empty))
                        {
                            //si le mapObject id n'est pas null (soit l'objet est dans la feuille mais n'existe pas), et que l'on souhaite le rajouter lorsqu'il n'existe pas.
                            if (!mapObject.ObjectBusinessKindId.IsNullOrEmpty() & addMapObjectIfNotExist)
                            {
                                // The fallback insert runs through AddMapObjects on the same
                                // connection and table, so it uses this instance's SyncConcept
                                // like the update did.
                                var mapObjectList = new List<PVMapObject> { mapObject };
                                AddMapObjects(sheetId, mapObjectList, connect, businessResult, tbl);
                            }
                            else
                                businessResult.EntitiesRef[mapObject].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Critical,
                                    "Common.Message.ErrorEntityNotExist");
                        }
                    }
                }

                // Complete covers all the updates and any fallback inserts, and only when nothing
                // in the loop reported a failure.
                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Applies the affine matrix m to the stored geometries of the listed ids in one sheet,
        /// then writes them back. Ids that are not found, or that belong to another sheet of a
        /// table with a SheetId column, are simply not loaded and therefore not changed. The write
        /// uses addMapObjectIfNotExist false and removes the objects' label positions first.
        /// </summary>
        public void Transform(IReadOnlyCollection<Guid> ids, Guid sheetId, Matrix2Dd m, ConnectBase connect, BusinessResult br, MapObjectTables tbl)
        {
            if (ids.Count == 0) return;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, br))
            using (var tc = new TransformationCache())
            {
                // Bounding boxes are always expressed in EPSG:3857 whatever the geometry's own
                // SRS, with reprojections served from the shared cache tc.
                var gbc = new GeoBoundingSrsComputer(tc, "EPSG:3857");

                var mapObjects = LoadMapObjects(ids, sheetId, session.Connection as Connect, br, tbl);
                foreach (var mapObject in mapObjects)
                {
                    // The geometry is moved before its WKB, bounding and area are taken again, so
                    // all three stored values describe the transformed shape.
                    var g = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
                    g.Transform(m);
                    mapObject.Wkb = g.ToWKB();
                    mapObject.Bounding = gbc.Compute(g);
                    mapObject.Area = g.Area();
                }

                // The rows are written on the session's own connection, so the load and the update
                // run inside the same session.
                UpdateMapObjects(mapObjects, sheetId, false, session.Connection as Connect, br, tbl, true);

                if (br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// A Guid.Empty sheet id turns off the sheet filter, and FirstOrDefault yields null when
        /// the id is not found in the current domain.
        /// </summary>
        public static PVMapObject LoadMapObject(Guid mapObjectId, Connect connect, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            return LoadMapObjects(new List<Guid> { mapObjectId }, Guid.Empty, connect, businessResult, tbl)
                .FirstOrDefault();
        }

        /// <summary>
        /// Overload that hands a null connection on to the main overload, which passes it to the
        /// DataAccessSession.
        /// </summary>
        public static List<PVMapObject> LoadMapObjects(IReadOnlyCollection<Guid> mapObjectIds, Guid sheetId, BusinessResult businessResult = null, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            return LoadMapObjects(mapObjectIds, sheetId, null, businessResult, tbl);
        }

        /// <summary>
        /// Returns an empty list without touching the database when mapObjectIds is null or empty.
        /// Each returned row becomes a PVMapObject with bounding, WKB, business kind, surface, SRS
        /// string, SheetId when the table has that column, and GeometryType parsed from the WKB.
        /// The query has no ORDER BY, so the result order is not tied to the order of the requested
        /// ids.
        /// </summary>
        public static List<PVMapObject> LoadMapObjects(IReadOnlyCollection<Guid> mapObjectIds, Guid sheetId, ConnectBase connect, BusinessResult businessResult, MapObjectTables tbl = MapObjectTables.MapObject)
        {
            var listMapObject = new List<PVMapObject>();

            businessResult ??= new BusinessResult();

            if (mapObjectIds == null || mapObjectIds.Count == 0)
                return listMapObject;

            var haveSheetIdColumn = HaveSheetIdColumn(tbl);
            var query = GetLoadMapObjectsQuery(tbl, sheetId);

            // The transaction option of the session is derived from the caller's connection, as in
            // CopyMapObject.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, DalHelper.GetTransactionScopeOption(connect), businessResult))
            using (var command = session.CreateSqlCommand(query))
            {
                // The query references @sheetId only when the table has a SheetId column and
                // sheetId is non-empty. For tables without the column the parameter may still be
                // added but is not used, which SQL Server accepts.
                if (!sheetId.IsNullOrEmpty())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@sheetId", sheetId));
                }
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", mapObjectIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The Lanlavik domain id filters the join to the spatial reference system table,
                // while @DomainId filters the map objects themselves.
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var mapObject = new PVMapObject();
                        mapObject.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        // -1 is passed as the fallback value when a bounding or surface column can
                        // be read no other way.
                        mapObject.Bounding = new IcRectangle2d
                        {
                            Top = SqlQueryService.GetDoubleFromDataReader(reader, "Ymax", -1),
                            Bottom = SqlQueryService.GetDoubleFromDataReader(reader, "Ymin", -1),
                            Left = SqlQueryService.GetDoubleFromDataReader(reader, "Xmin", -1),
                            Right = SqlQueryService.GetDoubleFromDataReader(reader, "Xmax", -1)
                        };
                        mapObject.Wkb = SqlQueryService.GetSqlBytesFromDataReader(reader, "BellatroWKB");
                        mapObject.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(reader, "ObjectBusinessKindId");
                        if (haveSheetIdColumn)
                        {
                            mapObject.SheetId = SqlQueryService.GetGuidFromDataReader(reader, "SheetId");
                        }
                        mapObject.Area = SqlQueryService.GetDoubleFromDataReader(reader, "Surface", -1);
                        mapObject.SrsId = SqlQueryService.GetStringFromDataReader(reader, "SrsId");

                        // GeometryType is not stored in a column here; it is obtained by parsing
                        // the WKB just read with its SRS.
                        var geo = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
                        mapObject.GeometryType = geo.GeometryType;

                        listMapObject.Add(mapObject);
                    }
                }
                // The session is completed once the reader is done, as this method only reads.
                session.Complete();
            }

            return listMapObject;
        }

        /// <summary>
        /// Builds the SELECT for LoadMapObjects. The SheetId fragment ends with its own comma and
        /// comes before the SrsId column, so the column list stays valid with or without it. For
        /// example, the excluded area table produces neither the SheetId column nor the sheet
        /// filter, even when a sheet id is given.
        /// </summary>
        private static string GetLoadMapObjectsQuery(MapObjectTables tbl, Guid sheetId)
        {
            var haveSheetIdColumn = HaveSheetIdColumn(tbl);

            var sbQuery = new StringBuilder();
            sbQuery.Append(@"
SELECT
    MO.Id as Id, 
    MO.Xmin as Xmin,
    MO.Xmax as Xmax,
    MO.Ymin as Ymin,
    MO.Ymax as Ymax,
    MO.BellatroWKB as BellatroWKB,
    MO.MapSurface as Surface,
    MO.ObjectBusinessKindId as ObjectBusinessKindId,");
            if (haveSheetIdColumn)
            {
                sbQuery.Append(@"
    MO.SheetId,");
            }
            sbQuery.Append(@"
    PV_System.SpatialReferenceSystem.SrsId as SrsId");
            sbQuery.AppendFormat(CultureInfo.InvariantCulture, @"
FROM {0} MO
    INNER JOIN PV_System.SpatialReferenceSystem ON (MO.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId)
WHERE 
    MO.DomainId = @DomainId
    AND MO.Id IN (SELECT id FROM @mapObjectIds)", GetTableName(tbl));
            if (haveSheetIdColumn && !sheetId.IsNullOrEmpty())
            {
                sbQuery.Append(@"
    AND MO.SheetId = @sheetId");
            }
            return sbQuery.ToString();
        }

        /// <summary>
        /// Returns the raster map object of a sheet in br.Value, leaving Value null when none
        /// exists and none can be built. It looks first for a PV.MapObject row whose business kind
        /// has the raster map object kind. If none is found and existGeoDataBase is true, it builds
        /// one from unused raster tiles and inserts it.
        /// </summary>
        public static BusinessResult<PVMapObject> LoadRasterMapObject(Guid sheetId, ConnectBase connect, bool existGeoDataBase)
        {
            var br = new BusinessResult<PVMapObject>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, br))
            {
                var query = @"SELECT TOP 1 PV.MapObject.Id as Id, 
                                        PV.MapObject.Xmin as Xmin,
                                        PV.MapObject.Xmax as Xmax,
                                        PV.MapObject.Ymin as Ymin,
                                        PV.MapObject.Ymax as Ymax,
                                        BellatroWKB as BellatroWKB,
                                        PV.MapObject.MapSurface as Surface,
                                        PV.MapObject.ObjectBusinessKindId as ObjectBusinessKindId,
                                        PV_System.SpatialReferenceSystem.SrsId as SrsId,
                                        PV.ObjectBusinessKind.MapObjectKindId as MapObjectKindId
                                        FROM PV.MapObject
                                            INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId )
                                            INNER JOIN PV.ObjectBusinessKind ON (PV.MapObject.ObjectBusinessKindId = PV.ObjectBusinessKind.Id AND PV.ObjectBusinessKind.MapObjectKindId = @MapObjectKindId)
                                        WHERE PV.MapObject.SheetId = @sheetId
                                        AND PV.MapObject.DomainId = @DomainId;";

                using (var oCommand = session.CreateSqlCommand(query))
                {
                    oCommand.Parameters.Clear();
                    oCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@sheetId", sheetId));
                    oCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    oCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The integer value of GeometryType.Raster is compared with MapObjectKindId of
                    // the business kind joined to the row.
                    oCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@MapObjectKindId", (int)GeometryType.Raster));

                    using (var reader = oCommand.ExecuteReader())
                    {
                        // Because of TOP 1 the loop body runs at most once, so br.Value is either
                        // that one row or still null.
                        while (reader.Read())
                        {
                            br.Value = new PVMapObject();

                            br.Value.Id = reader.GetGuidValue("Id");
                            br.Value.Bounding = new IcRectangle2d()
                            {
                                Top = reader.GetValue<double>("Ymax"),
                                Bottom = reader.GetValue<double>("Ymin"),
                                Left = reader.GetValue<double>("Xmin"),
                                Right = reader.GetValue<double>("Xmax"),
                            };
                            br.Value.ObjectBusinessKindId = reader.GetGuidValue("ObjectBusinessKindId");
                            br.Value.GeometryType = (GeometryType)reader.GetValue<int>("MapObjectKindId");
                            // The WKB is cast directly to byte[] here, unlike LoadMapObjects,
                            // which reads it through SqlQueryService.
                            br.Value.Wkb = (byte[])reader["BellatroWKB"];
                            br.Value.Area = reader.GetValue<double>("Surface");
                            br.Value.SrsId = reader.GetStringValue("SrsId");
                            br.Value.SheetId = sheetId;
                        }
                    }
                }

                // The fallback is tried only when the query found nothing and existGeoDataBase is
                // true.
                if (br.Value == null && existGeoDataBase)
                {
                    // The raster service's result is merged into br first, so its violations count
                    // in the IsSuccess check before Complete.
                    var raster = RasterDalService.LoadMapObjectIdForUnusedRasterTiles(connect, sheetId);
                    br.Merge(raster);

                    if (!raster.Value.IsNullOrEmpty())
                    {
                        br.Value = new PVMapObject();
                        //On va récupérer un mapObject de raster.
                        br.Value.Id = raster.Value;
                        // The bounding comes from GetBoundingFromTiles, which is called with the
                        // connection only and no sheet id.
                        br.Value.Bounding = RasterDalService.GetBoundingFromTiles(connect).Value;
                        // The business kind is looked up for the Raster object kind under the
                        // Picture sheet kind. See GetObjectBusinessKindId for what happens when
                        // none is configured.
                        br.Value.ObjectBusinessKindId = GetObjectBusinessKindId(ObjectKind.Raster, SheetBusinessKindKind.Picture, connect as Connect, br);
                        br.Value.GeometryType = GeometryType.Raster;
                        // The stored geometry is a raster in EPSG:3857 whose coordinates equal the
                        // tile bounding. Its connection string carries Type=User and the map
                        // object id, and that information ends up in the WKB.
                        var geom = new Raster("EPSG:3857");
                        geom.Coordinates = br.Value.Bounding;
                        geom.ConnectionString = new ConnectionStringBuilder()
                            .Add("Type", "User")
                            .Add("Id", br.Value.Id.ToString())
                            .ToConnectionString();
                        br.Value.Wkb = geom.ToWKB();
                        // The area is set to 0 for this generated raster object.
                        br.Value.Area = 0;
                        br.Value.SrsId = "EPSG:3857";
                        br.Value.SheetId = sheetId;

                        // The insert collects its problems in its own result, which is then merged
                        // into br. The new service instance has no SyncConcept set, so the insert
                        // runs with that unset value.
                        var addBR = new BusinessResult();
                        var dalService = new MapObjectDalService();
                        // The insert runs on the session's connection, so it falls within the same
                        // session that is completed just below.
                        dalService.AddMapObjects(sheetId, new List<PVMapObject> { br.Value }, session.Connection as Connect, addBR, MapObjectTables.MapObject);
                        br.Merge(addBR);
                    }
                }
                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Returns the union bounding rectangle of the listed PV.MapObject rows in either the
        /// current or the Lanlavik domain, computed in SQL with MIN and MAX. The rectangle is built
        /// as (left, bottom, width, height). For example, boxes (0,0)-(10,5) and (4,2)-(20,8) give
        /// left 0, bottom 0, right 20 and top 8, so a width of 20 and a height of 8.
        /// </summary>
        public static IcRectangle2d GetBoundingFromMapObjectIds(List<Guid> mapObjectIds, BusinessResult currentBusinessResult)
        {
            ParameterHelper.CheckNullParameter(mapObjectIds, "mapObjectIds");

            using Connect connect = new Connect();

            // The connection is opened before the empty-list check, so even an empty list opens a
            // connection that is then disposed.
            connect.Open();

            currentBusinessResult ??= new BusinessResult();

            // An empty id list yields a default rectangle without querying.
            if (mapObjectIds.Count == 0)
                return new IcRectangle2d();

            // These starting values are replaced by the values read from the single aggregate row
            // once the query runs.
            double left = double.MaxValue;
            double bottom = double.MaxValue;
            double right = double.MinValue;
            double top = double.MinValue;

            using (TransactionScope myTransactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    using (SqlCommand myCommand = connect.CreateSqlCommand(
                        @"    
                            SELECT 
                                MIN(PV.MapObject.Xmin) as Xmin,
                                MIN(PV.MapObject.Ymin) as Ymin,
                                MAX(PV.MapObject.Xmax) as Xmax,
                                MAX(PV.MapObject.Ymax) as Ymax
                            FROM 
                                PV.MapObject
                            WHERE 
                                PV.MapObject.Id IN (SELECT Id FROM @MapObjectIds)
                                AND PV.MapObject.DomainId IN (@LanlavikDomainId, @DomainId);
                         ;"))
                    {
                        myCommand.Parameters.Clear();
                        myCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));
                        myCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        myCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        myCommand.ExecuteNonQuery();

                        using (SqlDataReader myReader = myCommand.ExecuteReader())
                        {
                            myReader.Read();

                            // When no listed id matches, the aggregates come back NULL and the
                            // fallback 0 is used, giving a zero-size rectangle at the origin.
                            left = SqlQueryService.GetDoubleFromDataReader(myReader, "Xmin", 0);
                            bottom = SqlQueryService.GetDoubleFromDataReader(myReader, "Ymin", 0);
                            right = SqlQueryService.GetDoubleFromDataReader(myReader, "Xmax", 0);
                            top = SqlQueryService.GetDoubleFromDataReader(myReader, "Ymax", 0);
                        }
                    }

                    // This check uses HasViolations, where the other methods use IsSuccess.
                    if (!currentBusinessResult.HasViolations())
                        myTransactionScope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    (new SqlDataExceptionHandlerMapObject()).Analyze(sqlEx, currentBusinessResult);
                }
            }

            return new IcRectangle2d(left, bottom, right - left, top - bottom);
        }

        /// <summary>
        /// Reprojects every row of the table in the current domain to the given SRS. Label
        /// positions are updated first, then all rows are read, each geometry is transformed, and
        /// its area, EPSG:3857 bounding, WKB and SRS are recomputed before the rows are written
        /// back. SqlException is recorded in businessResult, and the local connection is released
        /// in finally.
        /// </summary>
        public void UpdateSrs(MapObjectTables tbl, int spatialReferenceSystemId, Connect connect, BusinessResult businessResult)
        {
            businessResult ??= new BusinessResult();

            var connectLocal = DalHelper.GetConnectLocal(connect);
            // Label positions get their own SRS update here, which is why the write-back below
            // passes deleteLabelPos false and keeps them.
            LabelDalService.UpdateSRSLabelPositions(tbl, spatialReferenceSystemId, connectLocal, businessResult);

            string query = string.Format(CultureInfo.InvariantCulture, @"
SELECT
    MO.Id as Id, 
    MO.BellatroWKB as BellatroWKB,
    MO.MapSurface as Surface,
    MO.ObjectBusinessKindId as ObjectBusinessKindId, 
    PV_System.SpatialReferenceSystem.SrsId as SrsId
FROM {0} MO
    INNER JOIN PV_System.SpatialReferenceSystem ON (MO.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId)
WHERE MO.DomainId = @DomainId;", GetTableName(tbl));

            try
            {
                // Lecture des MapObjects à transformer
                List<PVMapObject> mapObjectList;
                using (SqlCommand myCommand = connectLocal.CreateSqlCommand(query))
                {
                    myCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    myCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var myReader = myCommand.ExecuteReader())
                    {
                        mapObjectList = new List<PVMapObject>();
                        while (myReader.Read())
                        {
                            var mapObject = new PVMapObject();
                            mapObject.Id = SqlQueryService.GetGuidFromDataReader(myReader, "Id");
                            mapObject.Wkb = SqlQueryService.GetSqlBytesFromDataReader(myReader, "BellatroWKB");
                            mapObject.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(myReader, "ObjectBusinessKindId");
                            mapObject.SrsId = SqlQueryService.GetStringFromDataReader(myReader, "SrsId");
                            // The stored surface is read but replaced by the recomputed area
                            // before the write-back.
                            mapObject.Area = SqlQueryService.GetDoubleFromDataReader(myReader, "Surface", -1);
                            mapObjectList.Add(mapObject);
                        }
                    }
                }

                // With no rows in the domain, nothing is transformed and UpdateMapObjects is not
                // called.
                if (mapObjectList.Count > 0)
                {
                    // The integer id is turned into the SRS string through PVProjection. The same
                    // string is stored in each SrsId, and UpdateMapObjects converts it back to an
                    // integer with GetProjection.
                    var srs = EnumHelperPV.StringValueOf((PVProjection)spatialReferenceSystemId);
                    using (var tc = new TransformationCache())
                    {
                        foreach (PVMapObject mapObject in mapObjectList)
                        {
                            var geo = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
                            geo.Transform(srs, tc);
                            mapObject.Area = geo.Area();
                            // A new bounding computer is made per object but shares the one
                            // transformation cache, always targeting EPSG:3857.
                            var gcb = new GeoBoundingSrsComputer(tc, "EPSG:3857");
                            mapObject.Bounding = gcb.Compute(geo);
                            mapObject.Wkb = geo.ToWKB();
                            mapObject.GeometryType = geo.GeometryType;
                            mapObject.SrsId = srs;
                        }
                    }
                    // Guid.Empty makes UpdateMapObjects skip rows that vanished since the read,
                    // without violations or inserts.
                    UpdateMapObjects(mapObjectList, Guid.Empty, false, connectLocal, businessResult, tbl, false);
                }
            }
            catch (SqlException sqlEx)
            {
                (new SqlDataExceptionHandlerMapObject()).Analyze(sqlEx, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// For each pair of a map object id and an ObjectKind, sets the row's ObjectBusinessKindId
        /// to the business kind with that object kind linked to a sheet business kind of kind sbk
        /// in the current domain. Pairs with no such business kind leave their row unchanged. Only
        /// PV.MapObject is updated, and an empty input returns without a query.
        /// </summary>
        public void UpdateObjectBusinessKindId(IReadOnlyCollection<Tuple<Guid, ObjectKind>> moIdsObkks, SheetBusinessKindKind sbk, ConnectBase conn, BusinessResult br)
        {
            if (moIdsObkks.Count == 0) return;

            string query = @"
UPDATE MO
SET ObjectBusinessKindId = OBK.Id
FROM @MapObjectIdObjectKindId Ids 
    INNER JOIN PV.MapObject MO on Ids.Value1 = MO.Id 
    INNER JOIN PV.ObjectBusinessKind OBK ON Ids.Value2 = OBK.ObjectKindId
        INNER JOIN PV.ObjectBusKind_SheetBusKind ObkSbk ON ObkSbk.ObjectBusinessKindId = OBK.Id AND ObkSbk.DomainId = OBK.DomainId
            INNER JOIN PV.SheetBusinessKind SBK ON SBK.Id = ObkSbk.SheetBusinessKindId
WHERE 
    MO.DomainId = @DomainId
    AND OBK.DomainId = @DomainId
    AND SBK.SheetBusinessKindKindId = @SheetBusinessKindKindId
";

            // Errors here are analysed by the generic SqlDataExceptionHandler rather than the map
            // object handler used elsewhere in the class.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetBusinessKindKindId", (int)sbk));
                // Each tuple becomes a row of the list parameter, with the map object id as Value1
                // and the object kind's integer value as Value2, matching the columns joined in
                // the query.
                command.Parameters.Add(SqlQueryService.CreateNListParameter("@MapObjectIdObjectKindId", moIdsObkks.Select(item => Tuple.Create(item.Item1, (int)item.Item2))));
                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                command.ExecuteNonQuery();
                if (br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Returns the business kind id of the first row found for one object kind and sheet kind.
        /// If no row matches, indexing an empty List throws ArgumentOutOfRangeException; if several
        /// match, the first row the reader returned wins.
        /// </summary>
        public static Guid GetObjectBusinessKindId(ObjectKind objectKind, SheetBusinessKindKind sheetBusinessKindKind, ConnectBase connect, BusinessResult businessResult)
        {
            businessResult ??= new BusinessResult();

            // The single kind is wrapped with Yield into a one-element list so the list-based
            // lookup can be reused.
            var objectBusinessKindIds = GetObjectBusinessKindIds(sheetBusinessKindKind, objectKind.Yield().ToList(), connect, businessResult);

            return objectBusinessKindIds[0].Item2;
        }

        /// <summary>
        /// Returns (ObjectKind, business kind id) pairs, one per link row found, so one object kind
        /// can appear several times when it is linked to several sheet business kinds. An empty
        /// objectKinds returns an empty list without a query, and SheetBusinessKindKind.None drops
        /// the sheet kind filter.
        /// </summary>
        public static List<Tuple<ObjectKind, Guid>> GetObjectBusinessKindIds(
            SheetBusinessKindKind sheetBusinessKindKind,
            IReadOnlyCollection<ObjectKind> objectKinds,
            ConnectBase conn,
            BusinessResult br)
        {
            List<Tuple<ObjectKind, Guid>> re = new(); 
            if (objectKinds.Count == 0) return re;

            // Si (0), ne pas faire le fitrage
            string sbkFilter = sheetBusinessKindKind == SheetBusinessKindKind.None ? 
                string.Empty : "AND PV.SheetBusinessKind.SheetBusinessKindKindId = @SheetBusinessKindKindId";

            var query = @"
SELECT 
    PV.ObjectBusinessKind.ObjectKindId,
    PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId
FROM PV.ObjectBusKind_SheetBusKind
    INNER JOIN PV.ObjectBusinessKind ON (PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId = PV.ObjectBusinessKind.Id)
        INNER JOIN PV.SheetBusinessKind ON (PV.SheetBusinessKind.Id = PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId)
WHERE
    PV.ObjectBusinessKind.DomainId = @DomainId
    AND PV.ObjectBusinessKind.ObjectKindId IN (SELECT id FROM @ObjectKindIds)
    " + sbkFilter + @"
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(conn, br))
            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ObjectKindIds", 
                    objectKinds.Select(item => (int)item)));
                if (sheetBusinessKindKind != SheetBusinessKindKind.None)
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetBusinessKindKindId", (int)sheetBusinessKindKind));
                }
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var moKind = (ObjectKind)SqlQueryService.GetInt32FromDataReader(reader, "ObjectKindId");
                        var obkId = SqlQueryService.GetGuidFromDataReader(reader, "ObjectBusinessKindId");

                        re.Add(Tuple.Create(moKind, obkId));
                    }
                }
                // Completed unconditionally after reading, since nothing was written.
                session.Complete();
            }

            return re;
        }

        /// <summary>
        /// Dictionary variant of the lookup. It always filters on the sheet kind, so None is used
        /// as a real value rather than disabling the filter. The result's Value is created before
        /// the query, so it is an empty dictionary when nothing matches or when a SqlException was
        /// recorded.
        /// </summary>
        public static BusinessResult<Dictionary<ObjectKind, Guid>> GetObjectBusinessKindIds(List<ObjectKind> objectKinds, SheetBusinessKindKind sheetBusinessKindKind, Connect connect = null)
        {
            var objectBusinessKindIds = new BusinessResult<Dictionary<ObjectKind, Guid>>();
            objectBusinessKindIds.Value = new Dictionary<ObjectKind, Guid>();

            var connectLocal = DalHelper.GetConnectLocal(connect);
            string query = @"SELECT  PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId as Id,
                                                    PV.ObjectBusinessKind.ObjectKindId as ObjectKindId
                                            FROM 
                                                    PV.ObjectBusKind_SheetBusKind
                                            INNER JOIN 
                                                    PV.ObjectBusinessKind ON (PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId = PV.ObjectBusinessKind.Id)
                                            INNER JOIN 
                                                    PV.SheetBusinessKind ON (PV.SheetBusinessKind.Id = PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId)
                                            WHERE   PV.SheetBusinessKind.SheetBusinessKindKindId = @SheetBusinessKindKindId
                                            AND     PV.ObjectBusinessKind.ObjectKindId IN (SELECT Id FROM @ObjectKindIds)
                                            AND     PV.ObjectBusinessKind.DomainId = @DomainId;";

            try
            {
                using (SqlCommand myCommand = connectLocal.CreateSqlCommand(query))
                {
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    myCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ObjectKindIds", objectKinds.Cast<int>().ToList()));
                    myCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetBusinessKindKindId", (int)sheetBusinessKindKind));

                    // Dictionary.Add throws ArgumentException if two rows carry the same
                    // ObjectKind, and only SqlException is caught below.
                    using (var myReader = myCommand.ExecuteReader())
                        while (myReader.Read())
                            objectBusinessKindIds.Value.Add(
                                EnumHelperPV.EnumValueOf<ObjectKind>(SqlQueryService.GetIntFromDataReader(myReader, "ObjectKindId").ToString(CultureInfo.InvariantCulture)),
                                SqlQueryService.GetGuidFromDataReader(myReader, "Id"));
                }

            }
            catch (SqlException sqlEx)
            {
                (new SqlDataExceptionHandlerMapObject()).Analyze(sqlEx, objectBusinessKindIds);
            }
            finally
            {
                // The local connection is released whether or not the query succeeded.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return objectBusinessKindIds;
        }

        /// <summary>
        /// Récupère les données d'une carte pour l'affichage multi-feuillets
        /// </summary>
        internal static ResponseDataMap LoadMapObjects(RequestDataMapParameters parameters)
        {
            // If the loader throws a SqlException, response is still null here, so the catch below
            // creates one to carry the error.
            ResponseDataMap response = null;
            // This connection is not disposed here when data is returned: it stays open for the
            // response stream and is closed only when there is nothing to send.
            var conn = new Connect();
            conn.Open();

            var br = new BusinessResult();
            // When the caller gives no sheet kind, it is read from the sheet, and any problem is
            // kept in br, which is merged into the response later.
            if (parameters.SheetBusinessKindKind == SheetBusinessKindKind.None)
                parameters.SheetBusinessKindKind = SheetDalService.GetSheetBusinessKindKind(parameters.SheetId, conn, br);

            // The factory chooses the loader from the sheet kind, so the kind must be resolved
            // before this call.
            var dalLoader = MapObjectsDalLoaderFactory.CreateMapObjectsDalLoader(parameters.SheetBusinessKindKind);
            dalLoader.Conn = conn;
            try
            {
                dalLoader.Parameters = parameters;
                // The synchronised load path is taken whenever a sync context is current;
                // otherwise the normal load runs.
                if (SyncSqlQueryService.CurrentSyncContext == null)
                    dalLoader.Load();
                else
                    dalLoader.SyncLoad();
                response = dalLoader.Result;
                response.Br.Merge(br);

                // Si aucune donnée à télécharger, fermerture de la connexion. Sinon la fermeture s'effectue
                // lors de la fermeture du flux (évenement DisposedCallback du flux)
                if (!response.HasData)
                    conn.Close();

                // When an operation context exists, the response stream is closed once the
                // operation completes, which lets a kept-open connection be released with it.
                var context = ExtendedOperationContext.Current;
                if (context != null)
                    context.OperationCompleted += (sender, args) => { response.Stream.Close(); };
            }
            catch (SqlException sqlEx)
            {
                // If the loader already produced a response, the error is added to its Br, which
                // by then also holds the merged sheet-kind result.
                response ??= new ResponseDataMap { Br = br };
                (new SqlDataExceptionHandlerMapObject()).Analyze(sqlEx, response.Br);
            }
            return response;
        }

        /// <summary>
        /// Maps each found map object id to an interior point of its geometry, converted to
        /// EPSG:4326. Ids not present in PV.MapObject for the current domain are simply absent from
        /// the dictionary.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, IcPoint2d>> GetGeolocationPoints(List<Guid> mapObjectIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(mapObjectIds, "mapObjectIds");

            var result = new BusinessResult<Dictionary<Guid, IcPoint2d>>();

            var idsPoints = new Dictionary<Guid, IcPoint2d>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, result))
            {
                var query = @"SELECT PV.MapObject.Id as Id, 
                                        PV.MapObject.BellatroWKB as BellatroWKB,
                                        PV_System.SpatialReferenceSystem.SrsId as SrsId
                                    FROM PV.MapObject
                                        INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId )
                                    WHERE PV.MapObject.DomainId = @DomainId
                                        AND PV.MapObject.Id IN (SELECT Id FROM @MapObjectIds);";

                using (var command = session.CreateSqlCommand(query))
                {
                    // @DomainId and @LanlavikDomainId are set here by value instead of through the
                    // Create… helpers used elsewhere. Both must be present for the join and the
                    // filter.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));

                    // One finder is reused for all rows; its Result is read right after Accept on
                    // the same geometry.
                    var icp = new InteriorPointFinder();

                    using (var reader = command.ExecuteReader())
                    {
                        // Rows are consumed only while the result is still successful.
                        if (result.IsSuccess)
                        {
                            using (var transformationCache = new TransformationCache())
                                while (reader.Read())
                                {
                                    var srcSrsId = reader.GetStringValue("SrsId");
                                    var geo = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], srcSrsId);
                                    geo.Accept(icp);
                                    // The interior point is found in the geometry's own SRS and
                                    // then converted with the cached transformation to EPSG:4326.
                                    var point = transformationCache.Get(geo.SrsId, "EPSG:4326").Forward(icp.Result);
                                    idsPoints.Add(reader.GetGuidValue("Id"), point);
                                }
                        }
                    }
                }
                if (result.IsSuccess)
                    session.Complete();
            }
            // Value is assigned even when the result failed, in which case the dictionary may be
            // empty or partial.
            result.Value = idsPoints;

            return result;
        }

        /// <summary>
        /// Copies PV.MapObject rows for each (Src, Dst) pair, giving the copy the id Dst and
        /// keeping SRS, bounding, surface and WKB. A non-null sheetId or obkId overrides the sheet
        /// or business kind of every copy, and a null one keeps the source's value. A Src not found
        /// in the current domain produces no row.
        /// </summary>
        public void Duplicate(List<Tuple<Guid, Guid>> ids, Guid? sheetId, Guid? obkId, ConnectBase connect, BusinessResult br)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // The pairs are first loaded into a temporary table so the copy can be done by one
                // INSERT ... SELECT joined on Src.
                using (var tt = new TempTable(session.Connection, "#MapObjectIds", @"
   Src uniqueidentifier, 
   Dst uniqueidentifier"))
                {
                    using (var command = session.CreateSqlCommand("INSERT INTO #MapObjectIds (Src, Dst) VALUES (@Src, @Dst)"))
                    {
                        // One command is prepared with placeholder Guid.Empty values, and only the
                        // values of its two parameters change for each pair before it runs again.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Src", Guid.Empty));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Dst", Guid.Empty));
                        foreach (var pair in ids)
                        {
                            ((SqlParameter)command.Parameters[0]).Value = pair.Item1;
                            ((SqlParameter)command.Parameters[1]).Value = pair.Item2;
                            command.ExecuteNonQuery();
                        }
                    }

                    // Only a column name or a parameter name is spliced into the text, never a
                    // value. For example, a given sheetId with a null obkId selects @SheetId and
                    // PV.MapObject.ObjectBusinessKindId.
                    var query = string.Format(CultureInfo.InvariantCulture, @"
INSERT INTO PV.MapObject (Id, DomainId, SheetId, ObjectBusinessKindId, SpatialReferenceSystemId, Xmin, Ymin, Xmax, Ymax, MapSurface, BellatroWKB)
SELECT 
    #MapObjectIds.Dst, 
    PV.MapObject.DomainId, 
    {0}, 
    {1}, 
    PV.MapObject.SpatialReferenceSystemId, 
    PV.MapObject.Xmin, PV.MapObject.Ymin, PV.MapObject.Xmax, PV.MapObject.Ymax, 
    PV.MapObject.MapSurface, 
    PV.MapObject.BellatroWKB 
FROM PV.MapObject
    INNER JOIN #MapObjectIds ON PV.MapObject.Id = #MapObjectIds.Src
WHERE PV.MapObject.DomainId = @DomainId
",
                        sheetId == null ? "PV.MapObject.SheetId" : "@SheetId",
                        obkId == null ? "PV.MapObject.ObjectBusinessKindId" : "@ObkId");

                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // Each parameter is set only when its placeholder was chosen above, so the
                        // command never references a missing parameter.
                        if (sheetId != null)
                        {
                            command.SetParam("@SheetId", sheetId.Value);
                        }
                        if (obkId != null)
                        {
                            command.SetParam("@ObkId", obkId.Value);
                        }
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }

                    // Complete is called after both the temporary table fill and the copy, only
                    // when br is still successful.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Takes an exclusive table lock through the caller's session: the SELECT reads at most one
        /// row, and the TABLOCKX hint is what matters. Within a transaction SQL Server keeps this
        /// lock until the transaction ends, and the result row is discarded by ExecuteNonQuery.
        /// </summary>
        public static void LockMapObjectTable<TExceptHandler>(DataAccessSession<TExceptHandler> session, MapObjectTables tbl = MapObjectTables.MapObject) where TExceptHandler : DataAccessExceptionHandler, new()
        {
            var query = string.Format(CultureInfo.InvariantCulture, @"
SELECT TOP 1 1 FROM {0} WITH (TABLOCKX)
", GetTableName(tbl));
            using (var command = session.CreateSqlCommand(query))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the caller's query, which must return Id, Wkb and SrsId columns, and scores each
        /// row's geometry by how much it overlaps candidateGeo. Rows with no overlap are left out,
        /// and the list is returned sorted by ratio, highest first.
        /// </summary>
        public static List<Tuple<Guid, float>> FindBestOverlap(string query, IList<SqlParameter> queryParameters, GeometryBase candidateGeo, FindBestOverlapMethod method, ConnectBase connect, BusinessResult br)
        {
            var re = new List<Tuple<Guid, float>>();
            using (var tc = new TransformationCache())
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (var command = session.CreateSqlCommand(query))
            {
                // The caller's parameters are attached to this command as they are.
                foreach (var parameter in queryParameters)
                {
                    command.Parameters.Add(parameter);
                }
                using (var reader = command.ExecuteReader())
                {
                    var geos = new List<GeometryBase>();
                    var sweepLine = new SweepLineCpg{Geometries=geos};
                    while (reader.Read())
                    {
                        var mapObjectId = reader.GetGuidValue("Id");
                        var geo = GeometryBase.FromWKB((byte[])reader["Wkb"], reader.GetStringValue("SrsId"));
                        // Geometries in another SRS are reprojected to the candidate's SRS first,
                        // so the overlay and the areas are computed in one reference system.
                        if (geo.SrsId != candidateGeo.SrsId)
                        {
                            geo.Transform(candidateGeo.SrsId, tc);
                        }
                        geos.Clear();
                        // A fresh clone of the candidate is added for each row, so the candidate
                        // passed in is not itself given to SnapAndNode.
                        geos.Add(candidateGeo.Clone());
                        geos.Add(geo);
                        // The pair is snapped and noded with a tolerance of 0.001 before the sweep
                        // line is prepared over it.
                        SnapAndNode.Run(geos, 0.001);
                        sweepLine.Prepare();
                        // Faces covered by both inputs form the intersection; faces covered by at
                        // least one form the union used below.
                        var intersection = sweepLine.Extract(ts => ts.Count == 2);
                        if (intersection.AsCollectionables().Any())
                        {
                            float ratio;
                            switch (method)
                            {
                                case FindBestOverlapMethod.IntersectAndUnion:
                                    // IntersectAndUnion gives intersection over union. For example, two
                                    // 10 m² squares overlapping by 5 m² have a union of 15 m², so
                                    // the ratio is 0.333.
                                    var union = sweepLine.Extract(ts => ts.Count > 0);
                                    ratio = (float)(intersection.Area() / union.Area());
                                    break;
                                case FindBestOverlapMethod.Intersect:
                                    // Intersect gives the share of the candidate covered: a 10 m²
                                    // candidate overlapping by 5 m² scores 0.5.
                                    ratio = (float) (intersection.Area()/candidateGeo.Area());
                                    break;
                                default:
                                    throw new NotImplementedException();
                            }
                            re.Add(Tuple.Create(mapObjectId, ratio));
                        }
                    }
                }
                session.Complete();
            }
            // Math.Sign(b - a) sorts in descending order: for example, ratios 0.2, 0.7 and 0.5
            // come out as 0.7, 0.5 and 0.2.
            re.Sort(new LambdaComparer<Tuple<Guid, float>>((a, b) => Math.Sign(b.Item2 - a.Item2)));
            return re;
        }
    }
}
