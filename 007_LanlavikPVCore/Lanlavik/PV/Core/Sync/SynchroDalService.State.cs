using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// The state kept around the synchronisations, in tables named here after PV.ConceptLastSyncVersions:
    /// the availability of each kind of synchronisation (PV.SynchroAvailability: DomainId, TaskPVKindCode, IsEnabled),
    /// the execution states of the organisms' synchronisation (PV.SyncExecutionInfo: Id, DomainId, SyncStateId,
    /// CreationDate), the per-concept thresholds (PV.SyncThresholdParameter: DomainId, ConceptId, Threshold), the tables
    /// each concept reads (PV.SyncConceptLinkedTable: ConceptId, TableName, described by PV_System.TableDescription), the
    /// right link levels of each concept (PV.SyncConceptRightLinkLevel: ConceptId, RightsLinkLevelId) and the history
    /// of the change tracking sizes (PV.ChangeTrackingHistory); the farm merge in progress is a database extended
    /// property (IsMergingManaged), as the upgrade's IsUpgraded is.
    /// </summary>
    public partial class SynchroDalService
    {
        private const string IsMergingManagedPropertyName = "IsMergingManaged";

        /// <summary>Days between two records of the change tracking history (chosen: one a day).</summary>
        private const int ChangeTrackingHistoryPeriodInDays = 1;

        #region Availabilities

        /// <summary>The availability of each kind of synchronisation kept; with addMissingOrganismSynchronization, the
        /// organisms' synchronisation (AgroServer) is given as unavailable when no row holds it any more.</summary>
        public static BusinessResult<Dictionary<TaskPVKind, bool>> LoadSynchroAvailabilities(bool addMissingOrganismSynchronization)
        {
            BusinessResult<Dictionary<TaskPVKind, bool>> result = new BusinessResult<Dictionary<TaskPVKind, bool>>();
            List<KeyValuePair<string, bool>> rows = SqlQueryService.ExecuteReader(
                "SELECT TaskPVKindCode, IsEnabled FROM PV.SynchroAvailability WHERE DomainId = @DomainId;",
                reader => new KeyValuePair<string, bool>(reader.GetStringValue("TaskPVKindCode"), reader.GetValue<bool>("IsEnabled")),
                null, result, SqlQueryService.CreateDomainIdParameter());
            if (result.IsSuccess)
            {
                result.Value = new Dictionary<TaskPVKind, bool>();
                foreach (KeyValuePair<string, bool> row in rows)
                {
                    result.Value[EnumHelper.GetValueOfEnum<TaskPVKind>(row.Key)] = row.Value;
                }
                if (addMissingOrganismSynchronization && !result.Value.ContainsKey(TaskPVKind.AgroServer))
                {
                    result.Value.Add(TaskPVKind.AgroServer, false);
                }
            }
            return result;
        }

        /// <summary>False when the kind of synchronisation has no availability kept or is kept as disabled.</summary>
        public static BusinessResult<bool> IsSynchroAvailable(TaskPVKind kind)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            List<bool> values = SqlQueryService.ExecuteReader<bool>(
                "SELECT IsEnabled FROM PV.SynchroAvailability WHERE DomainId = @DomainId AND TaskPVKindCode = @TaskPVKindCode;",
                "IsEnabled", null, result,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateStringParameter("@TaskPVKindCode", kind.GetDataValue()));
            result.Value = result.IsSuccess && values.Count > 0 && values[0];
            return result;
        }

        /// <summary>Keeps the availability of a kind of synchronisation (adds its row when there is none).</summary>
        public static BusinessResult UpdateSynchroAvailability(TaskPVKind kind, bool isEnabled)
        {
            BusinessResult result = new BusinessResult();
            SqlQueryService.ExecuteNonQuery(@"UPDATE PV.SynchroAvailability SET IsEnabled = @IsEnabled
WHERE DomainId = @DomainId AND TaskPVKindCode = @TaskPVKindCode;
IF @@ROWCOUNT = 0
    INSERT INTO PV.SynchroAvailability (DomainId, TaskPVKindCode, IsEnabled) VALUES (@DomainId, @TaskPVKindCode, @IsEnabled);",
                null, result,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateStringParameter("@TaskPVKindCode", kind.GetDataValue()),
                SqlQueryService.CreateBoolParameter("@IsEnabled", isEnabled));
            return result;
        }

        #endregion

        #region Execution states

        /// <summary>True when the newest execution state of the organisms' synchronisation is a block after a technical error.</summary>
        public static bool IsSyncOrgaBlockedDueToTechnicalError(ConnectBase connect, BusinessResult result)
        {
            List<int> states = SqlQueryService.ExecuteReader<int>(
                "SELECT TOP 1 SyncStateId FROM PV.SyncExecutionInfo WHERE DomainId = @DomainId ORDER BY CreationDate DESC;",
                "SyncStateId", connect, result, SqlQueryService.CreateDomainIdParameter());
            return result.IsSuccess && states.Count > 0 && states[0] == (int)SyncState.BlockedDueToTechnicalError;
        }

        /// <summary>Adds an execution state of the organisms' synchronisation (it becomes the current one).</summary>
        public static void SyncExecutionInfoAdd(SyncState state, ConnectBase connect, BusinessResult result)
        {
            SqlQueryService.ExecuteNonQuery(@"INSERT INTO PV.SyncExecutionInfo (Id, DomainId, SyncStateId, CreationDate)
VALUES (@Id, @DomainId, @SyncStateId, GETUTCDATE());",
                connect, result,
                SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()),
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateIntParameter("@SyncStateId", (int)state));
        }

        #endregion

        #region Farm merge in progress

        /// <summary>Marks a farm merge in progress: the property holds whether the merge is managed (done) yet.</summary>
        public static BusinessResult AddIsMergingManagedProperty(bool isManaged)
        {
            BusinessResult result = new BusinessResult();
            SqlQueryService.ExecuteNonQuery(@"IF EXISTS (SELECT name FROM fn_listextendedproperty(@Name, NULL, NULL, NULL, NULL, NULL, NULL))
    EXEC sys.sp_updateextendedproperty @name = @Name, @value = @Value;
ELSE
    EXEC sys.sp_addextendedproperty @name = @Name, @value = @Value;",
                null, result,
                SqlQueryService.CreateStringParameter("@Name", IsMergingManagedPropertyName),
                SqlQueryService.CreateStringParameter("@Value", isManaged ? "1" : "0"));
            return result;
        }

        /// <summary>Removes the mark of a farm merge (nothing when there is none).</summary>
        public static BusinessResult DeleteIsMergingManagedProperty()
        {
            BusinessResult result = new BusinessResult();
            SqlQueryService.ExecuteNonQuery(@"IF EXISTS (SELECT name FROM fn_listextendedproperty(@Name, NULL, NULL, NULL, NULL, NULL, NULL))
    EXEC sys.sp_dropextendedproperty @name = @Name;",
                null, result,
                SqlQueryService.CreateStringParameter("@Name", IsMergingManagedPropertyName));
            return result;
        }

        /// <summary>True while a farm merge is in progress: its mark stands and the merge is not managed yet.</summary>
        public static BusinessResult<bool> GetIsMergingManagedPropertyValue()
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            List<string> values = SqlQueryService.ExecuteReader<string>(
                "SELECT CAST(value AS NVARCHAR(10)) AS value FROM fn_listextendedproperty(@Name, NULL, NULL, NULL, NULL, NULL, NULL);",
                "value", null, result,
                SqlQueryService.CreateStringParameter("@Name", IsMergingManagedPropertyName));
            result.Value = result.IsSuccess && values.Count > 0 && values[0] != "1";
            return result;
        }

        /// <summary>True when farms not held locally were added by a farm merge made after the given server version.</summary>
        public static BusinessResult<bool> HasAddedFarmsByMerge(List<Guid> localFarmIds, int lastServerSyncVersion)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            List<int> counts = SqlQueryService.ExecuteReader<int>(@"SELECT COUNT(*) AS AddedFarms
FROM CHANGETABLE(CHANGES PV.MergeFarmGroupHistory, @LastServerSyncVersion) CT
INNER JOIN PV.MergeFarmGroupHistory MFGH ON (CT.Id = MFGH.Id)
INNER JOIN PV.Farm F ON (F.FarmGroupId = MFGH.DestinationFarmGroupId AND F.DomainId = MFGH.DomainId)
WHERE MFGH.DomainId = @DomainId
    AND CT.SYS_CHANGE_OPERATION = @SyncAction
    AND F.Id NOT IN (SELECT id FROM @LocalFarmIds);",
                "AddedFarms", null, result,
                SqlQueryService.CreateLongParameter("@LastServerSyncVersion", lastServerSyncVersion),
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateStringParameter("@SyncAction", EnumHelper.GetDataValue(SyncAction.Create), false),
                SqlQueryService.CreateGuidTableParameter("@LocalFarmIds", localFarmIds ?? new List<Guid>()));
            result.Value = result.IsSuccess && counts.Count > 0 && counts[0] > 0;
            return result;
        }

        #endregion

        #region Thresholds

        /// <summary>The count of unsynchronised rows each concept allows.</summary>
        public static BusinessResult<SyncThresholdParameterCollection> LoadSyncThresholdParameters(ConnectBase connect)
        {
            BusinessResult<SyncThresholdParameterCollection> result = new BusinessResult<SyncThresholdParameterCollection>();
            List<SyncThresholdParameter> parameters = SqlQueryService.ExecuteReader(
                "SELECT ConceptId, Threshold FROM PV.SyncThresholdParameter WHERE DomainId = @DomainId;",
                reader => new SyncThresholdParameter
                {
                    Concept = (SyncConcept)reader.GetValue<int>("ConceptId"),
                    Threshold = reader.GetValue<int>("Threshold")
                },
                connect, result, SqlQueryService.CreateDomainIdParameter());
            if (result.IsSuccess)
            {
                result.Value = new SyncThresholdParameterCollection();
                result.Value.AddRange(parameters);
            }
            return result;
        }

        #endregion

        #region Tables and rights of the concepts

        /// <summary>The tables each concept reads, described (columns, change tracking); null: every concept's.</summary>
        public static BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> GetSyncConceptLinkedTable(List<SyncConcept> syncConcepts)
        {
            BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> result = new BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                string query = "SELECT ConceptId, TableName FROM PV.SyncConceptLinkedTable";
                List<SqlParameter> parameters = new List<SqlParameter>();
                if (syncConcepts != null)
                {
                    query += " WHERE ConceptId IN (SELECT id FROM @ConceptIds)";
                    parameters.Add(SqlQueryService.CreateIntTableParameter("@ConceptIds", syncConcepts.Select(concept => (int)concept)));
                }
                query += " ORDER BY ConceptId, TableName;";
                List<KeyValuePair<SyncConcept, string>> links = SqlQueryService.ExecuteReader(query,
                    reader => new KeyValuePair<SyncConcept, string>((SyncConcept)reader.GetValue<int>("ConceptId"), reader.GetStringValue("TableName")),
                    session.Connection, result, parameters);

                if (result.IsSuccess)
                {
                    result.Value = new Dictionary<SyncConcept, TableDescriptionCollection>();
                    List<string> tableNames = links.Select(link => link.Value).Distinct().ToList();
                    if (tableNames.Count > 0)
                    {
                        BusinessResult<TableDescriptionCollection> descriptions = DatabaseDalService.GetAllTableDescriptions(tableNames, session.Connection);
                        result.Merge(descriptions);
                        if (result.IsSuccess)
                        {
                            foreach (KeyValuePair<SyncConcept, string> link in links)
                            {
                                TableDescription description = descriptions.Value.FirstOrDefault(item => item.Name == link.Value);
                                if (description == null)
                                {
                                    continue;
                                }
                                if (!result.Value.TryGetValue(link.Key, out TableDescriptionCollection tables))
                                {
                                    tables = new TableDescriptionCollection();
                                    result.Value.Add(link.Key, tables);
                                }
                                tables.Add(description);
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>The right link levels of each concept asked.</summary>
        public Dictionary<SyncConcept, List<RightLinkLevel>> LoadSyncConceptsRightLinkLevel(IEnumerable<int> syncConceptIds, BusinessResult result)
        {
            ParameterHelper.CheckNullParameter(syncConceptIds, "syncConceptIds");
            List<KeyValuePair<SyncConcept, RightLinkLevel>> rows = SqlQueryService.ExecuteReader(@"SELECT ConceptId, RightsLinkLevelId
FROM PV.SyncConceptRightLinkLevel
WHERE ConceptId IN (SELECT id FROM @ConceptIds)
ORDER BY ConceptId, RightsLinkLevelId;",
                reader => new KeyValuePair<SyncConcept, RightLinkLevel>((SyncConcept)reader.GetValue<int>("ConceptId"), (RightLinkLevel)reader.GetValue<int>("RightsLinkLevelId")),
                null, result, SqlQueryService.CreateIntTableParameter("@ConceptIds", syncConceptIds));
            Dictionary<SyncConcept, List<RightLinkLevel>> levels = new Dictionary<SyncConcept, List<RightLinkLevel>>();
            foreach (int conceptId in syncConceptIds.Distinct())
            {
                levels[(SyncConcept)conceptId] = new List<RightLinkLevel>();
            }
            foreach (KeyValuePair<SyncConcept, RightLinkLevel> row in rows)
            {
                levels[row.Key].Add(row.Value);
            }
            return levels;
        }

        /// <summary>
        /// By task of the synchronisation, whether the change tracking of its concept's tables still holds every change
        /// since the version the task synchronised (the client's or the server's): true when every kept version is a full
        /// reload (0) or is at least the minimum valid version of each change-tracked table.
        /// </summary>
        public static Dictionary<Guid, bool> GetChangeTrackingTablesState(Synchronization synchronization, bool getClientTablesState, BusinessResult result)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");
            Dictionary<Guid, bool> states = new Dictionary<Guid, bool>();
            BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> tablesResult = GetSyncConceptLinkedTable(synchronization.Tasks.Select(task => task.Concept).Distinct().ToList());
            result.Merge(tablesResult);
            if (!result.IsSuccess)
            {
                return states;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                Dictionary<string, long> minValidVersions = new Dictionary<string, long>();
                foreach (SyncTask task in synchronization.Tasks)
                {
                    HashSet<SyncVersions> versions = LoadSyncVersions(synchronization.SyncServerId, SyncHelper.GetSyncDomainId(synchronization, task), task.Concept, session.Connection, result);
                    bool isValid = true;
                    if (tablesResult.Value.TryGetValue(task.Concept, out TableDescriptionCollection tables))
                    {
                        foreach (TableDescription table in tables.Where(item => item.IsChangeTrackingActivated))
                        {
                            if (!minValidVersions.TryGetValue(table.Name, out long minValidVersion))
                            {
                                minValidVersion = DatabaseDalService.GetCTMinValidVersion(table.Name, session.Connection, result);
                                minValidVersions[table.Name] = minValidVersion;
                            }
                            isValid &= versions.All(item =>
                            {
                                long version = getClientTablesState ? item.LastClientSyncVersion : item.LastServerSyncVersion;
                                return version == 0 || version >= minValidVersion;
                            });
                        }
                    }
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                    states[task.Id] = isValid;
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return states;
        }

        #endregion

        #region Concepts' last versions of new farm groups

        /// <summary>
        /// The versions the given farm groups lack: for each concept the server already keeps for the synchronisations of
        /// the task kind, the farm groups with no row of it yet, to start from version 0 (a full load).
        /// </summary>
        public static BusinessResult<List<SyncVersion>> CheckConceptLastSyncVersions(Guid syncServerId, IEnumerable<Guid> farmGroupIds, string syncKindCode)
        {
            BusinessResult<List<SyncVersion>> result = new BusinessResult<List<SyncVersion>>();
            List<KeyValuePair<SyncConcept, Guid>> missing = SqlQueryService.ExecuteReader(@"SELECT DISTINCT CLSV.ConceptId, FG.id AS FarmGroupId
FROM PV.ConceptLastSyncVersions CLSV" + TaskKindJoin + @"
CROSS JOIN @FarmGroupIds FG
WHERE CLSV.SyncServerId = @SyncServerId AND CLSV.DomainId = @DomainId AND T.TaskPVKindCode = @TaskPVKindCode
    AND NOT EXISTS (SELECT 1 FROM PV.ConceptLastSyncVersions E
                    WHERE E.SyncServerId = CLSV.SyncServerId AND E.DomainId = CLSV.DomainId AND E.ConceptId = CLSV.ConceptId AND E.FarmGroupId = FG.id);",
                reader => new KeyValuePair<SyncConcept, Guid>((SyncConcept)reader.GetValue<int>("ConceptId"), reader.GetGuidValue("FarmGroupId")),
                null, result,
                SqlQueryService.CreateGuidParameter("@SyncServerId", syncServerId),
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateStringParameter("@TaskPVKindCode", syncKindCode),
                SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds ?? Enumerable.Empty<Guid>()));
            if (result.IsSuccess)
            {
                result.Value = missing.GroupBy(item => item.Key).Select(group => new SyncVersion
                {
                    Concept = group.Key,
                    Version = 0,
                    EndVersion = 0,
                    FarmGroupIds = group.Select(item => (Guid?)item.Value).ToList()
                }).ToList();
            }
            return result;
        }

        /// <summary>Adds, for the server, a row per concept and farm group of the versions given.</summary>
        public static BusinessResult AddConceptLastSyncVersions(List<SyncVersion> syncVersions, Guid syncServerId)
        {
            BusinessResult result = new BusinessResult();
            if (syncVersions == null || syncVersions.Count == 0)
            {
                return result;
            }
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                foreach (SyncVersion syncVersion in syncVersions)
                {
                    List<SyncVersions> rows = (syncVersion.FarmGroupIds ?? new List<Guid?>()).Select(farmGroupId => new SyncVersions
                    {
                        FarmGroupId = farmGroupId,
                        LastClientSyncVersion = syncVersion.Version,
                        EndClientSyncVersion = syncVersion.EndVersion,
                        LastServerSyncVersion = syncVersion.Version,
                        EndServerSyncVersion = syncVersion.EndVersion
                    }).ToList();
                    result.Merge(AddSynchronizationVersions(syncServerId, syncVersion.Concept, rows, session.Connection));
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        #endregion

        #region Change tracking history

        /// <summary>
        /// Records the sizes of the change-tracked tables and of their change tracking when the last record is older
        /// than the period (one day); the rows recorded, none when the period has not gone by.
        /// </summary>
        public static BusinessResult<List<ChangeTrackingInfo>> UpdatePeriodicallyChangeTrackingHistory()
        {
            BusinessResult<List<ChangeTrackingInfo>> result = new BusinessResult<List<ChangeTrackingInfo>> { Value = new List<ChangeTrackingInfo>() };
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                List<int> recent = SqlQueryService.ExecuteReader<int>(
                    "SELECT COUNT(*) AS Recent FROM PV.ChangeTrackingHistory WHERE CreationDate > DATEADD(day, -@PeriodInDays, GETUTCDATE());",
                    "Recent", session.Connection, result,
                    SqlQueryService.CreateIntParameter("@PeriodInDays", ChangeTrackingHistoryPeriodInDays));

                if (result.IsSuccess && recent.Count > 0 && recent[0] == 0)
                {
                    result.Value = SqlQueryService.ExecuteReader(@"SELECT SCHEMA_NAME(T.schema_id) + '.' + T.name AS TableName,
    ISNULL((SELECT SUM(P.rows) FROM sys.partitions P WHERE P.object_id = T.object_id AND P.index_id IN (0, 1)), 0) AS TableRows,
    ISNULL((SELECT SUM(A.total_pages) * 8 / 1024.0 FROM sys.partitions P
            INNER JOIN sys.allocation_units A ON A.container_id = P.partition_id
            WHERE P.object_id = T.object_id), 0) AS TableMBSize,
    ISNULL((SELECT SUM(P.rows) FROM sys.internal_tables IT
            INNER JOIN sys.partitions P ON P.object_id = IT.object_id AND P.index_id IN (0, 1)
            WHERE IT.parent_object_id = T.object_id AND IT.internal_type_desc = 'CHANGE_TRACKING'), 0) AS ChangeTrackingRows,
    ISNULL((SELECT SUM(A.total_pages) * 8 / 1024.0 FROM sys.internal_tables IT
            INNER JOIN sys.partitions P ON P.object_id = IT.object_id
            INNER JOIN sys.allocation_units A ON A.container_id = P.partition_id
            WHERE IT.parent_object_id = T.object_id AND IT.internal_type_desc = 'CHANGE_TRACKING'), 0) AS ChangeTrackingMBSize
FROM sys.change_tracking_tables CTT
INNER JOIN sys.tables T ON T.object_id = CTT.object_id
ORDER BY TableName;",
                        reader => new ChangeTrackingInfo
                        {
                            TableName = reader.GetStringValue("TableName"),
                            TableRows = reader.GetValue<long>("TableRows"),
                            TableMBSize = reader.GetValue<decimal>("TableMBSize"),
                            ChangeTrackingRows = reader.GetValue<long>("ChangeTrackingRows"),
                            ChangeTrackingMBSize = reader.GetValue<decimal>("ChangeTrackingMBSize")
                        },
                        session.Connection, result);

                    foreach (ChangeTrackingInfo info in result.Value)
                    {
                        if (!result.IsSuccess)
                        {
                            break;
                        }
                        SqlQueryService.ExecuteNonQuery(@"INSERT INTO PV.ChangeTrackingHistory
    (Id, TableName, TableRows, TableMBSize, ChangeTrackingRows, ChangeTrackingMBSize, CreationDate)
VALUES (@Id, @TableName, @TableRows, @TableMBSize, @ChangeTrackingRows, @ChangeTrackingMBSize, GETUTCDATE());",
                            session.Connection, result,
                            SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()),
                            SqlQueryService.CreateStringParameter("@TableName", info.TableName),
                            SqlQueryService.CreateLongParameter("@TableRows", info.TableRows),
                            SqlQueryService.CreateDecimalParameter("@TableMBSize", info.TableMBSize),
                            SqlQueryService.CreateLongParameter("@ChangeTrackingRows", info.ChangeTrackingRows),
                            SqlQueryService.CreateDecimalParameter("@ChangeTrackingMBSize", info.ChangeTrackingMBSize));
                    }
                }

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
