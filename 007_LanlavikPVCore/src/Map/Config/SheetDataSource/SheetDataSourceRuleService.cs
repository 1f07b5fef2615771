/*
 * Checks business rules before SheetDataSource entities are deleted or have their Format changed,
 * by counting the rows of PV.Sheet_Domain in the current domain that reference each source.
 * CheckDelete and CheckUpdate both go through GetUsed, which reduces GetUsageCount to the ids with
 * a nonzero count, and they add one error per used source to a BusinessResult. Conn is passed to
 * the data access session and to the DAL service, so the checks can run on a caller's open
 * connection, as SheetDataSourceService.Update does with its own session.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using Lanlavik.PV.Common.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using static Lanlavik.Data.BusinessErrorKindsPV;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
        /// <summary>
        /// Service de vérification des règles métier
        /// </summary>
        public class SheetDataSourceRuleService
        {
                /// <summary>
                /// Connexion à utiliser : si null, défini le début de la transaction
                /// </summary>
                public ConnectBase Conn { get; set; }
                /// <summary>
                /// Vérifie que les sources peuvent être supprimées
                /// </summary>
                public BusinessResult CheckDelete(IList<Common.Map.Config.SheetDataSource.SheetDataSource> deletedEntities)
                {
                        // ToDictionary throws ArgumentException on duplicate Ids, so a list that
                        // names the same source twice fails before any query; the map turns ids
                        // from GetUsed back into entities.
                        Dictionary<Guid, Common.Map.Config.SheetDataSource.SheetDataSource> dict = deletedEntities.ToDictionary(item => item.Id);

                        BusinessResult br = new BusinessResult();
                        // An empty list returns no ids without touching the database, so deleting
                        // nothing succeeds; database errors from the count are written straight
                        // into br.
                        foreach (Guid id in GetUsed(deletedEntities.Select(item => item.Id).ToList(), br))
                        {
                                Common.Map.Config.SheetDataSource.SheetDataSource source = dict[id];
                                // The loop-local source is captured by the lambda, so each error
                                // points at the Name of its own entity.
                                br.AddError(() => source.Name, FieldRef.Consistency,
                                    "Core.Map.Config.SheetDataSource.InputSheetDataSourceForm.CannotDelete");
                        }

                        return br;
                }
                /// <summary>
                /// Vérifie que les sources peuvent être modifiés
                /// </summary>
                public void CheckUpdate(IList<Common.Map.Config.SheetDataSource.SheetDataSource> sources,BusinessResult br)
                {
                        // Errors are attached to the incoming entities, so they point at the new
                        // Format values the caller submitted.
                        Dictionary<Guid, Common.Map.Config.SheetDataSource.SheetDataSource> dictNew = sources.ToDictionary(item => item.Id);

                        BusinessResult temp;
                        FilterBase filter = new FilterBase();
                        filter.LoadingLevel = LoadingLevel.MapConfigSheetDataSource;
                        // Rights are not applied to this load, so the stored formats are read
                        // whatever the caller may see.
                        filter.ApplyRights = false;

                        temp = new BusinessResult();
                        // Loading through Conn keeps the read on the same connection as the
                        // caller's pending update.
                        List<Common.Map.Config.SheetDataSource.SheetDataSource> loadedEntities = new SheetDataSourceDalService()
                        {
                                Connect = Conn
                        }.LoadNoSync(filter, temp);

                        Dictionary<Guid, Common.Map.Config.SheetDataSource.SheetDataSource> dictLoaded = loadedEntities.ToDictionary(item => item.Id);

                        br.Merge(temp);

                        temp = new BusinessResult();
                        // Only sources whose Format differs from the stored one are counted: if A
                        // changes format and B does not, only A is queried, and A used by 2 sheets
                        // gives one error. Every incoming Id must be among the loaded sources,
                        // since the dictionary indexer throws KeyNotFoundException otherwise.
                        List<Guid> used = GetUsed(sources.Where(item => item.Format != dictLoaded[item.Id].Format).ToList().Select(item => item.Id).ToList(), temp);
                        br.Merge(temp);

                        foreach (Guid id in used)
                        {
                                Common.Map.Config.SheetDataSource.SheetDataSource source = dictNew[id];
                                br.AddError(() => source.Format, FieldRef.Consistency,
                                    "Core.Map.Config.SheetDataSource.InputSheetDataSourceForm.CannotChangeFormat");

                        }
                }

                /// <summary>
                /// Renvoie la liste des Id des sources utilisées
                /// </summary>
                public List<Guid> GetUsed(IList<Guid> sourceIds, BusinessResult br)
                {
                        // Pairs with a zero count are dropped, leaving only sources referenced by
                        // at least one sheet.
                        return GetUsageCount(sourceIds, br).Where(item => item.Item2 != 0).Select(item => item.Item1).ToList();
                }

                /// <summary>
                /// Renvoie la liste des couples (Id de la source, nombre d'utilisations)
                /// </summary>
                public List<Tuple<Guid, int>> GetUsageCount(IList<Guid> sourceIds, BusinessResult br)
                {
                        // GROUP BY returns a row only for ids that have referencing rows, so
                        // unused ids are absent from the result rather than listed with zero.
                        string query = @"
SELECT SheetDataSourceUserId, COUNT(*)
FROM PV.Sheet_Domain
WHERE 
    DomainId = @DomainId
    AND SheetDataSourceUserId IN (SELECT Id FROM @SourceIds)
GROUP BY SheetDataSourceUserId
";
                        List<Tuple<Guid, int>> ret = new List<Tuple<Guid, int>>();
                        // An empty id list returns before a session is opened.
                        if (sourceIds.Count == 0)
                        {
                                return ret;
                        }

                        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, br))
                        {
                                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                                {
                                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        // The ids go in as a table parameter, which the IN
                                        // subquery reads as @SourceIds.
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SourceIds", sourceIds));

                                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                                        {
                                                while (reader.Read())
                                                {
                                                        Guid sourceId = reader.GetGuid(0);
                                                        int count = reader.GetInt32(1);

                                                        ret.Add(Tuple.Create(sourceId, count));
                                                }
                                        }

                                        // The session is completed only on success, but the pairs
                                        // read so far are returned either way.
                                        if (br.IsSuccess)
                                        {
                                                session.Complete();
                                        }
                                }
                        }

                        return ret;
                }

        }
}
