/*
 * Reads, inserts and deletes rows of the PV.ZDH table, each linked to a map object, inside a
 * data-access session on which Complete is called only when the business result reports success.
 * Load builds its query through ZDHQueryBuilder and ZdhFilterHelper, caps it with a threshold row
 * count and converts the map surface from the reference area unit. Under a delete sync action,
 * Load reads only the Id of each row. Deleting by filter first resolves the ids, either from the
 * filter or through GetIds. The id-based delete then collects the linked map object ids, removes
 * the ZDH rows of the current domain and finally removes those map objects.
 */
namespace Lanlavik.PV.Core.Map.ZDH
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.ZDH;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.Progiciel.Data;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    //// <summary>
    //// Methods for manage ZDHs with database.
    //// </summary>
    public static class ZDHDalService
    {
        /// <summary>
        /// Tells the sync layer that these operations concern ZDH; Add and Delete pass it to
        /// UseContextInQuery with every insert or delete command.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.ZDH; }
        }

        #region Load
        /// <summary>
        /// Load ZDHs from database.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The business result.</returns>
        public static BusinessResult<ZDHCollection> Load(FilterBase filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The sync check receives whether the filter asks for local ids; the same level later
            // triggers saving the last loaded entity id.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.LocalId);

            BusinessResult<ZDHCollection> result = new BusinessResult<ZDHCollection>();

            // The action is read once before the query; when it is Delete, each loaded ZDH carries
            // only its Id and every other property is left unset.
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            ZDHQueryBuilder qb = new ZDHQueryBuilder();
            // Load and GetIds use the "@" prefix, while GetMapObjectIds sets it to an empty
            // string.
            qb.KeywordsPrefix = "@";

            // The two PV.MapObject fields supply the business kind and the map surface read in the
            // loop below.
            qb.Fields.Set(new[]
            {
                "PV.Zdh.Id",
                "PV.Zdh.FarmId",
                "PV.Zdh.HarvestYearId",
                "PV.Zdh.MapObjectId",
                "PV.Zdh.ZDHDensityId",
                "PV.Zdh.ZDHNumber",
                "PV.MapObject.ObjectBusinessKindId",
                "PV.MapObject.MapSurface"
            });

            ZdhFilterHelper.SetFilter(qb, filter);

            qb.Build();

            int maxRecord = 0;

            BusinessResult thresholdBr = new BusinessResult();
            // Violations from the threshold lookup are merged into result, so they also trigger
            // the early return after the unit lookup, which checks the whole result.
            maxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.Load_ZDH, connect, thresholdBr);
            result.Merge(thresholdBr);

            // Value is set before the session opens, so even an early return hands back an empty
            // collection rather than null.
            result.Value = new ZDHCollection();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(connect, result))
            {
                // The area reference unit is needed to convert MapSurface; if this lookup adds
                // violations, the method returns before any ZDH query runs.
                BusinessResult<Unit> unit = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Area, session.Connection as Connect);
                result.Merge(unit);
                if (result.HasViolations())
                {
                    return result;
                }

                Unit referenceArea = unit.Value;
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    // Load passes the threshold row count here, whereas GetIds passes the filter
                    // itself.
                    SqlQueryService.CompleteQuery(cmd, "PV.ZDH", "Id", maxRecord);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new ZDH();

                            item.Id = reader.GetGuidValue("Id");

                            if (action != SyncAction.Delete)
                            {
                                item.FarmId = reader.GetGuidValue("FarmId");
                                item.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                                item.MapObjectId = reader.GetGuidValue("MapObjectId");
                                item.ZDHDensityId = reader.GetValue<int>("ZDHDensityId");
                                item.ZDHNumber = reader.GetStringValue("ZDHNumber");
                                item.ObjectBusinessKindId = reader.GetGuidValue("ObjectBusinessKindId");
                                // The second argument, 0d, is the fallback value for the surface.
                                // The double is cast to decimal before being converted from the
                                // reference unit into PlanSurface.
                                decimal planSurface = (decimal)reader.GetValue<double>("MapSurface", 0d);
                                item.PlanSurface = UnitHelper.ConvertFromReferenceUnit(referenceArea, planSurface).Value;
                            }
                            result.Value.Add(item);
                        }

                        // This runs after the reader loop so that the whole loaded collection,
                        // together with maxRecord, is available when the last entity id is saved.
                        if (filter.FilterInfoLevels == FilterInfoLevels.LocalId)
                        {
                            SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, maxRecord);
                        }
                    }

                    // Complete is skipped when any step merged a failure into result, including a
                    // failed threshold lookup.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resets every builder criterion first, so a builder reused with several filters keeps no
        /// ids, sheet or map objects from a previous call; FarmGroupNull is always set to true.
        /// Without farm groups an empty list is assigned rather than null. Ids are only set when
        /// the filter has ids to load, so otherwise they stay null from the reset.
        /// </summary>
        public static void SetFilter(ZDHQueryBuilder qb, SyncFilter filter)
        {
            // Clear previous filter.
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.FarmGroupNull = true;

            // Set FarmGroupId
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else
            {
                qb.FarmGroupIds = new List<Guid>();
            }

            // Ids to load
            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        #endregion


        #region Get ZDH's id

        /// <summary>
        /// Runs the same filter path as Load but selects only Id, with no threshold and no
        /// sync-action handling. Delete by filter uses it when the filter carries no explicit ids.
        /// </summary>
        private static BusinessResult<List<Guid>> GetIds(FilterBase filter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            ZDHQueryBuilder qb = new ZDHQueryBuilder();
            qb.KeywordsPrefix = "@";

            qb.Fields.Set(new[]
            {
                "PV.Zdh.Id"
            });

            ZdhFilterHelper.SetFilter(qb, filter);

            qb.Build();

            result.Value = new List<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    // The filter is handed to CompleteQuery instead of a row count.
                    SqlQueryService.CompleteQuery(cmd, "PV.ZDH", "Id", filter);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetValue<Guid>("Id"));
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }
        #endregion


        #region MapObjectParametric
        /// <summary>
        /// Selects the MapObjectId of each given ZDH id; Ids is the only criterion set on the
        /// builder, and no ZdhFilterHelper or CompleteQuery call is made. Delete calls it on its
        /// own session connection before removing the rows.
        /// </summary>
        private static BusinessResult<List<Guid>> GetMapObjectIds(IList<Guid> ids, ConnectBase connect)
        {
            ZDHQueryBuilder qb = new ZDHQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set(new string[] { "PV.Zdh.MapObjectId" });
            qb.Ids = ids;
            qb.Build();

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            result.Value = new List<Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetValue<Guid>("MapObjectId"));
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }
        #endregion

        #region Add
        /// <summary>
        /// Add (insert) many ZDH.
        /// </summary>
        /// <param name="zdhs">The ZDHs.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The business result.</returns>
        public static BusinessResult Add(ZDHCollection zdhs, ConnectBase connect = null)
        {
            BusinessResult result = new BusinessResult();

            // A null collection returns a successful, empty result without opening a session.
            if (zdhs == null)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(connect, result))
            {
                const string QueryText = @"   INSERT INTO PV.ZDH (Id, 
                                                        HarvestYearId, 
                                                        FarmId, 
                                                        ZDHDensityId, 
                                                        DomainId, 
                                                        MapObjectId, 
                                                        ZDHNumber)
                                    VALUES (@Id,
                                            @HarvestYearId, 
                                            @FarmId, 
                                            @ZDHDensityId, 
                                            @DomainId, 
                                            @MapObjectId, 
                                            @ZDHNumber)";

                // The domain id is read once and stamped on every inserted row; the same value is
                // used later to scope deletes.
                int domainId = SqlQueryService.GetCurrentDomainId();

                foreach (ZDH zdh in zdhs)
                {
                    // A new command is created for each ZDH, so one insert runs per item in
                    // collection order.
                    using (DataAccessCommand cmd = session.CreateSqlCommand(QueryText))
                    {
                        cmd.ClearParams();
                        cmd.SetParam("@Id", zdh.Id);
                        cmd.SetParam("@HarvestYearId", zdh.HarvestYearId);
                        cmd.SetParam("@FarmId", zdh.FarmId);
                        cmd.SetParam("@ZDHDensityId", zdh.ZDHDensityId);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@MapObjectId", zdh.MapObjectId);
                        cmd.SetParam("@ZDHNumber", zdh.ZDHNumber);

                        // The sync context is attached to each insert command individually, just
                        // before it executes.
                        SyncSqlQueryService.UseContextInQuery(ZDHDalService.SyncConcept, cmd);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }


        /// <summary>
        /// Map objects are inserted with the sheet id before the ZDH rows that reference them. The
        /// ZDH insert runs whatever the map-object step reported, and both outcomes end up in br.
        /// </summary>
        public static BusinessResult Add(ZDHCollection zdhs, List<PVMapObject> mapObjects, Guid sheetId, Connect connect)
        {
            BusinessResult br = new BusinessResult();
            new MapObjectDalService().AddMapObjects(sheetId, mapObjects, connect, br);
            br.Merge(Add(zdhs, connect));

            return br;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Delete many zdhs.
        /// </summary>
        /// <param name="ids">The identifiers to delete from database.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The business result.</returns>
        public static BusinessResult Delete(IList<Guid> ids, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            // Null or empty input returns a successful result without opening a session.
            if (ids == null || ids.Count == 0)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(connect, result))
            {
                // Map object ids are read before the delete because, once the ZDH rows are gone,
                // the link to their map objects can no longer be queried. Only the Value of this
                // call is used; its violations are not merged into result.
                List<Guid> mapObjectIds = GetMapObjectIds(ids, session.Connection).Value;

                const string QueryText = @"  DELETE FROM PV.ZDH
                                                                                WHERE Id IN (SELECT Id FROM @Ids) 
                                                                                AND DomainId = @DomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(QueryText))
                {
                    int domainId = SqlQueryService.GetCurrentDomainId();

                    cmd.ClearParams();
                    // The ids go in as the table parameter @Ids, which the IN subquery selects
                    // from; the domain condition limits the delete to the current domain.
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter(@"@Ids", ids));
                    cmd.SetParam("@DomainId", domainId);

                    SyncSqlQueryService.UseContextInQuery(ZDHDalService.SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }

                // Map objects are removed after their ZDH rows, on the same session connection,
                // with any violations added to result.
                new MapObjectDalService().DeleteMapObjects(mapObjectIds, session.Connection as Connect, result);

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete ZDHs aggregate.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="connect">The connect parameter.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult Delete(FilterBase filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult result = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(connect, result))
            {
                // While ids are resolved for a local-id filter, the shared sync context switches
                // to ReferencedEntityId loading; after resolution it is reset to NormalSyncMode.
                if (filter.FilterInfoLevels == FilterInfoLevels.LocalId)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.ReferencedEntityId;
                }

                List<Guid> ids;
                // Explicit ids on the filter skip the GetIds query entirely.
                if (filter.Ids != null && filter.Ids.Count > 0)
                {
                    ids = filter.Ids.ToList();
                }
                else
                {
                    ids = GetIds(filter, session.Connection).Value;
                }

                if (filter.FilterInfoLevels == FilterInfoLevels.LocalId)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.NormalSyncMode;
                }

                // The id-based Delete opens its own session on this session's connection; its
                // result is merged so that the Complete check below sees any failure.
                result.Merge(Delete(ids, session.Connection));

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
        #endregion
    }
}
