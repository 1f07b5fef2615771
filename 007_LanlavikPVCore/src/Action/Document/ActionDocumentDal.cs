/*
 * Reads, syncs and removes the links between actions and platform documents stored in
 * PV.ActionDocument. The loader fills each action's ActionDocuments from a join with
 * PV.PlateformDocument. The save service merges the in-memory lists back through a table-valued
 * parameter built by ActionDocumentTable. The delete service stamps the linked documents'
 * modification date and then drops the links. Every query is scoped by the current domain id, and
 * each session is completed only when br reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Action.Document
{
    public static class ActionDocumentDalLoader
    {
        /// <summary>
        /// actions must be keyed by action Id: each result row is attached by looking up its
        /// ActionId, and the query only returns rows for those keys.
        /// </summary>
        public static void Load(Dictionary<Guid, Common.Action.Action> actions, Connect connect, BusinessResult br)
        {
            const string query = @"
SELECT PD.Id, AD.Actionid, PD.PlateformId, PD.Name, PD.UtcDate, PD.Size
FROM PV.ActionDocument AD
INNER JOIN PV.PlateformDocument PD ON PD.Id = AD.PlateformDocumentId AND PD.DomainId = AD.DomainId
WHERE AD.ActionId IN (SELECT Id FROM @ActionIds) AND AD.DomainId = @DomainId
ORDER BY PD.Name";

            // Every list is reset first, so actions without any document end with an empty list
            // rather than null or stale content.
            foreach (var action in actions.Values)
            {
                action.ActionDocuments = new List<ActionDocument>();
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actions.Keys.ToList()));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows arrive ordered by PD.Name, so each action's list ends up sorted
                            // by document name.
                            actions[reader.GetGuidValue("ActionId")].ActionDocuments.Add(Read(reader));
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Maps one joined row. Id is the platform document id, which Save later writes back as
        /// PlateformDocumentId.
        /// </summary>
        private static ActionDocument Read(DataAccessReaderResult reader)
        {
            var item = new ActionDocument();
            item.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
            item.ActionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId");
            item.PlateformId = SqlQueryService.GetStringFromDataReader(reader, "PlateformId");
            item.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
            item.UtcDate = SqlQueryService.GetDateFromDataReader(reader, "UtcDate");
            item.Size = SqlQueryService.GetLongFromDataReader(reader, "Size");
            return item;
        }
    }

    public static class ActionDocumentDalService
    {
        /// <summary>
        /// Makes the stored links of the given actions match their ActionDocuments lists; an empty
        /// sequence returns before any session opens.
        /// </summary>
        public static void Save(IEnumerable<Common.Action.Action> actions, ConnectBase connect, BusinessResult br)
        {
            if (!actions.Any())
            {
                return;
            }

            // Pairs absent from the store are inserted, and stored links of the listed actions
            // that are missing from the table are deleted; links of actions not in @Ids are left
            // untouched. Example: stored {d1,d2} and in memory {d2,d3} gives insert d3, delete d1,
            // keep d2.
            const string query = @"
MERGE INTO PV.ActionDocument AS AD
USING @ActionDocumentTable ADT
ON (AD.PlateformDocumentId = ADT.PlateformDocumentId AND AD.ActionId = ADT.ActionId AND AD.DomainId = @DomainId)  
WHEN NOT MATCHED THEN
	INSERT (DomainId, ActionId, PlateformDocumentId)
	VALUES (@DomainId, ADT.ActionId,ADT.PlateformDocumentId)
WHEN NOT MATCHED BY SOURCE AND AD.ActionId IN (SELECT Id FROM @Ids) THEN
    DELETE;
";
            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                using (var tableActionDocumentType = ActionDocumentTable.Create())
                {
                    ActionDocumentTable.Insert(tableActionDocumentType, SqlQueryService.GetCurrentDomainId(), actions.SelectMany(item => item.ActionDocuments));

                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionDocumentTable", "PV.ActionDocumentTableType", tableActionDocumentType));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", actions.Select(item => item.Id)));
                        cmd.ExecuteNonQuery();
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Empty input returns before any session opens.
        /// </summary>
        public static void Delete(IEnumerable<Guid> actionIds, ConnectBase connect, BusinessResult br)
        {
            if (!actionIds.Any())
            {
                return;
            }

            // The UPDATE must run before the DELETE, because it finds the documents to stamp
            // through the very link rows the DELETE removes.
            const string query = @"
UPDATE pd
set pd.LastModificationUtcDate=@UtcNow 
FROM PV.PlateformDocument AS pd
INNER JOIN PV.ActionDocument AS ad
	ON pd.Id = ad.PlateformDocumentId AND pd.domainId = ad.DomainId
WHERE ad.ActionId in (SELECT Id FROM @Ids) AND ad.DomainId = @DomainId;

DELETE FROM PV.ActionDocument
    WHERE ActionId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@UtcNow", DateTime.UtcNow));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", actionIds));
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }

    public static class ActionDocumentTable
    {
        /// <summary>
        /// The catch disposes the table if adding a column fails, so no half-built table escapes.
        /// Table-valued parameter columns are matched by position, so ActionId then
        /// PlateformDocumentId must follow the column order of PV.ActionDocumentTableType.
        /// </summary>
        public static DataTable Create()
        {
            var table = new DataTable();
            try
            {
                table.Locale = System.Globalization.CultureInfo.InvariantCulture;
                table.Columns.Add("ActionId", typeof(Guid));
                table.Columns.Add("PlateformDocumentId", typeof(Guid));
            }
            catch
            {
                table.Dispose();
                throw;
            }
            return table;
        }

        /// <summary>
        /// Adds one row per document, taking the document's Id as PlateformDocumentId; duplicates
        /// are not removed here.
        /// </summary>
        public static void Insert(DataTable tbl, int domainId, IEnumerable<ActionDocument> documents)
        {
            foreach (var document in documents)
            {
                var row = tbl.NewRow();
                row["PlateformDocumentId"] = document.Id;
                row["ActionId"] = document.ActionId;
                tbl.Rows.Add(row);
            }
        }
    }
}
