/*
 * Reads and writes the PV synchronization history tables: one SyncDeviceHistory row per device
 * sync, its outgoing JSON packages in SyncDeviceHistoryJson, PCFormat XML in
 * SyncDeviceHistoryPCFormatConcept and switched/kept id pairs in SyncDeviceSwitchedIds. Each
 * public method opens its own scope on the shared Connection and runs parameterized SQL tied to
 * the current domain id. Each scope is completed only while the shared BR result reports success.
 * Outgoing JSON is split by concept and numbered package: writers add packages, readers fetch one
 * by number or list the numbering, and cleanup methods delete packages or null out stored input
 * files. LoadHistories assembles its query from two fragments joined by UNION and maps each row
 * through ReadSDH.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Mobility;

/// <summary>
/// Data access class for sync device history. It keeps no state besides the connection and result
/// object it was built with, so every call on one instance shares that connection and that BR.
/// </summary>
public class SyncDeviceDAL
{
    /// <summary>
    /// Connection on which every scope and command in this class is created; it must be set before
    /// any method runs.
    /// </summary>
    public ConnectBase Connection { get; set; }

    /// <summary>
    /// Business result shared by all methods: after each command the code reads BR.IsSuccess to
    /// decide whether to complete the scope. Nothing in this class resets it, so a failure already
    /// recorded there keeps later scopes from being completed too.
    /// </summary>
    public BusinessResult BR { get; set; }

    /// <summary>
    /// Stores both dependencies for all methods to share.
    /// </summary>
    public SyncDeviceDAL(ConnectBase connection, BusinessResult br)
    {
        Connection = connection;
        BR = br;
    }

    /// <summary>
    ///     Ajoute une ligne SynchronisationDeviceHistoryJson contenant le JSON de sortie
    /// </summary>
    /// <param name="json">JSON de sortie</param>
    /// <param name="syncDeviceHistoryId">Id SynchronisationDeviceHistory</param>
    /// <param name="packageNumber">Numéro du package du JSON de sortie</param>
    /// <param name="conceptName">Nom du concept du JSON de sortie</param>
    public void AddJsonOut(byte[] json, Guid syncDeviceHistoryId, int packageNumber, string conceptName)
    {
        // The session wraps the insert and is completed only if BR still reports success after the
        // command, so a failure recorded in BR leaves the insert uncompleted.
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // The row id comes from NEWID() on the server, so the caller gets no id back. The
            // package number is used as given; nothing here checks whether that history, concept
            // and number are already stored.
            var commandText = @"  INSERT INTO PV.SyncDeviceHistoryJson
                                (Id, SyncDeviceHistoryId, PackageNumber, ConceptName, DomainId, Json)
                                VALUES (NEWID(), @SyncDeviceHistoryId, @PackageNumber, @ConceptName, @DomainId, @Json);";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // The domain id comes from the helper's default overload, and every read in this
                // class filters on the same value, so rows written under another domain are
                // invisible to them.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PackageNumber", packageNumber));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptName", conceptName));
                // The JSON bytes are stored exactly as passed in; this method neither checks nor
                // transforms them.
                command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@Json", json));
                command.ExecuteNonQuery();
            }

            // Completing only on success is the commit rule that every method below repeats.
            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Ajoute une ligne SynchronisationDeviceHistoryJson contenant le JSON de sortie avec incrémentation automatique de
    ///     NumeroPackage
    /// </summary>
    /// <param name="json">JSON de sortie</param>
    /// <param name="syncDeviceHistoryId">Id SynchronisationDeviceHistory</param>
    /// <param name="conceptName">Nom du concept du JSON de sortie</param>
    public void AddJsonOutWithPackageNumberAutoIncrement(byte[] json, Guid syncDeviceHistoryId, string conceptName)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Computes the next package number in the same batch as the insert. It takes the
            // highest existing number for this history, concept and domain and adds one; ISNULL
            // turns "no rows yet" into 0. Example: with no package yet for concept X, the result
            // is 0 + 1 = 1; with packages 1 and 2 stored, it is 3. Numbering is per concept, so
            // concepts X and Y each start at 1.
            var commandText = @"  DECLARE @PackageNumber INT;
                                
                                SELECT @PackageNumber = ISNULL(MAX(SDHJ.PackageNumber), 0) + 1
                                FROM PV.SyncDeviceHistoryJson SDHJ
                                WHERE SDHJ.SyncDeviceHistoryId = @SyncDeviceHistoryId
                                AND SDHJ.ConceptName = @ConceptName
                                AND SDHJ.DomainId = @DomainId;

                                INSERT INTO PV.SyncDeviceHistoryJson
                                (Id, SyncDeviceHistoryId, PackageNumber, ConceptName, DomainId, Json)
                                VALUES (NEWID(), @SyncDeviceHistoryId, @PackageNumber, @ConceptName, @DomainId, @Json);";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // Passes false to the domain-id parameter factory, where AddJsonOut uses the
                // parameterless overload; what the flag changes is decided inside SqlQueryService.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptName", conceptName));
                command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@Json", json));
                command.ExecuteNonQuery();
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Récupère le JSON de sortie à partir d'un taskPVInstanceId
    /// </summary>
    /// <param name="taskPVInstanceId">Id tâche</param>
    /// <param name="packageNumber">Numéro du package du JSON de sortie</param>
    /// <param name="conceptName">Nom du concept du JSON de sortie</param>
    /// <returns>JSON de sortie</returns>
    public byte[] GetCompressJsonOutFromTaskPVInstanceId(Guid taskPVInstanceId, int packageNumber, string conceptName)
    {
        // Stays null when no package matches, and that null is what the caller receives.
        byte[] res = null;

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Finds the package through the history row of the task instance rather than by
            // history id. It joins the history to its JSON rows on id and domain, then filters by
            // task instance, package number and concept.
            var commandText = @"  SELECT SDHJ.Json 
                            FROM PV.SyncDeviceHistory SDH
                            INNER JOIN PV.SyncDeviceHistoryJson SDHJ
                            ON (SDH.Id = SDHJ.SyncDeviceHistoryId AND SDH.DomainId = SDHJ.DomainId)
                            WHERE SDH.DomainId = @DomainId 
                            AND SDH.TaskPVInstanceId = @TaskPVInstanceId 
                            AND SDHJ.PackageNumber = @PackageNumber
                            AND SDHJ.ConceptName = @ConceptName;";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PackageNumber", packageNumber));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptName", conceptName));

                using (var reader = command.ExecuteReader())
                {
                    // Only the first matching row is read. If several history rows of the task
                    // instance hold such a package, the others are ignored.
                    if (reader.Read()) res = SqlQueryService.GetSqlBytesFromDataReader(reader, "Json");
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Supprime les JSON de sortie des SDH passés en paramètres
    /// </summary>
    /// <param name="syncDeviceHistoryIds">Id des SDH à nettoyer</param>
    public void DeleteJsonOut(IEnumerable<Guid> syncDeviceHistoryIds)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Each statement deletes at most five package rows, filtered by domain and by the
            // table-valued list of history ids.
            var commandText = @"  DELETE TOP (5)
                                FROM PV.SyncDeviceHistoryJson
                                WHERE DomainId = @DomainId
                                AND SyncDeviceHistoryId IN (SELECT Id FROM @SyncDeviceHistoryIds);";

            // Repeats the batch delete until a pass affects no rows. Example: 12 matching packages
            // go as 5, 5 and 2, then a pass reporting 0 ends the loop. Each pass builds a new
            // command with fresh parameters, and all passes run inside the one session, which is
            // completed once at the end. An empty id list matches nothing, so the first pass
            // returns 0 and the loop stops.
            while (true)
                using (var command = scope.CreateSqlCommand(commandText))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds",
                        syncDeviceHistoryIds));
                    var commandResult = command.ExecuteNonQuery();
                    if (commandResult.CommandResult <= 0) break;
                }


            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Supprime les XML d'entrée des SDH passés en paramètres
    /// </summary>
    /// <param name="syncDeviceHistoryIds">Id des SDH à nettoyer</param>
    public void DeleteXMLIn(IEnumerable<Guid> syncDeviceHistoryIds)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Clears only the XMLFileIn column and keeps the history row, so LoadHistories then
            // reports HasXMLFileIn as 0 for it. Listed ids that belong to another domain are left
            // unchanged.
            var commandText = @"  UPDATE PV.SyncDeviceHistory
                                SET XMLFileIn = NULL
                                WHERE DomainId = @DomainId
                                AND Id IN (SELECT Id FROM @SyncDeviceHistoryIds);";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds",
                    syncDeviceHistoryIds));
                command.ExecuteNonQuery();
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Supprime les XML d'entrée d'origine des SDH passés en paramètres
    /// </summary>
    /// <param name="syncDeviceHistoryIds">Id des SDH à nettoyer</param>
    public void DeleteOriginFileIn(IEnumerable<Guid> syncDeviceHistoryIds)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Same pattern for OriginFileIn: the column is set to NULL and the row is kept.
            // HasOriginFileIn then reads 0, and later reads of that column find NULL.
            var commandText = @"  UPDATE PV.SyncDeviceHistory
                                SET OriginFileIn = NULL
                                WHERE DomainId = @DomainId
                                AND Id IN (SELECT Id FROM @SyncDeviceHistoryIds);";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds",
                    syncDeviceHistoryIds));
                command.ExecuteNonQuery();
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Supprime les JSON d'entrée des SDH passés en paramètres
    /// </summary>
    /// <param name="syncDeviceHistoryIds">Id des SDH à nettoyer</param>
    public void DeleteJsonIn(IEnumerable<Guid> syncDeviceHistoryIds)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Same pattern for JsonFileIn; after this, HasJSONFileIn reads 0 for the listed
            // histories.
            var commandText = @"  UPDATE PV.SyncDeviceHistory
                                SET JsonFileIn = NULL
                                WHERE DomainId = @DomainId
                                AND Id IN (SELECT Id FROM @SyncDeviceHistoryIds);";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds",
                    syncDeviceHistoryIds));
                command.ExecuteNonQuery();
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Retourne l'historique des JSON entrants/sortants ainsi que XML/pcformats de tous les sd concernés par des
    ///     synchronisations pour une parcelle/pile PC/serveur demandée
    /// </summary>
    /// <param name="sdhIds">liste d'identifiants de synchronisations</param>
    /// <param name="thirdIds">liste d'identifiants des parcelles</param>
    /// <returns>Historique des syncDeviceHistory</returns>
    public List<SyncDeviceHistory> LoadHistories(List<Guid> sdhIds, List<Guid> thirdIds)
    {
        // Stays null only if the reader is never opened.
        List<SyncDeviceHistory> res = null;

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            var commandTextStringBuilder = new StringBuilder();

            // The query takes the shape "(" + history query + ") UNION (" + task-log query + ");".
            // UNION pairs the two SELECT lists by position, so both must keep the same column
            // count and order. Result column names come from the first SELECT, and ReadSDH reads
            // by those names. UNION also drops rows that are identical in every column.
            commandTextStringBuilder.Append("(");

            AppendLoadHistoriesFromSDHQuery(commandTextStringBuilder, sdhIds, thirdIds);

            commandTextStringBuilder.Append(") UNION (");

            // The task-log branch appends the same optional filters, so both halves are narrowed
            // by the same id lists.
            AppendLoadHistoriesFromTPVLQuery(commandTextStringBuilder, sdhIds, thirdIds);

            commandTextStringBuilder.Append(");");

            var commandText = commandTextStringBuilder.ToString();

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // Parameters are added after the text is built and must stay in step with it.
                // @SyncDeviceHistoryIds is added only when sdhIds has entries, which is exactly
                // when both helpers append a clause that uses it.
                AddLoadHistoriesParameters(sdhIds, thirdIds, command);

                using (var reader = command.ExecuteReader())
                {
                    // A fresh list is built once the query runs, so an empty result gives an empty
                    // list rather than null.
                    res = new List<SyncDeviceHistory>();

                    while (reader.Read()) res.Add(ReadSDH(reader));
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Ajout des paramètres pour charger les historiques de synchronisation
    /// </summary>
    /// <param name="sdhIds">Id de la synchronisation des boitiers</param>
    /// <param name="thirdIds">Id de la parcelles</param>
    /// <param name="command">Commande sql</param>
    private static void AddLoadHistoriesParameters(List<Guid> sdhIds, List<Guid> thirdIds, DataAccessCommand command)
    {
        // Both branches of the union share these parameters. The domain id parameter is built with
        // false here, as in the auto-increment insert.
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
        // @ThirdIds is always added, even for an empty list, although its filter is appended only
        // when the list has entries; a parameter the text never references does not change the
        // result.
        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

        // Codes of the two task kinds that the task-log branch leaves out: logs of Mobility and
        // Mobile tasks are excluded there, so that branch only brings in task logs of other kinds.
        var taskPVKindCodes = new List<string>
        {
            EnumHelperPV.StringValueOf(TaskPVKind.Mobility),
            EnumHelperPV.StringValueOf(TaskPVKind.Mobile)
        };

        command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@TaskPVKindCodes", taskPVKindCodes));

        // Added only for a non-empty list. Such a list filters both branches; in the second branch
        // it is matched against task log ids.
        if (sdhIds.Any()) command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds", sdhIds));
    }

    /// <summary>
    ///     Lecture d'une SDH
    /// </summary>
    /// <param name="reader">Donnée de la base de données</param>
    /// <returns>SDH</returns>
    private static SyncDeviceHistory ReadSDH(IDataReader reader)
    {
        // Maps one union row to a SyncDeviceHistory by column name. FarmGroupId feeds FolderId,
        // and each Has... flag is true only when its column holds exactly 1. DeviceSyncKind is
        // found by formatting the integer SyncDeviceKindId with the invariant culture (for example
        // 2 becomes "2") and handing that text to EnumHelper.GetValueOfEnum. Rows from the
        // task-log branch always carry 0 there.
        var res = new SyncDeviceHistory
        {
            Id = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
            ThirdId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId"),
            FolderId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId"),
            TaskPVLogId = SqlQueryService.GetNullableGuidFromDataReader(reader, "TaskPVLogId"),
            TaskPVInstanceId = SqlQueryService.GetNullableGuidFromDataReader(reader, "TaskPVInstanceId"),
            SyncDate = SqlQueryService.GetDateFromDataReader(reader, "SyncDate"),
            DeviceName = SqlQueryService.GetStringFromDataReader(reader, "DeviceName"),
            DeviceSyncKind = EnumHelper.GetValueOfEnum<DeviceSyncKind>(
                SqlQueryService.GetInt32FromDataReader(reader, "SyncDeviceKindId")
                    .ToString(CultureInfo.InvariantCulture)),
            CurrentSyncLabel = SqlQueryService.GetStringFromDataReader(reader, "CurrentSyncLabel"),
            CurrentSyncStatePercent = SqlQueryService.GetInt32FromDataReader(reader, "CurrentSyncStatePercent"),
            HasJSONFileIn = SqlQueryService.GetInt32FromDataReader(reader, "HasJSONFileIn") == 1,
            HasXMLFileIn = SqlQueryService.GetInt32FromDataReader(reader, "HasXMLFileIn") == 1,
            HasJSONFileOut = SqlQueryService.GetInt32FromDataReader(reader, "HasJSONFileOut") == 1,
            HasXMLFileOut = SqlQueryService.GetInt32FromDataReader(reader, "HasXMLFileOut") == 1,
            HasOriginFileIn = SqlQueryService.GetInt32FromDataReader(reader, "HasOriginFileIn") == 1,

            EndingDate = SqlQueryService.GetDateFromDataReader(reader, "EndingDate"),
            ContextId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ContextId"),
            OriginId = SqlQueryService.GetNullableGuidFromDataReader(reader, "OriginId")
        };

        // A stored percent of -1 is shown as 0, so callers never see the negative value. Task-log
        // rows carry 100 and pass through unchanged.
        if (res.CurrentSyncStatePercent == -1) res.CurrentSyncStatePercent = 0;

        // A NULL CurrentStatusId falls back to the default value; task-log rows carry 0.
        res.SyncState = SqlQueryService.GetNullableIntFromDataReader(reader, "CurrentStatusId") ?? default;

        return res;
    }

    /// <summary>
    ///     Ajoute la requête de chargement des historiques à partir des SDH
    /// </summary>
    /// <param name="sb">La requête à compléter</param>
    /// <param name="sdhIds">Id de la synchronisation des boitiers</param>
    /// <param name="thirdIds">Id de la parcelles</param>
    private static void AppendLoadHistoriesFromSDHQuery(StringBuilder sb, List<Guid> sdhIds, List<Guid> thirdIds)
    {
        // First branch: one row per history joined to a task log through the task instance id. A
        // history without a task log is not returned, and a history whose instance has several
        // logs appears once per log. Input flags use CASE ISNULL(DATALENGTH(col), -1): NULL gives
        // -1 and then 0, while any stored value, even one of length 0, gives 1. The output flags
        // test for any PCFormat XML row or JSON package of that history in the domain.
        sb.Append(@"SELECT
                                                    SDH.Id,
                                                    SDH.ThirdId,
                                                    SDH.FarmGroupId,
                                                    PV.TaskPVLog.Id as TaskPVLogId,
                                                    PV.TaskPVLog.TaskPVInstanceId,
                                                    SDH.DomainId,
                                                    SDH.SyncDate,
                                                    SDH.DeviceName,
                                                    SDH.SyncDeviceKindId,
                                                    SDH.CurrentSyncLabel,
                                                    SDH.CurrentSyncStatePercent,
                                                    SDH.CurrentStatusId,
                                                    SDH.EndingDate,
                                                    CASE ISNULL(DATALENGTH(JsonFileIn), -1) WHEN - 1 THEN 0 ELSE 1 END AS HasJSONFileIn,
                                                    CASE ISNULL(DATALENGTH(XmlFileIn), -1) WHEN - 1 THEN 0 ELSE 1 END AS HasXMLFileIn,
                                                    CASE ISNULL(DATALENGTH(OriginFileIn), -1) WHEN - 1 THEN 0 ELSE 1 END AS HasOriginFileIn,
                                                    CASE WHEN EXISTS(SELECT 1
                                                        FROM PV.SyncDeviceHistoryPCFormatConcept
                                                        WHERE(PCFormatXML IS NOT NULL)
                                                        AND SyncDeviceHistoryId = SDH.Id
                                                        AND DomainId = @DomainId)
                                                    THEN 1
                                                    ELSE 0
                                                    END AS HasXMLFileOut,
                                                    CASE WHEN EXISTS(SELECT 1
                                                        FROM PV.SyncDeviceHistoryJson
                                                        WHERE(Json IS NOT NULL)
                                                        AND SyncDeviceHistoryId = SDH.Id
                                                        AND DomainId = @DomainId)
                                                    THEN 1
                                                    ELSE 0
                                                    END AS HasJSONFileOut,
                                                    SDH.ContextId,
                                                    SDH.OriginId
                                            FROM PV.SyncDeviceHistory as SDH
                                            INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.TaskPVInstanceId = SDH.TaskPVInstanceId
                                            WHERE
                                                SDH.DomainId = @DomainId");

        // SDH ids
        if (sdhIds.Any()) sb.Append(" AND SDH.Id IN (SELECT Id FROM @SyncDeviceHistoryIds)");

        // Third ids
        if (thirdIds.Any()) sb.Append(" AND SDH.ThirdId IN (SELECT Id FROM @ThirdIds)");
    }

    private static void AppendLoadHistoriesFromTPVLQuery(StringBuilder sb, List<Guid> sdhIds, List<Guid> thirdIds)
    {
        sb.Append(@"SELECT
                                                    TL.Id, 
                                                    TL.ThirdId as ThirdId, 
                                                    NULL as FarmGroupId, 
                                                    TL.Id as TaskPVLogId, 
                                                    TL.TaskPVInstanceId, 
                                                    TL.DomainId as DomainId, 
                                                    TL.DateLog as SyncDate, 
                                                    PV.TaskPV.TaskPVKindCode as DeviceName,
                                                    0 as SyncDeviceKindId,
                                                    NULL as CurrentSyncLabel,
                                                    100 as CurrentSyncStatePercent,
                                                    0 as CurrentStatusId,
                                                    TL.DateLog as EndingDate,
                                                    0 as HasJSONFileIn,
                                                    0 as HasXMLFileIn,
                                                    0 as HasJSONFileOut,
                                                    0 as HasXMLFileOut,
                                                    0 as HasOriginFileIn,
                                                    PV.SyncServer.ContextId as ContextId,
                                                    NULL as OriginId
                                            FROM PV.TaskPVLog as TL
                                            INNER JOIN PV.TaskPVInstance ON (PV.TaskPVInstance.Id = TL.TaskPVInstanceId AND PV.TaskPVInstance.DomainId = TL.DomainId)
                                            INNER JOIN PV.TaskPV ON (PV.TaskPV.Id = PV.TaskPVInstance.TaskPVId AND PV.TaskPV.DomainId = TL.DomainId)
                                            INNER JOIN PV.Synchronization ON (PV.TaskPV.Id = PV.Synchronization.Id AND PV.TaskPV.DomainId = PV.Synchronization.DomainId)
                                            INNER JOIN PV.SyncServer ON (PV.SyncServer.Id = PV.Synchronization.SyncServerId AND PV.SyncServer.DomainId = PV.Synchronization.DomainId)
                                            WHERE PV.TaskPV.TaskPVKindCode NOT IN (SELECT code FROM @TaskPVKindCodes)
                                                AND TL.DomainId = @DomainId");

        // SDH ids
        if (sdhIds.Any()) sb.Append(" AND TL.Id IN (SELECT Id FROM @SyncDeviceHistoryIds)");

        // Third ids
        if (thirdIds.Any()) sb.Append(" AND TL.ThirdId IN (SELECT Id FROM @ThirdIds)");
    }

    /// <summary>
    ///     Vérifie si une synchro est une première synchro intelligente
    /// </summary>
    /// <param name="taskPVInstanceId">Id tâche</param>
    /// <returns>Renvoi si la synchro est une première synchro intelligente</returns>
    public bool IsFirstSmartSync(Guid taskPVInstanceId)
    {
        // Stays 0 when no row is read, which makes the method return false.
        var count = 0;
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Self-join that counts the history rows sharing the context of the task's history,
            // within the domain. Example: if the task's history has context C and no other history
            // has C, there is one joined row, the count is 1 and the method returns true. A second
            // history with C raises the count to 2, giving false. A NULL ContextId never matches
            // in the equality join, so the count is 0 and the result false, as it is for a task
            // with no history row.
            var commandText = @"   SELECT COUNT(SDHCurrent.Id) AS Count
                                    FROM PV.SyncDeviceHistory SDHCurrent
                                    INNER JOIN PV.SyncDeviceHistory SDHAll
                                    ON SDHCurrent.ContextId = SDHAll.ContextId AND SDHCurrent.DomainId = SDHAll.DomainId
                                    WHERE SDHCurrent.DomainId = @DomainId
                                    AND SDHCurrent.TaskPVInstanceId = @TaskPVInstanceId;";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // Parameters are set here through SetParam with the domain id from
                // GetCurrentDomainId, not through the parameter factories used elsewhere.
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@TaskPVInstanceId", taskPVInstanceId);

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read()) count = reader.GetValue<int>("Count");
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        // Only an exact count of 1 counts as a first smart sync.
        return count == 1;
    }

    /// <summary>
    ///     Récupère le JSON d'entrée à partir d'un Id de SDH
    /// </summary>
    /// <param name="sdhId">Id de la SDH</param>
    /// <param name="isOriginFile">JSON d'entrée ou JSON d'entrée d'origine</param>
    /// <param name="tryUseSyncContext">ContextSync à utiliser ou non</param>
    /// <returns>JSON d'entrée (en cours)</returns>
    public byte[] GetJsonIn(Guid sdhId, bool isOriginFile, bool tryUseSyncContext)
    {
        // Stays null when no history row matches the id in the domain.
        byte[] res = null;

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // The column name is spliced into the SQL text, but only as one of two fixed literals
            // chosen by isOriginFile. The same choice is repeated when reading the value, so both
            // places must change together.
            var commandText =
                $@"
SELECT SDH.{(isOriginFile ? "OriginFileIn" : "JsonFileIn")}
FROM PV.SyncDeviceHistory SDH
WHERE SDH.Id = @Id AND SDH.DomainId = @DomainId;";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // Passes the caller's tryUseSyncContext on to the domain-id parameter factory.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(tryUseSyncContext));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdhId));

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        res = SqlQueryService.GetSqlBytesFromDataReader(reader, isOriginFile ? "OriginFileIn" : "JsonFileIn");
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Récupère le JSON de sortie à partir d'un Id de SDH
    /// </summary>
    /// <param name="sdhId">Id de la SDH</param>
    /// <param name="packageNumber">Numéro du package du JSON de sortie</param>
    /// <param name="conceptName">Nom du concept du JSON de sortie</param>
    /// <returns>JSON de sortie</returns>
    public byte[] GetJsonOut(Guid sdhId, int packageNumber, string conceptName)
    {
        byte[] res = null;

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Direct lookup of one package by history id, number and concept. It does what
            // GetCompressJsonOutFromTaskPVInstanceId does when the history id is already known.
            var commandText = @"  SELECT SDHJ.Json
                                FROM PV.SyncDeviceHistoryJson SDHJ
                                WHERE SDHJ.SyncDeviceHistoryId = @Id
                                AND SDHJ.PackageNumber = @PackageNumber
                                AND SDHJ.ConceptName = @ConceptName
                                AND SDHJ.DomainId = @DomainId;";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdhId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PackageNumber", packageNumber));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptName", conceptName));

                using (var reader = command.ExecuteReader())
                {
                    // Only the first matching row is read; res stays null when none exists.
                    if (reader.Read()) res = SqlQueryService.GetSqlBytesFromDataReader(reader, "Json");
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Récupère le partitionning du JSON de sortie à partir d'un Id de SDH
    /// </summary>
    /// <param name="sdhId">Id de la SDH</param>
    /// <returns>Partitionning du JSON de sortie</returns>
    public Dictionary<string, List<int>> GetJsonOutPartionning(Guid sdhId)
    {
        Dictionary<string, List<int>> res = null;

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Lists every package stored for the history, ordered by concept and then number, so
            // each concept's list comes out in ascending order.
            var commandText = @"  SELECT SDHJ.PackageNumber, SDHJ.ConceptName
                                FROM PV.SyncDeviceHistoryJson SDHJ
                                WHERE SDHJ.SyncDeviceHistoryId = @Id
                                AND SDHJ.DomainId = @DomainId
                                ORDER BY SDHJ.ConceptName, SDHJ.PackageNumber;";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdhId));

                using (var reader = command.ExecuteReader())
                {
                    // Empty rather than null when the history has no packages.
                    res = new Dictionary<string, List<int>>();

                    while (reader.Read())
                    {
                        var packageNumber = SqlQueryService.GetInt32FromDataReader(reader, "PackageNumber");
                        var conceptName = SqlQueryService.GetStringFromDataReader(reader, "ConceptName");

                        // Groups numbers by concept while reading. Example: rows (A,1), (A,2),
                        // (B,1) give { A: [1, 2], B: [1] }.
                        if (res.ContainsKey(conceptName))
                            res[conceptName].Add(packageNumber);
                        else
                            res.Add(conceptName, new List<int> { packageNumber });
                    }
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Récupère le XML d'entrée à partir d'un Id de SDH
    /// </summary>
    /// <param name="sdhId">Id de la SDH</param>
    /// <param name="tryUseSyncContext">ContextSync à utiliser ou non</param>
    /// <returns>XML d'entrée</returns>
    public string GetXMLIn(Guid sdhId, bool tryUseSyncContext)
    {
        // Created once the XML reader is open.
        StringBuilder res = null;

        // Uses a transaction scope from TransactionScopeHelper, with the option taken from the
        // connection, and builds the command directly on Connection instead of through a
        // DataAccessSession. Completion still depends on BR.IsSuccess.
        using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(Connection)))
        {
            var commandText = @"  SELECT SDH.XMLFileIn
                                FROM PV.SyncDeviceHistory SDH
                                WHERE SDH.Id = @Id
                                AND SDH.DomainId = @DomainId;";

            using (var command = Connection.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(tryUseSyncContext));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdhId));

                // ExecuteXmlReader streams the XMLFileIn value as XML rather than returning it as
                // a scalar.
                using (var reader = command.ExecuteXmlReader())
                {
                    res = new StringBuilder();

                    // Read moves to the first node. Each ReadOuterXml call returns the markup of
                    // the current node with its children and moves past it, so the loop joins
                    // every top-level node until end of file. When no row is found, the builder
                    // stays empty and the method returns an empty string.
                    if (reader.Read())
                        while (reader.ReadState != ReadState.EndOfFile)
                            res.Append(reader.ReadOuterXml());
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res.ToString();
    }

    /// <summary>
    ///     Récupère le XML d'entrée d'origine à partir d'un Id de SDH
    /// </summary>
    /// <param name="sdhId">Id de la SDH</param>
    /// <param name="tryUseSyncContext">ContextSync à utiliser ou non</param>
    /// <returns>XML d'entrée d'origine</returns>
    public string GetOriginFileIn(Guid sdhId, bool tryUseSyncContext)
    {
        // Built before the query, so the method returns an empty string when no row or node is
        // read.
        var res = new StringBuilder();

        using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(Connection)))
        {
            var commandText = @"  SELECT SDH.OriginFileIn
                                FROM PV.SyncDeviceHistory SDH
                                WHERE SDH.Id = @Id
                                AND SDH.DomainId = @DomainId;";

            using (var command = Connection.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(tryUseSyncContext));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdhId));

                // Same XML streaming as GetXMLIn, applied to OriginFileIn.
                using (var reader = command.ExecuteXmlReader())
                {
                    if (reader.Read())
                        while (reader.ReadState != ReadState.EndOfFile)
                            res.Append(reader.ReadOuterXml());
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res.ToString();
    }

    /// <summary>
    ///     Récupère le PCFormat à partir d'un Id de SDH
    /// </summary>
    /// <param name="sdhId">Id de la SDH</param>
    /// <param name="tryUseSyncContext">ContextSync à utiliser ou non</param>
    /// <returns>XML de sortie</returns>
    public List<string> GetXMLOut(Guid sdhId, bool tryUseSyncContext)
    {
        List<string> res = null;

        using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(Connection)))
        {
            // Casts the stored XML to NVARCHAR(MAX) so each row can be read as a plain string.
            // LineOrder fixes the order of the pieces in the returned list.
            var commandText = @"  SELECT CAST(SDHPCFC.PCFormatXML AS NVARCHAR(MAX)) AS XMLOut
                                FROM PV.SyncDeviceHistoryPCFormatConcept SDHPCFC
                                WHERE SDHPCFC.DomainId = @DomainId
                                AND SDHPCFC.SyncDeviceHistoryId = @Id
                                ORDER BY SDHPCFC.LineOrder;";

            using (var command = Connection.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(tryUseSyncContext));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdhId));

                using (var reader = command.ExecuteReader())
                {
                    string tempPCFormat = null;
                    res = new List<string>();

                    while (reader.Read())
                    {
                        // One list entry per row, in LineOrder order; the list is empty when the
                        // history has no PCFormat rows.
                        tempPCFormat = SqlQueryService.GetStringFromDataReader(reader, "XMLOut");

                        res.Add(tempPCFormat);
                    }
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }


    /// <summary>
    ///     Renvoi le nombre de packet par concept pour une tâche PV
    /// </summary>
    /// <param name="taskPVInstanceId">Id tâche</param>
    /// <returns>Nombre de packet par concept</returns>
    public List<ConceptPackageCount> GetConceptPackageCount(Guid taskPVInstanceId)
    {
        var res = new List<ConceptPackageCount>();

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Counts JSON packages per concept across the histories of the task instance within
            // the domain. A concept with no packages gets no entry, and a task with none yields an
            // empty list. Packages of several history rows sharing the task instance are counted
            // together.
            var commandText = @"
                    SELECT SDHJ.ConceptName AS ConceptName, Count(1) AS PackageCount 
                    FROM PV.SyncDeviceHistory SDH
                    INNER JOIN PV.SyncDeviceHistoryJson SDHJ ON (SDH.Id = SDHJ.SyncDeviceHistoryId AND SDH.DomainId = SDHJ.DomainId)
                    WHERE SDH.DomainId = @DomainId AND SDH.TaskPVInstanceId = @TaskPVInstanceId
                    GROUP BY SDHJ.ConceptName ; ";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        res.Add(new ConceptPackageCount
                        { ConceptName = SqlQueryService.GetStringFromDataReader(reader, "ConceptName"), Count = SqlQueryService.GetInt32FromDataReader(reader, "PackageCount") });
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Permet d'obtenir les états de synchronisations du device pour une tache pv
    /// </summary>
    /// <param name="taskPVInstanceId">Id tâche</param>
    /// <returns>Etat de synchronisation</returns>
    public string GetSyncHistoryCurrentSyncLabel(Guid taskPVInstanceId)
    {
        // Returned unchanged when no history row exists for the task.
        var res = string.Empty;
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Only the label of the first row read is used when the task instance has several
            // history rows.
            var commandText = @"
SELECT CurrentSyncLabel
FROM PV.SyncDeviceHistory
WHERE DomainId = @DomainId AND TaskPVInstanceId = @TaskPVInstanceId
";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read()) res = SqlQueryService.GetStringFromDataReader(reader, "CurrentSyncLabel");
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Permet d'obtenir les états de synchronisations du device pour une tache pv
    /// </summary>
    /// <param name="taskPVInstanceId">Id tâche</param>
    /// <returns>Etat de synchronisation</returns>
    public Tuple<string, int?> GetSyncHistoryState(Guid taskPVInstanceId)
    {
        // Null means no history row exists for the task. Otherwise the label comes with a nullable
        // percent, which, unlike in ReadSDH, is passed on without mapping -1 to 0.
        Tuple<string, int?> res = null;
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            var commandText = @"
SELECT CurrentSyncLabel, CurrentSyncStatePercent
FROM PV.SyncDeviceHistory
WHERE DomainId = @DomainId AND TaskPVInstanceId = @TaskPVInstanceId ; ";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        res = new Tuple<string, int?>(SqlQueryService.GetStringFromDataReader(reader, "CurrentSyncLabel"),
                            SqlQueryService.GetNullableIntFromDataReader(reader, "CurrentSyncStatePercent"));
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Retourne la liste d'objets pour lesquels des éléments ont été balayés et switchés pour une synchronisation donnée
    /// </summary>
    /// <param name="syncDeviceHistoryId">Id de la synchronisation</param>
    /// <param name="concept">Concept pour lequel on veut récupérer les objets balayés et switchés</param>
    /// <returns>Liste d'objets SynchronisationDeviceSwitchedId</returns>
    public List<SyncDeviceSwitchedId> LoadSyncDeviceSwitchedIds(Guid syncDeviceHistoryId, Concept concept)
    {
        List<SyncDeviceSwitchedId> res = null;

        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Reads the switched/kept id pairs of one history for one concept; the concept enum is
            // stored as its integer value.
            var commandText = @"
SELECT SDSI.Id, SDSI.SyncDeviceHistoryId, SDSI.SwitchedId, SDSI.KeptId, SDSI.ConceptId
FROM PV.SyncDeviceSwitchedIds SDSI
WHERE SDSI.DomainId = @DomainId
AND SDSI.SyncDeviceHistoryId = @SyncDeviceHistoryId
AND SDSI.ConceptId = @ConceptId;
";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                // The enum is cast to int to match ConceptId, and cast back to Concept when each
                // row is read.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)concept));

                using (var reader = command.ExecuteReader())
                {
                    // Empty when no pair matches.
                    res = new List<SyncDeviceSwitchedId>();

                    while (reader.Read())
                    {
                        var kv = new SyncDeviceSwitchedId
                        {
                            Id = reader.GetGuidValue("Id"),
                            SyncDeviceHistoryId = reader.GetGuidValue("SyncDeviceHistoryId"),
                            SwitchedId = reader.GetStringValue("SwitchedId"),
                            KeptId = reader.GetStringValue("KeptId"),
                            Concept = (Concept)reader.GetValue<int>("ConceptId")
                        };
                        res.Add(kv);
                    }
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }

        return res;
    }

    /// <summary>
    ///     Ajoute les paires d'objets pour lesquels des éléments ont été balayés et switchés pour une synchronisation donnée
    /// </summary>
    /// <param name="syncDeviceSwitchedIds">Liste des paires d'identifiant balayés/switchés à ajouter</param>
    public void AddSyncDeviceSwitchedIds(IEnumerable<SyncDeviceSwitchedId> syncDeviceSwitchedIds)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Ids come from the caller rather than from NEWID(), so each SyncDeviceSwitchedId must
            // carry its Id before it is inserted.
            var commandText = @"
INSERT INTO PV.SyncDeviceSwitchedIds (Id, SyncDeviceHistoryId, SwitchedId, KeptId, ConceptId, DomainId)
VALUES (@Id, @SyncDeviceHistoryId, @SwitchedId, @KeptId, @ConceptId, @DomainId);
";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // One command is reused for every pair. Its parameter collection is cleared first
                // because the same names are added again on each pass. Each pair is a separate
                // insert inside the one session, and an empty sequence inserts nothing, though the
                // session is still completed on success.
                foreach (var sdsi in syncDeviceSwitchedIds)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sdsi.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", sdsi.SyncDeviceHistoryId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SwitchedId", sdsi.SwitchedId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@KeptId", sdsi.KeptId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)sdsi.Concept));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    command.ExecuteNonQuery();
                }
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }

    /// <summary>
    ///     Supprime les paires d'objets pour lesquels des éléments ont été balayés et switchés pour des synchronisations
    ///     données
    /// </summary>
    /// <param name="syncDeviceHistoryIds">Liste des identifiants de synchronisation</param>
    public void DeleteSyncDeviceSwitchedIds(HashSet<Guid> syncDeviceHistoryIds)
    {
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connection, BR))
        {
            // Removes every pair of the listed histories in one statement, whatever the concept,
            // within the current domain.
            var commandText = @"
DELETE SDSI
FROM PV.SyncDeviceSwitchedIds SDSI
WHERE SDSI.DomainId = @DomainId AND SDSI.SyncDeviceHistoryId IN (SELECT Id FROM @SyncDeviceHistoryIds) ; ";

            using (var command = scope.CreateSqlCommand(commandText))
            {
                // A HashSet cannot hold duplicate ids, so the table parameter receives each
                // history id once.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds", syncDeviceHistoryIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                command.ExecuteNonQuery();
            }

            if (BR.IsSuccess)
            {
                scope.Complete();
            }
        }
    }
}
