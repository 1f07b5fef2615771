/*
 * Reads and writes islet rows in PV.Islet for the current domain, together with their map objects,
 * aspects, plot links and SIE links. Inserts, updates and deletes first prepare the related map
 * objects and aspects, then write the islet rows. Each islet statement is tagged with a sync
 * concept: Plant for plant islets, Islet for the other kinds. Loads either page through rows by a
 * threshold and the last loaded id, or serve synchronization through the current sync context,
 * whose concept also picks the islet kinds. Geometry methods find the islet that best overlaps a
 * shape, and duplication copies a harvest year's field islets into another year. Writes complete
 * their session or transaction scope only when the result holds no error.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    using Progiciel = Lanlavik.Progiciel.Data;

    /// <summary>
    /// The static methods take their connection and result as arguments. The instance properties
    /// Connect and Br are the connection and result used by DuplicateIslets,
    /// GenerateDuplicatedIslet and CopyPacRefNumber, so set them before calling any of these.
    /// </summary>
    public class IsletDalService
    {
        /// <summary>
        /// The instance of <see cref="Progiciel.Connect"/> to share.
        /// </summary>
        public Progiciel.Connect Connect { get; set; }

        /// <summary>
        /// The instance of <see cref="BusinessResult"/> to share.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Inserts new islets with their map objects and aspects in one data access session. A null
        /// collection throws through CheckNullParameter, and an empty one returns an empty result
        /// before any connection is opened. Map objects are saved only when both mapObjects and a
        /// non-empty sheetId are given. Null entries in islets are skipped. The returned result
        /// gathers the violations of every helper step and of the insert.
        /// </summary>
        public BusinessResult AddIslets(IReadOnlyCollection<Common.Parcels.Islet.Islet> islets, IReadOnlyCollection<PVMapObject> mapObjects, Guid sheetId = default, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(islets, "islets");

            var br = new BusinessResult();

            if (islets.Count == 0)
                return br;

            // The session wraps all the steps, so map objects, aspects and islets are kept only
            // together, when Complete is reached at the end.
            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            {
                // Business kinds are set on the map objects before the next step saves them, so
                // each stored map object carries the kind that matches its islet.
                br.Merge(IsletDalService.SetObjectBusinessKind(islets, mapObjects, session.Connection as Progiciel.Connect));
                br.Merge(IsletDalService.AddMapObjects(mapObjects, sheetId, session.Connection as Progiciel.Connect));
                // Aspects are created and saved before the insert because each islet row stores
                // its AspectId. An islet without an aspect gets a random polygon aspect here.
                br.Merge(IsletDalService.AddIsletAspect(session.Connection as Progiciel.Connect, islets));
                // One DataTable and one command are shared by both Insert calls. Insert clears the
                // rows and the parameters on each call.
                using (DataTable isletTable = IsletDataTable.Create())
                using (var cmd = session.CreateSqlCommand(@"
INSERT INTO PV.Islet (Id, DomainId, HarvestYearId, FarmId, Name, Code, PlanSurface, Comment, CityId, ImageId, MapObjectId, AspectId, PVIsletKindId, ALRARIXComparisonKindId, ANCode, PACMotivationJustification, IsletPACMotivationId, IsModifiedToExportOnTelepac, PACReferenceIsletNumber)
SELECT Id, DomainId, HarvestYearId, FarmId, Name, Code, PlanSurface, Comment, CityId, ImageId, MapObjectId, AspectId, PVIsletKindId, ALRARIXComparisonKindId, ANCode, PACMotivationJustification, IsletPACMotivationId, IsModifiedToExportOnTelepac, PACReferenceIsletNumber
FROM @islets
"))
                {
                    // Insert Islets
                    IsletDalService.Insert(islets.Where(item => item != null && item.PVIsletKind == PVIsletKinds.Plant).ToList(), SyncConcept.Plant, session, cmd, isletTable);
                    // Plant islets and all other kinds are inserted as two batches so each batch
                    // runs under its own sync concept. For example, with 3 plant and 2 field
                    // islets, the command runs twice: first with 3 rows, then with 2.
                    IsletDalService.Insert(islets.Where(item => item != null && item.PVIsletKind != PVIsletKinds.Plant).ToList(), SyncConcept.Islet, session, cmd, isletTable);
                }

                // When any helper reported an error, the session is left uncompleted and nothing
                // from this call is kept.
                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }

        private static void Insert(List<Common.Parcels.Islet.Islet> islets, SyncConcept syncConcept, DataAccessSession<SqlDataExceptionHandlerIslet> session, DataAccessCommand cmd, DataTable tbl)
        {
            int domainId = SqlQueryService.GetCurrentDomainId();

            // Clears the rows left by the previous batch, since AddIslets passes the same table to
            // both calls.
            tbl.Rows.Clear();

            foreach (var islet in islets)
                IsletDataTable.Insert(tbl, domainId, islet, default);

            if (tbl.Rows.Count == 0)
                return;

            // Clears the parameters for the same reason: the command is reused, and @islets would
            // otherwise be added a second time.
            cmd.Parameters.Clear();
            cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@islets", "PV.IsletTableType", tbl));

            // Tags the command with this batch's sync concept.
            SyncSqlQueryService.UseContextInQuery(syncConcept, cmd);
            // Gives the session's exception handler the islets of this batch, so a SQL error is
            // analyzed against the rows being written.
            session.ExceptionHandler.Items = islets;
            using (cmd.ExecuteNonQuery()) { }
        }

        /// <summary>
        /// Gives each non-null islet that has no aspect a new random polygon aspect, completed with
        /// the map object and shadow aspect types. It then saves the aspects of all non-null islets
        /// in one AddAspects call, including aspects the islets already had.
        /// GenerateDuplicatedIslet clears aspects beforehand so that copies get new ones here.
        /// </summary>
        private static BusinessResult AddIsletAspect(Progiciel.Connect connectLocal, IEnumerable<Common.Parcels.Islet.Islet> islets)
        {
            foreach (var item in islets)
            {
                if (item != null && item.Aspect == null)
                {
                    item.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
                    AspectRule.CompleteAspect(item.Aspect, AspectType.MapObject, AspectType.Shadow);
                }
            }

            var aspDal = new AspectDalService();
            return aspDal.AddAspects(islets.Where(item => item != null).Select(item => item.Aspect), SqlQueryService.GetCurrentDomainId(), connectLocal);
        }

        /// <summary>
        /// Returns an empty result without touching the database when there are no map objects or
        /// the sheet id is Guid.Empty. Otherwise MapObjectDalService adds the map objects to that
        /// sheet and reports into the returned result.
        /// </summary>
        private static BusinessResult AddMapObjects(IReadOnlyCollection<PVMapObject> mapObjects, Guid sheetId, Progiciel.Connect connectLocal)
        {
            var br = new BusinessResult();
            if (mapObjects == null || mapObjects.Count == 0 || sheetId == Guid.Empty)
                return br;

            MapObjectDalService mapObjectDalService = new MapObjectDalService();
            mapObjectDalService.AddMapObjects(sheetId, mapObjects, connectLocal, br);
            return br;
        }

        /// <summary>
        /// Sets ObjectBusinessKindId on the map object each islet references through MapObjectId.
        /// Field and Unit islets get their object kind under the MapData sheet kind. Plant islets
        /// get the Plant kind under Permaculture. Any other islet kind throws
        /// NotSupportedException. An islet is left alone when it is null, has no map object id, or
        /// references a map object not in the list.
        /// </summary>
        private static BusinessResult SetObjectBusinessKind(IEnumerable<Common.Parcels.Islet.Islet> islets, IReadOnlyCollection<PVMapObject> mapObjects, Progiciel.Connect connect)
        {
            var br = new BusinessResult();
            // A single null map object turns the whole step into a no-op, since the dictionary
            // below is keyed on each map object's Id.
            if (mapObjects == null || mapObjects.Count == 0 || mapObjects.Any(mo => mo == null))
                return br;

            // ToDictionary throws ArgumentException when two map objects share an Id.
            Dictionary<Guid, PVMapObject> mapObjectsRef = mapObjects.ToDictionary(mapObject => mapObject.Id);
            foreach (var item in islets)
            {
                if (item != null && !GuidHelper.IsNullOrEmpty(item.MapObjectId) && mapObjectsRef.ContainsKey(item.MapObjectId))
                {
                    switch (item.PVIsletKind)
                    {
                        case PVIsletKinds.Field:
                            mapObjectsRef[item.MapObjectId].ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Field, SheetBusinessKindKind.MapData, connect, br);
                            break;

                        case PVIsletKinds.Unit:
                            mapObjectsRef[item.MapObjectId].ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Unit, SheetBusinessKindKind.MapData, connect, br);
                            break;
                        case PVIsletKinds.Plant:
                            mapObjectsRef[item.MapObjectId].ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Plant, SheetBusinessKindKind.Permaculture, connect, br);
                            break;

                        default:
                            throw new NotSupportedException();
                    }

                    // The loop stops at the first lookup that reported a violation, leaving the
                    // later map objects unchanged.
                    if (br.HasViolations())
                        break;
                }
            }
            return br;
        }

        /// <summary>
        /// Returns the configured input threshold for the Islet concept. ThresholdService reads it
        /// and reports any problem into br.
        /// </summary>
        public static int InputThreshold(ConnectBase connect, BusinessResult br)
        {
            return ThresholdService.GetInputThresholdValue(ThresholdConcept.Islet, connect, br);
        }

        /// <summary>
        /// Runs the same filtered islet query as the loads, but selects COUNT(*) and returns that
        /// scalar. SetThreshold is not called here, unlike in LoadNoSync.
        /// </summary>
        public static int Count(IsletFilter filter, ConnectBase connect, BusinessResult br)
        {
            var qb = new IsletQueryBuilder();
            qb.Fields.Set("COUNT(*)");
            IsletFilterHelper.SetFilter(qb, filter);
            qb.Build();
            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    // COUNT(*) always yields one row, so the result is read without a null check.
                    int result = cmd.ExecuteScalar().CommandResultAsInt.Value;

                    if (br.IsSuccess)
                        session.Complete();

                    return result;
                }
            }
        }

        /// <summary>
        /// Loads into a new IsletCollection. The ICollection overload does the row mapping.
        /// </summary>
        public static IsletCollection LoadNoSync(IsletFilter filter, ConnectBase connect, BusinessResult br)
        {
            var coll = new IsletCollection();
            LoadNoSync(filter, coll, connect, br);
            return coll;
        }

        /// <summary>
        /// Appends one new Islet per matching row to dst, without clearing dst first. When
        /// filter.RespectThreshold is set, the rows form a single page (see SetThreshold). Surfaces
        /// are converted from the map unit with the islet surface unit factor. Only the aspect Id
        /// is read, not the full aspect.
        /// </summary>
        public static void LoadNoSync(IsletFilter filter, ICollection<Common.Parcels.Islet.Islet> dst, ConnectBase connect, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            {
                var qb = new IsletQueryBuilder();

                IsletFilterHelper.SetFilter(qb, filter);

                // Paging is set after the filter and before Build so that it is part of the
                // generated query.
                SetThreshold(qb, filter, session.Connection as Progiciel.Connect, br);

                // This factor converts map surfaces into the configured islet surface unit. A
                // value of 0 means no unit is configured, and surfaces are then left unconverted.
                var unitConversionValue = GetUnitFactor(session.Connection as Progiciel.Connect, br);

                // The last field sums MapSurface over the islet's plots that have PVPlotKindId 1
                // in the same domain. ISNULL turns an islet without such plots into 0.0.
                qb.Fields.Add("PV.Islet.Id",
                              "PV.Islet.HarvestYearId",
                              "PV.Islet.FarmId",
                              "PV.Islet.Name",
                              "PV.Islet.Code",
                              "PV.Islet.Comment",
                              "PV.Islet.ANCode",
                              "PV.Islet.CityId",
                              "PV.Islet.ImageId",
                              "PV.Islet.MapObjectId",
                              "PV.Islet.AspectId",
                              "PV.Islet.PACMotivationJustification",
                              "PV.Islet.PACReferenceIsletNumber",
                              "PV.Islet.IsletPACMotivationId",
                              "PV.Islet.IsModifiedToExportOnTelepac",
                              "PV.MapObject.MapSurface",
                              "PV.MapObject.ObjectBusinessKindId",
                              "PV.Islet.PVIsletKindId",
                              "ISNULL((SELECT SUM(MO.MapSurface) FROM PV.Plot P INNER JOIN PV.MapObject MO ON P.MapObjectId = MO.Id AND P.DomainId = MO.DomainId WHERE P.PVPlotKindId=1 AND P.IsletId = PV.Islet.Id), 0.0) AS CalculateSurface");

                qb.Build();

                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new Common.Parcels.Islet.Islet();
                            item.Id = reader.GetValue<Guid>("Id");
                            item.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                            item.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            item.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            item.Code = reader.GetValue<int>("Code");
                            item.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(reader, "ObjectBusinessKindId");
                            // -1 marks a NULL MapSurface.
                            var surface = SqlQueryService.GetDoubleFromDataReader(reader, "MapSurface", -1);

                            // PlanSurface is the map surface divided by the unit factor, for
                            // example 25000 with a factor of 10000 gives 2.5. With no unit (factor
                            // 0) or no surface, it is null instead.
                            if (unitConversionValue != decimal.Zero && surface != -1)
                                item.PlanSurface = (decimal)surface / unitConversionValue;
                            else
                                item.PlanSurface = null;

                            item.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                            item.ANCode = SqlQueryService.GetStringFromDataReader(reader, "ANCode");
                            // CalculateSurface cannot be NULL because of ISNULL in the query, so
                            // .Value is read directly. Surface is converted like PlanSurface, for
                            // example 15000 / 10000 = 1.5, but it falls back to 0 rather than null
                            // when there is no plot surface or no unit.
                            var calculateSurface = new decimal?((decimal)SqlQueryService.GetNullableDoubleFromDataReader(reader, "CalculateSurface").Value);
                            if (calculateSurface != null && calculateSurface > 0 && unitConversionValue != decimal.Zero)
                                item.Surface = calculateSurface.Value / unitConversionValue;
                            else
                                item.Surface = 0.0M;

                            // CityId is kept as the string form of the nullable Guid read from the
                            // row.
                            item.CityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CityId").ToString();
                            item.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
                            item.MapObjectId = reader.GetValue<Guid>("MapObjectId", Guid.Empty);
                            // The integer column is cast straight to the PVIsletKinds enum, with
                            // no range check.
                            item.PVIsletKind = (PVIsletKinds)reader.GetValue<int>("PVIsletKindId");

                            item.PACMotivationJustification = SqlQueryService.GetStringFromDataReader(reader, "PACMotivationJustification");
                            item.PACReferenceIsletNumber = SqlQueryService.GetStringFromDataReader(reader, "PACReferenceIsletNumber");
                            item.PACMotivationId = reader.GetNullableValue<int>("IsletPACMotivationId");
                            // The flag is stored as a small integer. Any non-zero value gives
                            // true, and both 0 and NULL give false.
                            var isModifiedToExportOnTelepac = reader.GetNullableValue<short>("IsModifiedToExportOnTelepac");
                            if (isModifiedToExportOnTelepac != null)
                            {
                                if (isModifiedToExportOnTelepac.Value == 0)
                                    item.IsModifiedToExportOnTelepac = false;
                                else
                                    item.IsModifiedToExportOnTelepac = true;
                            }
                            else
                            {
                                //false by default
                                item.IsModifiedToExportOnTelepac = false;
                            }
                            // Only the aspect Id is filled in. GetAddedOrUpdatedSync loads full
                            // aspects separately when LoadAspect is set; this method never does.
                            item.Aspect = new Aspect();
                            item.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            dst.Add(item);
                        }
                    }
                }

                // Errors from the threshold and unit lookups also count here, because they were
                // merged into the same br.
                if (br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Loads the islets first, then fetches all their map objects in one call and pairs them.
        /// Islets without a map object id are left out of dst. An islet whose map object was not
        /// returned still gets a pair, with a null MapObject.
        /// </summary>
        public static void LoadNoSync(IsletFilter filter, ICollection<IsletMapObject> dst, ConnectBase connect, BusinessResult br)
        {
            var islets = new List<Common.Parcels.Islet.Islet>();
            IsletDalService.LoadNoSync(filter, islets, connect, br);

            // ToDictionary throws ArgumentException if two returned map objects share an Id.
            var mapObjectsDict = MapObjectDalService.LoadMapObjects(islets.Where(item => item.MapObjectId != Guid.Empty).Select(item => item.MapObjectId).ToList(), Guid.Empty, connect as Progiciel.Connect, br)
                                 .ToDictionary(item => item.Id); ;

            foreach (var islet in islets)
            {
                if (islet.MapObjectId == Guid.Empty)
                    continue;

                var isletMapObject = new IsletMapObject();
                isletMapObject.Islet = islet;
                PVMapObject mapObject;
                mapObjectsDict.TryGetValue(islet.MapObjectId, out mapObject);
                isletMapObject.MapObject = mapObject;

                dst.Add(isletMapObject);
            }
        }

        /// <summary>
        /// Loads one synchronization page of islets for the concept in the current sync context.
        /// SetFilter supplies the kinds, farm groups and ids. The Islet threshold and CompleteQuery
        /// add the paging on PV.Islet.Id. Unlike LoadNoSync, no surfaces and no business kind are
        /// read. The page is passed to SaveLastEntityId together with the threshold.
        /// </summary>
        public static List<Common.Parcels.Islet.Islet> GetAddedOrUpdatedSync(SyncFilter filter, ConnectBase connect, BusinessResult br)
        {
            var qb = new IsletQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Add("PV.Islet.Id",
                          "PV.Islet.HarvestYearId",
                          "PV.Islet.FarmId",
                          "PV.Islet.Name",
                          "PV.Islet.Code",
                          "PV.Islet.Comment",
                          "PV.Islet.ANCode",
                          "PV.Islet.CityId",
                          "PV.Islet.ImageId",
                          "PV.Islet.MapObjectId",
                          "PV.Islet.AspectId",
                          "PV.Islet.PACMotivationJustification",
                          "PV.Islet.PACReferenceIsletNumber",
                          "PV.Islet.IsletPACMotivationId",
                          "PV.Islet.IsModifiedToExportOnTelepac",
                          "PV.Islet.PVIsletKindId");

            SetFilter(qb, filter);
            qb.Build();
            var result = new List<Common.Parcels.Islet.Islet>();

            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    // The threshold is read through the session's connection before the query is
                    // completed, because CompleteQuery needs it.
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.Islet, session.Connection as Progiciel.Connect, br);

                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.Islet", "Id", threshold, null);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new Common.Parcels.Islet.Islet();
                            item.Id = reader.GetValue<Guid>("Id");
                            item.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                            item.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            item.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            item.Code = reader.GetValue<int>("Code");
                            item.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                            item.ANCode = SqlQueryService.GetStringFromDataReader(reader, "ANCode");
                            item.CityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CityId").ToString();
                            item.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
                            item.MapObjectId = reader.GetValue<Guid>("MapObjectId", Guid.Empty);
                            item.PVIsletKind = (PVIsletKinds)reader.GetValue<int>("PVIsletKindId");

                            item.PACMotivationJustification = SqlQueryService.GetStringFromDataReader(reader, "PACMotivationJustification");
                            item.PACReferenceIsletNumber = SqlQueryService.GetStringFromDataReader(reader, "PACReferenceIsletNumber");
                            item.PACMotivationId = reader.GetNullableValue<int>("IsletPACMotivationId");
                            var isModifiedToExportOnTelepac = reader.GetNullableValue<short>("IsModifiedToExportOnTelepac");
                            if (isModifiedToExportOnTelepac != null)
                            {
                                if (isModifiedToExportOnTelepac.Value == 0)
                                    item.IsModifiedToExportOnTelepac = false;
                                else
                                    item.IsModifiedToExportOnTelepac = true;
                            }
                            else
                            {
                                //false by default
                                item.IsModifiedToExportOnTelepac = false;
                            }

                            item.Aspect = new Aspect();
                            item.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            result.Add(item);
                        }
                    }

                    // Runs on the rows as read, before any aspect is replaced. It receives each
                    // item's Id and the threshold.
                    SyncSqlQueryService.SaveLastEntityId(result, guid => guid.Id, threshold);

                    // With LoadAspect set, the stub aspects are replaced by full ones, loaded in
                    // one batch over the distinct aspect ids. An islet whose aspect was not found
                    // keeps its stub holding only the Id.
                    if (filter.LoadAspect)
                    {
                        var resolvAsp = (new AspectDalService()).LoadAspects(session.Connection as Progiciel.Connect, result.Select(item => item.Aspect.Id).Distinct().ToList(), br)
                                        .ToDictionary(item => item.Id);

                        foreach (Common.Parcels.Islet.Islet islet in result)
                        {
                            Aspect aspect;
                            resolvAsp.TryGetValue(islet.Aspect.Id, out aspect);
                            if (aspect != null)
                                islet.Aspect = aspect;
                        }
                    }

                    if (br.IsSuccess)
                        session.Complete();

                    return result;
                }
            }
        }

        /// <summary>
        /// Runs the same query pipeline as GetAddedOrUpdatedSync but selects only PV.Islet.Id, for
        /// the concept of the current sync context. When that concept is IsletDeleted, SetFilter
        /// limits the query to plant islets. The ids are passed to SaveLastEntityId with the
        /// threshold.
        /// </summary>
        public static List<Guid> GetDeletedSync(SyncFilter filter, ConnectBase connect, BusinessResult br)
        {
            var qb = new IsletQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set("PV.Islet.Id");
            SetFilter(qb, filter);
            qb.Build();
            var result = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.Islet, session.Connection as Progiciel.Connect, br);
                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.Islet", "Id", threshold, null);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(reader.GetValue<Guid>("Id"));
                    }

                    SyncSqlQueryService.SaveLastEntityId(result, threshold);

                    if (br.IsSuccess)
                        session.Complete();

                    return result;
                }
            }
        }

        /// <summary>
        /// Loads the surface unit configured for islets and returns its conversion value. When no
        /// unit is configured it returns 0, which LoadNoSync treats as "leave unconverted":
        /// PlanSurface becomes null and Surface becomes 0. Errors from the unit load are merged
        /// into br.
        /// </summary>
        private static decimal GetUnitFactor(Progiciel.Connect connect, BusinessResult br)
        {
            BusinessResult resultUnit;
            Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Islet, connect, out resultUnit);
            br.Merge(resultUnit);

            if (unit == null)
                return 0;

            return UnitHelperService.GetConvertionValue(unit.Id, connect, br);
        }

        /// <summary>
        /// Updates islets with their map objects and aspects on a new connection of its own, inside
        /// a transaction scope that asks for RequiresNew. If businessResult is null, a local result
        /// is used and the caller never sees the violations. The loop stops at the first
        /// SqlException. The scope is completed only when no violation was recorded.
        /// </summary>
        public static void UpdateIslets(IList<Common.Parcels.Islet.Islet> islets, List<PVMapObject> mapObjects, Guid sheetId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(islets, "islets");

            if (businessResult == null)
                businessResult = new BusinessResult();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (Progiciel.Connect connect = new Progiciel.Connect())
            {
                connect.Open();

                #region requettes

                // Each update targets one row by @IsletId and is limited to the current domain.
                var queryIslet = @"  UPDATE PV.Islet SET
                                                PV.Islet.FarmId = @FarmId,
                                                PV.Islet.HarvestYearId = @HarvestYearId,
                                                PV.Islet.Name = @Name,
                                                PV.Islet.Code = @Code,
                                                PV.Islet.Comment = @Comment,
                                                PV.Islet.ANCode = @ANCode,
                                                PV.Islet.CityId = @CityId,
                                                PV.Islet.ImageId = @ImageId,
                                                PV.Islet.PVIsletKindId = @PVIsletKindId,
                                                PV.Islet.MapObjectId = @MapObjectId,
                                                PV.Islet.PACMotivationJustification = @PACMotivationJustification,
                                                PV.Islet.PACReferenceIsletNumber = @PACReferenceIsletNumber,
                                                PV.Islet.IsletPACMotivationId = @IsletPACMotivationId,
                                                PV.Islet.IsModifiedToExportOnTelepac = @IsModifiedToExportOnTelepac
                                            WHERE PV.Islet.Id = @IsletId
                                            AND PV.Islet.DomainId = @DomainId;";

                #endregion requettes

                // As in AddIslets, business kinds are set before the map objects are written.
                businessResult.Merge(SetObjectBusinessKind(islets, mapObjects, connect));

                if (mapObjects.IsNotNullOrEmpty())
                {
                    var businessResultMapObject = new BusinessResult();
                    var mapObjectDal = new MapObjectDalService();
                    // Only violations from the map object update are merged; a result without
                    // violations is discarded.
                    mapObjectDal.UpdateMapObjects(mapObjects, sheetId, true, connect, businessResultMapObject);
                    if (businessResultMapObject.HasViolations())
                        businessResult.Merge(businessResultMapObject);
                }

                foreach (var islet in islets)
                {
                    if (islet == null)
                        continue;

                    try
                    {
                        // The aspect is updated under the same sync concept as its islet: Plant
                        // for plant islets, Islet for every other kind.
                        var aspectDal = new AspectDalService(islet.PVIsletKind == PVIsletKinds.Plant ? SyncConcept.Plant : SyncConcept.Islet);
                        aspectDal.UpdateAspects(false, new AspectCollection { islet.Aspect }, connect, businessResult);

                        // When the referenced map object is not in the domain, MapObjectId is set
                        // to Guid.Empty before the update, so the row never points at a missing
                        // map object. This also changes the caller's islet object.
                        if (!GuidHelper.IsNullOrEmpty(islet.MapObjectId))
                        {
                            var queryExistMapObject = @"IF EXISTS (SELECT PV.MapObject.Id
			                                    FROM PV.MapObject
			                                    WHERE PV.MapObject.Id = @MapObjectId
                                                AND PV.MapObject.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

                            var cmdMapObject = connect.CreateSqlCommand(queryExistMapObject);
                            cmdMapObject.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", islet.MapObjectId));
                            cmdMapObject.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The 1 or 0 scalar is parsed through its string form with the
                            // invariant culture.
                            if (int.Parse(cmdMapObject.ExecuteScalar().ToString(), CultureInfo.InvariantCulture) == 0)
                                islet.MapObjectId = Guid.Empty;
                        }

                        using (var cmd = connect.CreateSqlCommand(queryIslet))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IsletId", islet.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", islet.HarvestYearId));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", islet.FarmId));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", islet.Name));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Code", islet.Code));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", islet.Comment));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@ANCode", islet.ANCode));
                            // A null or empty CityId string is written as NULL. Any other value
                            // must be a Guid string, since new Guid throws FormatException
                            // otherwise, and that exception is not caught below.
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", islet.CityId.IsNullOrEmpty() ? null : (Guid?)new Guid(islet.CityId)));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", islet.ImageId));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVIsletKindId", (int)islet.PVIsletKind));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", islet.MapObjectId));

                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@PACMotivationJustification", islet.PACMotivationJustification));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@PACReferenceIsletNumber", islet.PACReferenceIsletNumber));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IsletPACMotivationId", islet.PACMotivationId));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsModifiedToExportOnTelepac", islet.IsModifiedToExportOnTelepac));

                            SyncSqlQueryService.UseContextInQuery(islet.PVIsletKind == PVIsletKinds.Plant ? SyncConcept.Plant : SyncConcept.Islet, cmd);
                            // Zero affected rows means no islet with that Id exists in the domain.
                            // This is recorded as a NotExistError major violation on that islet,
                            // which later prevents the commit.
                            if (cmd.ExecuteNonQuery() == 0)
                                businessResult.EntitiesRef[islet].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.MajorError, "Common.Message.ErrorEntityNotExist");
                        }

                        // After the row update, the islet's SIE farm link is updated to its
                        // FarmId, on the same connection and result.
                        new SIEDalService { Connect = connect, Br = businessResult }.UpdateSIEFarm(islet.Id, islet.FarmId);
                    }
                    catch (SqlException ex)
                    {
                        // The handler records the SQL error against this islet. The break then
                        // leaves the later islets untouched, and the scope stays uncompleted.
                        var handler = new SqlDataExceptionHandlerIslet();
                        handler.Analyze(ex, islet, businessResult);
                        break;
                    }
                }

                if (!businessResult.HasViolations())
                    scope.Complete();
            }
        }

        /// <summary>
        /// Deletes the given islets and the data attached to them, in one transaction scope whose
        /// option comes from the caller's connection. The order is: read map object ids, detach
        /// plots, remove SIE entries, read aspect ids, delete islets, then delete aspects and map
        /// objects. Both id reads select from PV.Islet, so they must run before the islet rows are
        /// deleted. An empty id list returns an empty result without opening anything.
        /// </summary>
        public BusinessResult DeleteIslets(List<Guid> isletIds, IsletFilter isletFilter, Progiciel.Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(isletIds, "isletIds");
            ParameterHelper.CheckNullParameter(isletFilter, "isletFilter");

            SyncSqlQueryService.CheckSyncNullParameter(isletFilter.FilterInfoLevels == FilterInfoLevels.NoMapInfo);

            var br = new BusinessResult();

            if (isletIds.Count > 0)
            {
                using (var transationScope = TransactionScopeHelper.GetNewTransactionScope(connect.GetTransactionScopeOption()))
                {
                    // Uses the caller's connection when one is given, otherwise a local one that
                    // the finally block disposes.
                    var connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        #region Delete Islets

                        var mapObjects = GetMapObjectsIds(isletIds, connectLocal);
                        #region queryPlot

                        // Plots that point at a deleted islet are kept, but their IsletId is set
                        // to NULL.
                        var query = @"UPDATE PV.Plot
                                                    SET PV.Plot.IsletId = NULL
                                                    WHERE PV.Plot.Id IN (SELECT Id 
                                                        FROM PV.Plot 
                                                        WHERE IsletId IN (SELECT Id FROM @isletIds)
                                                        AND DomainId = @DomainId);";

                        #endregion queryPlot
                        using (var cmd = connectLocal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@isletIds", isletIds));
                            cmd.ExecuteNonQuery();
                        }

                        new SIEDalService { Connect = connectLocal, Br = br }.DeleteSIEIslet(isletIds);

                        var aspects = GetAspectIds(isletIds, connectLocal);

                        #region Plant

                        // Plant islets are deleted in a statement of their own so it runs under
                        // the Plant sync concept. The next statement deletes every other kind
                        // under the Islet concept.
                        query = @"DELETE PV.Islet 
										FROM PV.Islet 
										WHERE PV.Islet.Id IN (SELECT Id FROM @isletIds) 
                                                        AND PV.Islet.PVIsletKindId = " + (int)PVIsletKinds.Plant;

                        #endregion Plant

                        query += " AND DomainId = @DomainId;";

                        using (var cmd = connectLocal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@isletIds", isletIds));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.Plant, cmd);
                            cmd.ExecuteNonQuery();
                        }
                        #region FieldsAndUnits

                        query = @"DELETE PV.Islet 
										FROM PV.Islet 
										WHERE PV.Islet.Id IN (SELECT Id FROM @isletIds) 
                                                        AND PV.Islet.PVIsletKindId <> " + (int)PVIsletKinds.Plant;

                        #endregion FieldsAndUnits

                        query += " AND DomainId = @DomainId;";

                        using (var cmd = connectLocal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@isletIds", isletIds));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.Islet, cmd);
                            cmd.ExecuteNonQuery();
                        }

                        #region Aspect

                        // Aspects are deleted only when some aspect ids were found and the result
                        // holds no violation other than UsingError.
                        if (aspects != null && aspects.Any() && br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count() == 0)
                        {
                            var resultAspect = new BusinessResult();
                            AspectDalService.DeleteAspects(aspects, connectLocal, resultAspect);
                            br.Merge(resultAspect);
                        }

                        #endregion Aspect

                        #endregion Delete Islets

                        // Map objects are kept when the filter level is NoMapInfo. Otherwise the
                        // ids gathered at the start are deleted.
                        if (isletFilter.FilterInfoLevels != Common.BusinessFilter.FilterInfoLevels.NoMapInfo)
                            new MapObjectDalService().DeleteMapObjects(mapObjects, connectLocal, br);
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors are analyzed into br instead of being thrown. The recorded
                        // violation then blocks completion of the scope.
                        var handler = new SqlDataExceptionHandlerIslet();
                        handler.Analyze(ex, br);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }

                    if (!br.HasViolations())
                        transationScope.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Returns the non-empty AspectIds of the given islets in the current domain. It uses the
        /// given connection, or a local one that is disposed afterwards. Call it before the islet
        /// rows are deleted.
        /// </summary>
        private List<Guid> GetAspectIds(List<Guid> isletIds, Progiciel.Connect connect)
        {
            #region querySelect

            var query = @"SELECT PV.Islet.AspectId FROM PV.Islet
                                    WHERE PV.Islet.Id IN (SELECT Id FROM @isletIds)
                                                    AND DomainId = @DomainId;";

            #endregion querySelect

            var connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                using (var cmd = connectLocal.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@isletIds", isletIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        var result = new List<Guid>();
                        while (reader.Read())
                            result.Add(SqlQueryService.GetGuidFromDataReader(reader, "AspectId"));
                        // Empty ids are dropped, so an islet without an aspect adds nothing to the
                        // list.
                        return result.Where(guid => !guid.IsNullOrEmpty()).ToList();
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Same query shape as GetAspectIds but for MapObjectId. It runs directly on the given
        /// connection, so connect must be non-null and open.
        /// </summary>
        private List<Guid> GetMapObjectsIds(List<Guid> isletIds, Progiciel.Connect connect)
        {
            #region querySelect

            var query = @"SELECT PV.Islet.MapObjectId FROM PV.Islet
                                    WHERE PV.Islet.Id IN (SELECT Id FROM @isletIds)
                                                    AND DomainId = @DomainId;";

            #endregion querySelect

            using (var cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@isletIds", isletIds));

                using (var reader = cmd.ExecuteReader())
                {
                    var result = new List<Guid>();
                    while (reader.Read())
                        result.Add(SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"));
                    return result.Where(guid => !guid.IsNullOrEmpty()).ToList();
                }
            }
        }

        /// <summary>
        /// Counts Field islets of the current domain for the given farms on a new connection,
        /// optionally limited to one harvest year. An empty farmIds list counts islets without a
        /// farm (FarmId IS NULL), not all islets. On a SQL error the violation goes to
        /// businessResult and 0 is returned.
        /// </summary>
        public int CountFarmIslets(List<Guid> farmIds, Guid? harvestYearId, BusinessResult businessResult)
        {
            int result = 0;

            if (businessResult == null)
                businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            #region query

            string query;

            using (Progiciel.Connect connect = new Progiciel.Connect())
            {
                connect.Open();

                query = @"SELECT COUNT(PV.Islet.Id)
                                    FROM PV.Islet
                                    WHERE PV.Islet.DomainId = @DomainId
                                    AND PV.Islet.PVIsletKindId = " + (int)PVIsletKinds.Field;

                // The SQL text and the parameters are built from the same two conditions, so @Ids
                // and @HarvestYearId are added only when the query references them.
                if (farmIds.Count > 0)
                    query += " AND PV.Islet.FarmId IN (SELECT id FROM @Ids)";
                else
                    query += " AND PV.Islet.FarmId IS NULL";

                if (harvestYearId != null)
                    query += " AND PV.Islet.HarvestYearId = @HarvestYearId";

                query += ";";

                try
                {
                    using (var cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (farmIds.Count > 0)
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));

                        if (harvestYearId != null)
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", (Guid)harvestYearId));

                        // COUNT returns an int, so the scalar is unboxed directly as Int32.
                        result = (Int32)(cmd.ExecuteScalar());
                    }

                    return result;
                }
                catch (SqlException ex)
                {
                    var handler = new SqlDataExceptionHandlerIslet();
                    handler.Analyze(ex, businessResult);
                    return 0;
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the visible harvest year with the highest YearId that has at least one islet of
        /// the given farms, read on a new connection. It returns null when nothing matches or on a
        /// SQL error. Unlike CountFarmIslets, an empty farmIds list matches no rows here.
        /// </summary>
        public HarvestYear GetLastHarvestYearWithIslets(List<Guid> farmIds, BusinessResult businessResult)
        {
            HarvestYear result = null;

            if (businessResult == null)
                businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            #region query

            string query;

            using (Progiciel.Connect connect = new Progiciel.Connect())
            {
                connect.Open();
                // GROUP BY folds the many islets of one year into a single row. TOP 1 with ORDER
                // BY YearId DESC then keeps the highest, for example YearId values 5 and 7 give
                // the year with 7.
                query = @"  SELECT TOP 1    PV.HarvestYear.Id,
                                                            PV.HarvestYear.YearId,
                                                            PV.HarvestYear.IsVisible
                                            FROM PV.Islet
                                            INNER JOIN PV.HarvestYear ON (PV.Islet.HarvestYearId = PV.HarvestYear.Id)
                                            WHERE PV.Islet.DomainId = @DomainId
                                            AND PV.HarvestYear.DomainId = @DomainId
                                            AND PV.Islet.FarmId IN (SELECT id FROM @Ids)
                                            AND PV.HarvestYear.IsVisible = 1
                                            GROUP BY PV.HarvestYear.Id, PV.HarvestYear.YearId, PV.HarvestYear.IsVisible
                                            ORDER BY PV.HarvestYear.YearId DESC;";

                try
                {
                    using (var cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result = new HarvestYear();
                                result.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                result.YearId = SqlQueryService.GetIntFromDataReader(reader, "YearId");
                                result.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                            }
                        }
                    }

                    return result;
                }
                catch (SqlException ex)
                {
                    var handler = new SqlDataExceptionHandlerIslet();
                    handler.Analyze(ex, businessResult);
                    return null;
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the largest numeric Code among islets of one farm, harvest year and kind, or 0
        /// when there is none. Codes that ISNUMERIC rejects are skipped. Accepted codes go through
        /// decimal before int, so codes 3, 12 and 7 give 12. A negative maximum is clamped to 0.
        /// </summary>
        public static int GetLastCode(Guid farmId, Guid harvestYearId, PVIsletKinds isletKind, ConnectBase connect, BusinessResult br)
        {
            int lastCode = 0;

            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(
@"
SELECT MAX(CAST(CAST(PV.Islet.Code AS decimal) AS int)) AS MaxCode
FROM PV.Islet
WHERE PV.Islet.DomainId = @DomainId
    AND (SELECT ISNUMERIC(PV.Islet.Code)) = 1
    AND PV.Islet.FarmId = @FarmId
    AND PV.Islet.HarvestYearId = @HarvestYearId
    AND PV.Islet.PVIsletKindId = @PVIsletKindId
"))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVIsletKindId", (int)isletKind));

                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // MAX over no rows returns NULL, which leaves lastCode at 0.
                        if (!reader.IsDBNull(0))
                            lastCode = reader.GetInt32(0);
                    }

                    if (lastCode < 0)
                        lastCode = 0;
                }

                // The session is completed unconditionally, since this query only reads.
                session.Complete();
            }

            return lastCode;
        }

        /// <summary>
        /// Returns the largest ANCode among islets of one farm, harvest year and kind, read as
        /// bigint, or 0 when none qualifies. NOT LIKE '%[^0-9]%' keeps only ANCodes with no
        /// non-digit character. For example, "0042" counts as 42, while "4A" and "-5" are skipped.
        /// No clamp is needed because such values cannot be negative.
        /// </summary>
        public static long GetLastANCode(Guid farmId, Guid harvestYearId, PVIsletKinds isletKind, ConnectBase connect, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(
@"
SELECT MAX(CAST(PV.Islet.ANCode as bigint)) AS MaxCode
FROM PV.Islet
WHERE PV.Islet.DomainId = @DomainId
    AND ANCode NOT LIKE '%[^0-9]%'
    AND PV.Islet.FarmId = @FarmId
    AND PV.Islet.HarvestYearId = @HarvestYearId
    AND PV.Islet.PVIsletKindId = @PVIsletKindId
"))
            {
                long lastCode = 0;

                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVIsletKindId", (int)isletKind));
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            lastCode = reader.GetInt64(0);
                    }
                }

                session.Complete();

                return lastCode;
            }
        }

        /// <summary>
        /// Reports whether an islet with this code already exists for the same domain, kind,
        /// harvest year and farm, on a new connection. A null code is rejected by
        /// CheckNullParameter. On a SQL error the violation is recorded and true is returned, so
        /// callers treat the code as taken.
        /// </summary>
        public bool CodeIsUsed(int? code, PVIsletKinds pVIsletKind, Guid harvestYearId, Guid farmId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(code, "code");
            #region query

            string query;

            using (Progiciel.Connect connect = new Progiciel.Connect())
            {
                connect.Open();
                query = @"IF EXISTS (SELECT PV.Islet.Code
                                                        FROM PV.Islet
                                                        WHERE PV.Islet.DomainId = @DomainId
                                                        AND PV.Islet.Code = @Code
                                                        AND PV.Islet.PVIsletKindId = @PVIsletKindId
                                                        AND PV.Islet.HarvestYearId = @HarvestYearId
                                                        AND PV.Islet.FarmId = @FarmId)
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVIsletKindId", (int)pVIsletKind));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Code", code));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        if ((int)cmd.ExecuteScalar() > 0)
                            return true;
                    }
                }
                catch (SqlException ex)
                {
                    var handler = new SqlDataExceptionHandlerIslet();
                    handler.Analyze(ex, businessResult);
                    return true;
                }
            }
            #endregion

            return false;
        }

        /// <summary>
        /// Finds the Field islet whose geometry best matches the given map object. A bounding-box
        /// query first narrows the candidates, then each candidate's real geometry is intersected
        /// with the map object's. Returns Guid.Empty when no candidate intersects or on a SQL
        /// error.
        /// </summary>
        internal static Guid GetIsletId(PVMapObject mapObject, IsletFilter filter, BusinessResult businessResult)
        {
            var isletsIdList = GetIntersectingBBIsletId(mapObject, filter, businessResult);

            // Without a bounding-box candidate, no second connection is opened.
            if (isletsIdList.IsEmpty())
                return Guid.Empty;

            #region query

            string query;

            using (Progiciel.Connect connect = new Progiciel.Connect())
            {
                connect.Open();
                // The spatial reference system is joined under its own domain id parameter, while
                // islets are filtered by the current domain.
                query = @"SELECT PV.Islet.Id as IsletId
                                            ,PV.MapObject.BellatroWKB as BellatroWKB
                                            , PV_System.SpatialReferenceSystem.SrsId as SrsId  
                                          FROM PV.Islet, PV.MapObject
                                             INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId )
                                    WHERE  PV.Islet.DomainId = @DomainId
                                            AND PV.Islet.MapObjectId = PV.MapObject.Id
                                            AND PV.Islet.Id IN (SELECT id FROM @IsletIds);";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IsletIds", isletsIdList));
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            double largestPercent = 0;
                            double largestLength = 0;
                            Guid isletId = Guid.Empty;

                            GeometryBase c1 = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
                            while (reader.Read())
                            {
                                GeometryBase c2 = GeometryBase.FromWKB(SqlQueryService.GetSqlBytesFromDataReader(reader, "BellatroWKB"), SqlQueryService.GetStringFromDataReader(reader, "SrsId"));
                                // A candidate geometry in another spatial reference is transformed
                                // to the map object's before intersecting.
                                if (c1.SrsId != c2.SrsId)
                                    c2.Transform(mapObject.SrsId);
                                GeometryBase intersection = c1.Intersection(c2);

                                if (intersection != null)
                                {
                                    // How a candidate is scored depends on the map object's
                                    // geometry type. For multipoints, a candidate wins when the
                                    // intersection's bounding rectangle equals the map object's. A
                                    // later matching row overrides an earlier one.
                                    if (c1.GeometryType == GeometryType.MultiPoint)
                                    {
                                        if (c1.Bounding.Rect.Equals(intersection.Bounding.Rect))
                                            isletId = SqlQueryService.GetGuidFromDataReader(reader, "IsletId");
                                    }
                                    else if (c1.GeometryType == GeometryType.MultiLineString)
                                    {
                                        // For multilines the longest intersection wins; for
                                        // example, lengths 40 and 65 pick the second candidate.
                                        double length = intersection.Length();
                                        if (length > largestLength)
                                        {
                                            largestLength = length;
                                            isletId = SqlQueryService.GetGuidFromDataReader(reader, "IsletId");
                                        }
                                    }
                                    else
                                    {
                                        // For all other types the largest intersection area wins.
                                        // Because the test is a strict >, the first of two equal
                                        // areas is kept and a zero area never wins.
                                        double percent = intersection.Area();
                                        if (percent > largestPercent)
                                        {
                                            largestPercent = percent;
                                            isletId = SqlQueryService.GetGuidFromDataReader(reader, "IsletId");
                                        }
                                    }
                                }
                            }
                            return isletId;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    var handler = new SqlDataExceptionHandlerIslet();
                    handler.Analyze(ex, businessResult);
                    return Guid.Empty;
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the ids of Field islets in the current domain whose map object intersects the
        /// bounding rectangle of mapObject. The filter's farms and optional harvest year narrow the
        /// search, and no farm ids means only islets without a farm. On a SQL error, the ids read
        /// so far are returned and the violation goes to businessResult.
        /// </summary>
        internal static List<Guid> GetIntersectingBBIsletId(PVMapObject mapObject, IsletFilter isletFilter, BusinessResult businessResult)
        {
            #region query

            string query;
            var listOfIsletId = new List<Guid>();

            using (Progiciel.Connect connect = new Progiciel.Connect())
            {
                connect.Open();

                #region queryOriginal

                query = @"SELECT PV.Islet.Id as IsletId 
										FROM PV.Islet, PV.MapObject
										WHERE PV.Islet.DomainId = @DomainId
										AND PV.Islet.MapObjectId = PV.MapObject.Id 
										AND PV.Islet.PVIsletKindId = " + (int)PVIsletKinds.Field;

                #endregion queryOriginal
                #region Farm
                // The query text and the parameters test the farm list the same way (Any versus
                // Count > 0), so @farmIdList exists exactly when the query references it.
                if (isletFilter.DefaultFilterSettings.FarmIds != null && isletFilter.DefaultFilterSettings.FarmIds.Any())
                    query += " AND PV.Islet.FarmId IN (SELECT id FROM @farmIdList)";
                else
                    query += " AND PV.Islet.FarmId IS NULL";
                #endregion Farm
                #region HavestYear
                if (isletFilter.DefaultFilterSettings.HarvestYearId.IsNotNullOrEmpty())
                    query += " AND PV.Islet.HarvestYearId = @HarvestYearId";
                #endregion HavestYear

                // The intersection clause and its rectangle parameters both come from
                // MapObjectQueryHelper, built from the same bounding box.
                query = query + " AND " + MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject", 0);

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        cmd.Parameters.AddRange(MapObjectQueryHelper.GetRectangleParameters(mapObject.Bounding, 0).ToArray());
                        if (isletFilter.DefaultFilterSettings.FarmIds != null && isletFilter.DefaultFilterSettings.FarmIds.Count > 0)
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIdList", isletFilter.DefaultFilterSettings.FarmIds));
                        if (isletFilter.DefaultFilterSettings.HarvestYearId.IsNotNullOrEmpty())
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", isletFilter.DefaultFilterSettings.HarvestYearId));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                listOfIsletId.Add(SqlQueryService.GetGuidFromDataReader(reader, "IsletId"));
                        }
                    }
                }
                catch (SqlException ex)
                {
                    var handler = new SqlDataExceptionHandlerIslet();
                    handler.Analyze(ex, businessResult);
                    return listOfIsletId;
                }
            }
            #endregion

            return listOfIsletId;
        }

        /// <summary>
        /// Resets the paging on the builder first. For a filter with RespectThreshold, it limits
        /// the query to threshold rows starting from filter.LastLoadedId, sorted by PV.Islet.Id so
        /// that successive pages follow the id order. With a null filter or RespectThreshold false,
        /// MaxRecord stays -1, MinId stays null and no sort is set.
        /// </summary>
        private static void SetThreshold(IsletQueryBuilder qb, IsletFilter filter, Progiciel.Connect connect, BusinessResult br)
        {
            qb.MinId = null;
            qb.MaxRecord = -1;
            qb.SortingFields.Clear();

            if (filter == null)
                return;

            if (filter.RespectThreshold)
            {
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.Islet, connect, br);
                qb.MinId = filter.LastLoadedId;

                qb.SortingFields.Add("PV.Islet.Id");
            }
        }

        /// <summary>
        /// Prepares the builder for a sync query by clearing ids, farm groups and map object ids,
        /// then choosing kinds from the current sync context. The Plant and IsletDeleted concepts
        /// load plant islets only; every other concept loads Field and Unit islets. Farm groups and
        /// ids are copied from the filter only when it reports having them.
        /// </summary>
        public static void SetFilter(IsletQueryBuilder qb, SyncFilter filter)
        {
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.MapObjectIds = null;

            if (SyncSqlQueryService.CurrentSyncContext.SyncConcept == SyncConcept.Plant || SyncSqlQueryService.CurrentSyncContext.SyncConcept == SyncConcept.IsletDeleted)
                qb.Kinds = PVIsletKinds.Plant;
            else
                qb.Kinds = PVIsletKinds.Field | PVIsletKinds.Unit;

            if (filter.HaveFarmGroups)
                qb.FarmGroupIds = filter.FarmGroupIds;

            if (filter.HaveIdsToLoad)
                qb.Ids = filter.IdsToLoad;
        }

        /// <summary>
        /// Copies the Field islets of the given farms from the source harvest year into the
        /// destination year, using the instance Connect and Br. Returns a map from source islet id
        /// to destination islet id. The map covers islets already present in the destination and,
        /// when Br is successful, the new copies. GenerateDuplicatedIslet decides which islets are
        /// copied and saves their new aspects.
        /// </summary>
        internal Dictionary<Guid, Guid> DuplicateIslets(List<Guid> farmIds, List<Guid> farmGroupIds, Guid sourceHarvestYearId, Guid destinationHarvestYearId, FunctionManager functions)
        {
            Dictionary<Guid, Guid> existingIslets;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIslet>(Connect, Br))
            {
                var duplicatedIslets = GenerateDuplicatedIslet(farmIds, farmGroupIds, sourceHarvestYearId, destinationHarvestYearId, functions, out existingIslets);

                MapObjectDalService mapObjectDalService = new MapObjectDalService();
                // Map objects are duplicated only for planned copies that have both a source and a
                // new map object id. Each tuple pairs a source map object with the id its copy
                // must receive.
                mapObjectDalService.Duplicate(duplicatedIslets
                    .Where(it1 => it1.SourceMoId.HasValue && !it1.SourceMoId.Value.IsNullOrEmpty() && it1.DuplicatedMoId.HasValue && !it1.DuplicatedMoId.Value.IsNullOrEmpty())
                    .Select(it => new Tuple<Guid, Guid>(it.SourceMoId.Value, it.DuplicatedMoId.Value)).ToList(),

                                   sheetId: null, obkId: null, connect: session.Connection as Progiciel.Connect,
                                   br: Br);

                // The temporary table maps each source islet to its new islet, map object and
                // aspect ids, so that the single INSERT ... SELECT below can copy all rows at
                // once.
                using (new TempTable(session.Connection, "#IsletIds",
                    @"
SrcId uniqueidentifier, 
DstId uniqueidentifier,
DstMapObjectId uniqueidentifier, 
DstAspectId uniqueidentifier
"))
                using (var cmd = session.CreateSqlCommand("INSERT INTO #IsletIds (SrcId, DstId, DstMapObjectId, DstAspectId) VALUES (@SrcId, @DstId, @DstMapObjectId, @DstAspectId)"))
                {
                    // The four parameters are created once and only their values change per row.
                    // The loop sets them by position, so this order must match the order of the
                    // INSERT's VALUES list.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SrcId", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstId", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstMapObjectId", Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DstAspectId", Guid.Empty));

                    foreach (var islet in duplicatedIslets)
                    {
                        ((SqlParameter)cmd.Parameters[0]).Value = islet.SourceIsletId;
                        ((SqlParameter)cmd.Parameters[1]).Value = islet.DuplicatedIsletId;

                        // A copy without a map object gets NULL in DstMapObjectId, since its
                        // DuplicatedMoId is Guid.Empty.
                        if (islet.DuplicatedMoId.IsNullOrEmpty())
                            ((SqlParameter)cmd.Parameters[2]).Value = DBNull.Value;
                        else
                            ((SqlParameter)cmd.Parameters[2]).Value = islet.DuplicatedMoId;

                        ((SqlParameter)cmd.Parameters[3]).Value = islet.DuplicatedAspectId;
                        cmd.ExecuteNonQuery();
                    }
                }

                // Copies each source row with the destination harvest year and the new map object
                // and aspect ids. PACMotivationJustification, IsletPACMotivationId and
                // IsModifiedToExportOnTelepac are absent from the column list, so they are not
                // copied.
                using (var cmd = session.CreateSqlCommand(
@"INSERT INTO [PV].[Islet]
           ([Id]
           ,[DomainId]
           ,[HarvestYearId]
           ,[FarmId]
           ,[Name]
           ,[Code]
           ,[PlanSurface]
           ,[Comment]
           ,[CityId]
           ,[ImageId]
           ,[MapObjectId]
           ,[AspectId]
           ,[PVIsletKindId]
           ,[ALRARIXComparisonKindId]
           ,[ANCode]
           ,[PACReferenceIsletNumber]
           )
SELECT 
#IsletIds.DstId,
PV.Islet.DomainId,
@DestinationHarvestYearId,
PV.Islet.FarmId,
PV.Islet.Name,
PV.Islet.Code,
PV.Islet.PlanSurface,
PV.Islet.Comment,
PV.Islet.CityId,
PV.Islet.ImageId,
#IsletIds.DstMapObjectId,
#IsletIds.DstAspectId,
PV.Islet.PVIsletKindId,
PV.Islet.ALRARIXComparisonKindId,
PV.Islet.ANCode,
PV.Islet.PACReferenceIsletNumber


FROM PV.Islet
INNER JOIN #IsletIds ON PV.Islet.Id = #IsletIds.SrcId
WHERE PV.Islet.DomainId = @DomainId;
"))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@DestinationHarvestYearId", destinationHarvestYearId);
                    cmd.ExecuteNonQuery();
                }

                // New pairs are added only after a successful run. On failure the caller gets back
                // only the islets that already existed in the destination.
                if (Br.IsSuccess)
                {
                    session.Complete();

                    // For example, if source A already matched destination B and source C got the
                    // new id D, the returned map holds A→B and C→D.
                    foreach (var pair in duplicatedIslets
                        .Select(islet => new KeyValuePair<Guid, Guid>(islet.SourceIsletId, islet.DuplicatedIsletId))
                        .ToDictionary(it => it.Key, it => it.Value))
                        existingIslets.Add(pair.Key, pair.Value);
                }
            }

            return existingIslets;
        }

        /// <summary>
        /// Plans the duplication without writing any islet rows. It loads the Field islets of the
        /// source and destination years and keys them by farm and by the code from
        /// IsletRule.GetUnifiedCode. A source islet with a match in the destination is recorded in
        /// existingIslets and skipped. Each remaining islet gets a new islet id, a new map object
        /// id when it has a map object, and a newly saved aspect.
        /// </summary>
        private List<DuplicatedIslet> GenerateDuplicatedIslet(List<Guid> farmIds, List<Guid> farmGroupIds, Guid sourceHarvestYearId, Guid destinationHarvestYearId, FunctionManager functions, out Dictionary<Guid, Guid> existingIslets)
        {
            // useANCode is true unless function "239" is denied. The same value is passed to
            // GetUnifiedCode on both sides, so the keys stay comparable.
            bool useANCode = functions.GetFunction("239").RightType != RightType.DeniedAccess;

            var islets = new List<DuplicatedIslet>();

            existingIslets = new Dictionary<Guid, Guid>();

            // RespectThreshold is false so that all matching islets are loaded, not just one page.
            var filter = new IsletFilter()
            {
                PVIsletKinds = PVIsletKinds.Field,
                DefaultFilterSettings = new DefaultFilterSettings()
                {
                    FarmIds = farmIds,
                    HarvestYearId = sourceHarvestYearId,
                    FarmGroupIds = farmGroupIds
                },
                RespectThreshold = false,
            };
            IsletCollection isletSource = IsletDalService.LoadNoSync(filter, (ConnectBase)this.Connect, this.Br);
            // The same filter object is reused for the destination load; only its harvest year
            // changes.
            filter.DefaultFilterSettings.HarvestYearId = destinationHarvestYearId;
            IsletCollection isletDest = IsletDalService.LoadNoSync(filter, (ConnectBase)this.Connect, this.Br);
            // ToDictionary throws ArgumentException if two destination islets share the same farm
            // and unified code.
            var isletFarmIdOrCodeExistingInDest = isletDest.ToDictionary(item => System.Tuple.Create(item.FarmId, IsletRule.GetUnifiedCode(item, useANCode)), item => item);
            var isletNotAlreadyInDest = new List<Common.Parcels.Islet.Islet>();
            foreach (Common.Parcels.Islet.Islet islet in isletSource)
            {
                if (isletFarmIdOrCodeExistingInDest.TryGetValue(System.Tuple.Create(islet.FarmId, IsletRule.GetUnifiedCode(islet, useANCode)), out Common.Parcels.Islet.Islet sameIslet))
                {
                    existingIslets.Add(islet.Id, sameIslet.Id);
                    continue;
                }

                isletNotAlreadyInDest.Add(islet);
            }

            // When every source islet already exists in the destination, no aspects are created.
            if (isletNotAlreadyInDest.Count == 0)
                return islets;

            // Clearing the aspects makes AddIsletAspect create and save new ones, so each copy
            // gets its own aspect row instead of the source's. Only the loaded objects change
            // here.
            foreach (var islet in isletNotAlreadyInDest)
                islet.Aspect = null;

            var result = AddIsletAspect(this.Connect, isletNotAlreadyInDest);
            this.Br.Merge(result);
            // For example, an islet with a map object gets two new Guids, while one without a map
            // object keeps DuplicatedMoId = Guid.Empty.
            foreach (var islet in isletNotAlreadyInDest)
                islets.Add(new DuplicatedIslet
                {
                    SourceIsletId = islet.Id,
                    SourceMoId = islet.MapObjectId,
                    DuplicatedIsletId = Guid.NewGuid(),
                    DuplicatedMoId = islet.MapObjectId.IsNullOrEmpty() ? Guid.Empty : Guid.NewGuid(),
                    DuplicatedAspectId = islet.Aspect.Id
                });

            return islets;
        }

        /// <summary>
        /// For each islet that matches the filter and has a map object, finds the plant islet of
        /// the same harvest year that overlaps it best. That plant islet's PACReferenceIsletNumber
        /// is copied whenever the two differ. Changed islets are saved through UpdateIslets, which
        /// uses its own connection and transaction scope. Returns the ids of the islets whose
        /// number changed, or an empty list when no overlap was found.
        /// </summary>
        public List<Guid> CopyPacRefNumber(IsletFilter filter)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerIslet>(Connect, Br))
            {
                var isletMapObjects = new List<IsletMapObject>();

                // Uses the session's connection and the instance Br.
                IsletDalService.LoadNoSync(filter, isletMapObjects, session.Connection, Br);
                var islets = FindBestOverlapAlrarix(isletMapObjects, session.Connection, Br);
                if (islets.Count == 0)
                {
                    session.Complete();
                    return new List<Guid>();
                }

                // Loads all the matched plant islets in one query by their ids.
                IsletCollection isletWithPacRefNum = IsletDalService.LoadNoSync(new IsletFilter { Ids = new HashSet<Guid>(islets.Select(item => item.Item2)), PVIsletKinds = PVIsletKinds.Plant }, session.Connection, Br);

                var isletWithPacRefNumDict = isletWithPacRefNum.ToDictionary(item => item.Id);
                var islet1 = new List<Common.Parcels.Islet.Islet>();
                foreach (var item in islets)
                {
                    var isletMapObject = item.Item1;
                    // Every pair from FindBestOverlapAlrarix is looked up here by its registry block
                    // id, so each id must come back from the Plant load above; only blocks whose
                    // reference number differs are queued for update.
                    if (isletMapObject.Islet.PACReferenceIsletNumber == isletWithPacRefNumDict[item.Item2].PACReferenceIsletNumber)
                        continue;
                    isletMapObject.Islet.PACReferenceIsletNumber = isletWithPacRefNumDict[item.Item2].PACReferenceIsletNumber;
                    islet1.Add(isletMapObject.Islet);
                }

                UpdateIslets(islet1, null, Guid.Empty, Br);

                if (Br.IsSuccess)
                    session.Complete();

                return islet1.Select(item => item.Id).ToList();
            }
        }

        /// <summary>
        /// Pairs each islet with the plant islet that best overlaps its map object geometry.
        /// Candidates are plant islets of the same harvest year whose geometry intersects the map
        /// object's bounding box. MapObjectDalService.FindBestOverlap scores them with the
        /// intersect-and-union method, and the first returned entry is kept. Islets without a map
        /// object or without any candidate are left out of the result.
        /// </summary>
        private static List<Tuple<IsletMapObject, Guid>> FindBestOverlapAlrarix(IList<IsletMapObject> islets, ConnectBase connect, BusinessResult br)
        {
            var result = new List<Tuple<IsletMapObject, Guid>>();

            foreach (var islet in islets)
            {
                if (islet.MapObject == null)
                    continue;

                var moGeo = GeometryBase.FromWKB(islet.MapObject.Wkb, islet.MapObject.SrsId);
                var qb = new IsletQueryBuilder();
                qb.HarvestYearIds = new List<Guid>(islet.Islet.HarvestYearId.Yield());
                qb.Kinds = PVIsletKinds.Plant;
                qb.GeometryFilter = GeometryFilter.Intersects;
                qb.GeometryBounding = islet.MapObject.Bounding;
                // The candidate's id, geometry and SrsId are selected, and the query is passed
                // with its parameters to FindBestOverlap together with the islet's own geometry.
                qb.Fields.Add("PV.Islet.Id", "PV.MapObject.BellatroWKB AS Wkb", "PV_System.SpatialReferenceSystem.SrsId");
                qb.Build();

                var geometries = MapObjectDalService.FindBestOverlap(qb.Query, qb.Params, moGeo, FindBestOverlapMethod.IntersectAndUnion, connect, br);
                if (geometries.Count == 0)
                    continue;

                result.Add(Tuple.Create(islet, geometries[0].Item1));
            }

            return result;
        }

        /// <summary>
        /// One planned copy: the source islet and map object ids, plus the ids that the copy's
        /// islet, map object and aspect receive. DuplicatedMoId is Guid.Empty when the source has
        /// no map object.
        /// </summary>
        private class DuplicatedIslet
        {
            public Guid SourceIsletId { get; set; }

            public Guid? SourceMoId { get; set; }
            public Guid DuplicatedIsletId { get; set; }
            public Guid? DuplicatedMoId { get; set; }

            public Guid? DuplicatedAspectId { get; set; }
        }
    }
}
