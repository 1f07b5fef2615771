/*
 * Reads, inserts and deletes rows of PV.ExclusionZntZone together with the map objects they point
 * to, using a caller-supplied connection and BusinessResult. Each public method opens its own
 * DataAccessSession on Connect and Br and completes it only while Br reports success, so both
 * properties must be set before any call. Deletion resolves zone ids, then their map object ids,
 * locks the map object table, removes the zone rows and finally the map objects. Adding with map
 * objects writes the map objects first and then one zone row per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class ExclusionZntZoneDalService
    {
        /// <summary>
        /// Connection that every session in this class is opened on. It stays null until the caller
        /// assigns it.
        /// </summary>
        public Lanlavik.Progiciel.Data.Connect Connect { get; set; }
        /// <summary>
        /// Result shared with the caller. Every method checks IsSuccess before completing its
        /// session, so a failure recorded earlier on this object also stops later completions.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Appends one ExclusionZntZone per matching row to dst without clearing it, so a filter
        /// that matches nothing leaves dst unchanged.
        /// </summary>
        public void Load(ExclusionZntZoneFilter filter, ICollection<ExclusionZntZone> dst)
        {
            var builder = new ExclusionZntZoneQueryBuilder();
            // ObjectBusinessKindId comes from MapObject while the other five columns come from the
            // zone row. The reader below reads all of them by their bare column names.
            builder.Fields.Set(new[] {
                "PV.ExclusionZntZone.Id",
                "PV.ExclusionZntZone.FarmId",
                "PV.ExclusionZntZone.MapObjectId",
                "PV.ExclusionZntZone.ZntKindId",
                "PV.ExclusionZntZone.ExclusionCauseId",
                "MapObject.ObjectBusinessKindId"
            });
            ExclusionZntZoneFilterHelper.SetFilter(builder, filter);

            builder.Build();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (var command = session.CreateSqlCommand(builder.Query))
            {
                // The parameters that SetFilter attached to the builder must be copied onto the
                // command, because the built query text refers to them.
                builder.CopyParams(command.Parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var ret = new ExclusionZntZone
                        {
                            Id = reader.GetValue<Guid>("Id"),
                            ObjectBusinessKindId = reader.GetValue<Guid>("ObjectBusinessKindId"),
                            MapObjectId = reader.GetValue<Guid>("MapObjectId"),
                            FarmId = reader.GetValue<Guid>("FarmId"),
                            ExclusionCauseId = reader.GetValue<Guid>("ExclusionCauseId"),
                            ZntKindId = reader.GetValue<Guid>("ZntKindId")
                        };
                        dst.Add(ret);
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Resolves the filter to zone ids and passes them to Delete(IList&lt;Guid&gt;). A filter
        /// that matches nothing yields an empty list, and that overload returns at once on an empty
        /// list.
        /// </summary>
        public void Delete(ExclusionZntZoneFilter filter)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                var ids = GetIds(filter);
                Delete(ids);
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        public void Delete(IList<Guid> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Map object ids are read before the delete, because the lookup could not find
                // them once the zone rows are gone.
                var mapObjectIds = GetMapObjectIds(ids);

                MapObjectDalService.LockMapObjectTable(session, MapObjectTables.ExclusionZnt);

                // The ids go in as a table parameter and are joined, so a single statement removes
                // the whole list. The DomainId condition limits the delete to rows of the current
                // domain.
                var query = @"
DELETE EA
FROM PV.ExclusionZntZone EA WITH (FORCESEEK)
    INNER JOIN @Ids I ON (EA.DomainId = @DomainId AND EA.Id = I.Id);
";
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                    cmd.ExecuteNonQuery();
                }

                // The map objects are removed after their zone rows, using the same Connect and
                // Br.
                new MapObjectDalService().DeleteMapObjects(mapObjectIds, Connect, Br, MapObjectTables.ExclusionZnt);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }


        public List<Guid> GetIds(ExclusionZntZoneFilter filter)
        {
            var builder = new ExclusionZntZoneQueryBuilder();
            builder.KeywordsPrefix = string.Empty;
            builder.Fields.Set(new[] {
                "PV.ExclusionZntZone.Id"
            });
            ExclusionZntZoneFilterHelper.SetFilter(builder, filter);

            builder.Build();

            var ret = new List<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (var command = session.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(command.Parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(reader.GetValue<Guid>("Id"));
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the MapObjectId of each given zone id through the builder's Ids list. The result
        /// is sized to the input count, so a null argument fails at Count, and an id with no row
        /// adds nothing.
        /// </summary>
        public List<Guid> GetMapObjectIds(IList<Guid> exclusionZoneIds)
        {
            var builder = new ExclusionZntZoneQueryBuilder();
            builder.KeywordsPrefix = string.Empty;
            builder.Fields.Set(new[] {
                "PV.ExclusionZntZone.MapObjectId"
            });
            builder.Ids = exclusionZoneIds;

            builder.Build();

            var ret = new List<Guid>(exclusionZoneIds.Count);
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (var command = session.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(command.Parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(reader.GetValue<Guid>("MapObjectId"));
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return ret;
        }

        #region Add
        /// <summary>
        /// Inserts one row per zone with a single reused command. The domain id is fetched once
        /// before the loop and written on every row.
        /// </summary>
        public void Add(IEnumerable<ExclusionZntZone> zones)
        {
            var query = @"
INSERT INTO PV.ExclusionZntZone (Id, DomainId, MapObjectId, ExclusionCauseId, ZNTKindId, FarmId)
VALUES (@Id, @DomainId, @MapObjectId, @ExclusionCauseId, @ZNTKindId, @FarmId)";

            var domainId = SqlQueryService.GetCurrentDomainId(true);

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var item in zones)
                {
                    // Clearing on each pass keeps values from the previous zone off the command.
                    command.ClearParams();
                    command.SetParam("@Id", item.Id);
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@MapObjectId", item.MapObjectId);
                    command.SetParam("@ExclusionCauseId", item.ExclusionCauseId);
                    command.SetParam("@ZNTKindId", item.ZntKindId);
                    command.SetParam("@FarmId", item.FarmId);

                    command.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Null or empty input returns at once. Otherwise the map objects are added first and then
        /// the zones whose MapObjectId refers to them. The zone projection is lazy and is
        /// enumerated by the loop in Add(IEnumerable).
        /// </summary>
        public void Add(IList<ExclusionZntZoneMapObject> zones)
        {
            if (zones == null || zones.Count == 0)
            {
                return;
            }

            new MapObjectDalService().AddMapObjects(Guid.Empty, zones.Select(item => item.MapObject).ToList(), Connect, Br, MapObjectTables.ExclusionZnt);

            Add(zones.Select(item => item.Zone));
        }
        #endregion
    }
}
