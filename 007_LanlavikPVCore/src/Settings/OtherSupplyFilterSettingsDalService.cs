/*
 * Reads and writes other-supply filter settings, stored as one header row per domain and optional
 * third, plus child rows that list supply kind ids. The load methods rebuild settings objects by
 * walking a left-joined result and grouping consecutive rows by header Id. The save methods make
 * sure a header exists, then replace its child rows by deleting them and inserting the current
 * list again. Each method runs inside a TransactionScope and completes it only when the
 * BusinessResult holds no violations; each routes a SqlException into that BusinessResult through
 * SqlDataExceptionHandler. Header inserts and locks are tagged with the sync concept through
 * SyncSqlQueryService, and the client-level methods also branch on the current sync action.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Each public member overrides the base settings service for one concept. Headers live in
    /// PV.OtherSupplyFilterSettings, keyed by Id and scoped by DomainId and a nullable ThirdId. The
    /// chosen supply kind ids live in PV.OtherSupplyFilterSettings_SupplyKind, whose rows point
    /// back through OtherSupplyFilterSettingsId and repeat the DomainId.
    /// </summary>
    internal class OtherSupplyFilterSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        ///      Gets the sync content-begin tag value of class concept OtherSupplyFilterSettings in Sync Framework.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Handed to UseContextInQuery when a header row is inserted and to
            // LockRecordWithSyncContext when an existing header is locked, so both writes are
            // tagged with this concept.
            get { return SyncConcept.OtherSupplyFilterSettings; }
        }

        /// <summary>
        ///     Load existing settings in database comgal format
        /// </summary>
        /// <param name="level">Concerned level.</param>
        /// <param name="thirdId">Conserned level id.</param>
        /// <param name="domainId">Concerned domain id.</param>
        /// <param name="connect">The telemeca connection.</param>
        /// <param name="businessResult">Filter rules violation rule collection result.</param>
        /// <returns>Settings base.</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Returns one settings object for the domain and level, or null in two cases: no
            // header row matched, or a SqlException was recorded in businessResult. Callers tell
            // the two apart by checking businessResult for violations.
            businessResult = new BusinessResult();
            OtherSupplyFilterSettings settings = null;
            Connect connectLocal = null;
            // Guid.Empty marks that no row has been read yet, so the first row's Id always differs
            // from it and starts a new settings object.
            Guid settingsId = Guid.Empty;

            // The scope option is derived from the caller's connection. The scope is only
            // completed further down, and disposing a scope that was not completed rolls back
            // whatever it enlisted.
            System.Transactions.TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // The outer join keeps headers that have no kind rows: such a header yields one
                // row with a NULL SupplyKindId and so loads with an empty list. The join also
                // requires the kind row's DomainId to match, so kinds stored under another domain
                // are not picked up.
                using (SqlCommand command = connectLocal.CreateSqlCommand(
                    @"SELECT Id,
                                                    SupplyKindId
                                                    FROM PV.OtherSupplyFilterSettings
                                                    LEFT OUTER JOIN PV.OtherSupplyFilterSettings_SupplyKind ON (PV.OtherSupplyFilterSettings.Id = PV.OtherSupplyFilterSettings_SupplyKind.OtherSupplyFilterSettingsId AND PV.OtherSupplyFilterSettings_SupplyKind.DomainId = @DomainId)
			                                    WHERE PV.OtherSupplyFilterSettings.DomainId = @DomainId "
                    ))
                {
                    // Only the Third level with a value narrows the query to that third's header;
                    // every other combination reads the domain-wide header whose ThirdId is NULL.
                    // For example, level Third with a null thirdId, or any other level with a
                    // thirdId, both end in the IS NULL branch.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        command.CommandText += " AND PV.OtherSupplyFilterSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        command.CommandText += " AND PV.OtherSupplyFilterSettings.ThirdId IS NULL;";
                    }
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // @ThirdId is added in both branches; in the IS NULL branch the command text
                    // simply does not reference it.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var currentSettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");

                            // Rows are grouped by comparing each Id with the previous row's Id, so
                            // rows (A,3) and (A,7) give one settings A with kinds [3,7]. If
                            // several headers matched, each change of Id starts a fresh object and
                            // only the last one built is returned.
                            if (currentSettingsId != settingsId)
                            {
                                settings = new OtherSupplyFilterSettings { SettingsId = currentSettingsId };
                                settingsId = settings.SettingsId;
                                settings.OtherSupplyKinds = new List<int>();
                            }

                            // SupplyKindId is NULL when the outer join found no kind row, and such
                            // a row adds nothing to the list.
                            var suppyKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "SupplyKindId");
                            if (suppyKindId.HasValue && settings is not null)
                            {
                                settings.OtherSupplyKinds.Add(suppyKindId.Value);
                            }
                        }
                    }
                }

                // Nothing in the read adds violations, so the scope is completed whenever the
                // query ran. A SqlException skips this line, and the scope then rolls back on
                // disposal.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            catch (SqlException exception)
            {
                var exceptionHandler = new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                exceptionHandler.Analyze(exception, businessResult);
                // Returning from inside the catch still runs the finally block, which releases the
                // local connection and the scope before control leaves.
                return null;
            }
            finally
            {
                // This runs on success and on failure; connectLocal may still be null here if
                // obtaining it threw.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                transactionScope?.Dispose();
            }
            return settings;
        }

        /// <summary>
        ///     Save existing settings in database comgal format
        /// </summary>
        /// <param name="level">Concerned level.</param>
        /// <param name="thirdId">Conserned level id.</param>
        /// <param name="domainId">Concerned domain id.</param>
        /// <param name="settings"></param>
        /// <param name="connect">The telemeca connection.</param>
        /// <param name="businessResult">Filter rules violation rule collection result.</param>
        /// <returns>Settings base.</returns>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Finds or creates the header for the domain and third, then replaces its kind rows
            // with the list in settings by deleting them and inserting them again. Results go only
            // through businessResult. The scope commits when businessResult holds no violations;
            // otherwise every header and kind write rolls back together.
            businessResult = new BusinessResult();

            // A settings object of another type throws InvalidCastException here, before the scope
            // exists; only SqlException is caught below.
            OtherSupplyFilterSettings otherSupplyFilterSettings = (OtherSupplyFilterSettings)settings;
            Connect connectLocal = null;

            System.Transactions.TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                Guid? itemId = null;
                string commandText = @"SELECT PV.OtherSupplyFilterSettings.Id
                                                    FROM PV.OtherSupplyFilterSettings 
                                                    WHERE DomainId = @DomainId ";
                // The header lookup depends on thirdId alone, not on level. A value selects that
                // third's header, and null selects the domain-wide one.
                if (!thirdId.HasValue)
                {
                    commandText += " AND ThirdId IS NULL;";
                }
                else
                {
                    commandText += " AND ThirdId = @ThirdId;";
                }

                using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // A failure of this lookup is recorded in businessResult instead of ending the
                    // method. That leaves itemId null and leads to the insert branch, and the
                    // recorded violation then keeps the scope from being committed.
                    try
                    {
                        using (var dataReader = command.ExecuteReader())
                        {
                            // If more than one header matched, itemId ends as the Id of the last
                            // row read.
                            while (dataReader.Read())
                            {
                                itemId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        var exceptionHandler = new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                        exceptionHandler.Analyze(exception, businessResult);
                    }

                }

                // Insert or lock OtherSupplyFilterSettings
                if (!itemId.HasValue)
                {
                    // A new header takes the SettingsId the settings object already carries, so
                    // the kind rows below are written against that same Id.
                    commandText =
                        @"INSERT INTO PV.OtherSupplyFilterSettings(Id, ThirdId, DomainId)
                                        			VALUES(@Id, @ThirdId, @DomainId);";
                    using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", otherSupplyFilterSettings.SettingsId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        try
                        {
                            // The sync concept context is applied to the command just before it
                            // runs. A SqlException from the insert is recorded, and the kind rows
                            // are still attempted, but the scope is then left uncommitted.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException exception)
                        {
                            var exceptionHandler = new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                            exceptionHandler.Analyze(exception, businessResult);
                        }
                    }
                }
                else
                {
                    // An existing header is not rewritten. The settings take the itemId found
                    // above, so the lock and the kinds below target the stored header.
                    otherSupplyFilterSettings.SettingsId = itemId.Value;
                    // The lock passes the header's Id as a string key, and any problem it reports
                    // goes into the same businessResult that decides the commit.
                    SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.OtherSupplyFilterSettings", new List<TableKeyColumn>
                                                                                                                  {
                                                                                                                    new()
                                                                                                                    {
                                                                                                                      Name = "Id",
                                                                                                                      Value = otherSupplyFilterSettings.SettingsId.ToString()
                                                                                                                    }
                                                                                                                  }, connectLocal, businessResult);
                }
                // Every kind row of the header in this domain is removed first, so the inserts
                // below leave exactly the current list. This delete and those inserts have no try
                // of their own, so a SqlException jumps to the outer catch and nothing is
                // committed.
                commandText = @"DELETE FROM PV.OtherSupplyFilterSettings_SupplyKind
                                            WHERE OtherSupplyFilterSettingsId = @SettingsId
                                            AND PV.OtherSupplyFilterSettings_SupplyKind.DomainId = @DomainId;";
                using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
                {
                    command.Parameters.Clear();
                    // The domain id here is the domainId argument used for the header.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", otherSupplyFilterSettings.SettingsId));
                    command.ExecuteNonQuery();
                }

                // A null or empty list stops after the delete, which leaves the header with no
                // kinds; a later load then shows an empty list.
                if (otherSupplyFilterSettings.OtherSupplyKinds is { Count: > 0 })
                {
                    commandText = @"INSERT INTO PV.OtherSupplyFilterSettings_SupplyKind(SupplyKindId, OtherSupplyFilterSettingsId, DomainId)
                                                VALUES (@SupplyKindId, @SettingsId, @DomainId);";
                    // One command object is reused for all kinds, with its parameters cleared and
                    // added again each time. Each list entry, duplicates included, gets its own
                    // INSERT; for example, kinds [3,7] run two inserts, with @SupplyKindId 3 and
                    // then 7.
                    using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
                    {
                        foreach (var supplyKind in otherSupplyFilterSettings.OtherSupplyKinds)
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", supplyKind));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", otherSupplyFilterSettings.SettingsId));
                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Violations from the lookup, the header insert or the lock all land here, so any
                // one of them discards the whole save.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            catch (SqlException exception)
            {
                var exceptionHandler =
                    new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                exceptionHandler.Analyze(exception, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                transactionScope?.Dispose();
            }
        }

        /// <summary>
        /// Removes the header and kind rows of the given thirds in the current domain. It fills the
        /// caller's businessResult instead of creating a new one, and it issues its commands on
        /// connect directly rather than on a local connection.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Each null argument is refused here, before any database work starts.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // First delete the supply kind settings
            System.Transactions.TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew);

            // The RequiresNew scope makes these two deletes commit or roll back on their own,
            // apart from any transaction the caller already has open.
            try
            {
                // The kind rows are found through the Ids of the matching headers, so this delete
                // has to run while those headers still exist. With the two statements reversed,
                // this subquery would match nothing and the kind rows would stay.
                string commandText = @"DELETE FROM PV.OtherSupplyFilterSettings_SupplyKind
                                            WHERE PV.OtherSupplyFilterSettings_SupplyKind.DomainId = @DomainId
                                            AND PV.OtherSupplyFilterSettings_SupplyKind.OtherSupplyFilterSettingsId IN (SELECT Id
                                                    FROM PV.OtherSupplyFilterSettings 
                                                    WHERE PV.OtherSupplyFilterSettings.DomainId = @DomainId
                                                    AND PV.OtherSupplyFilterSettings.ThirdId IN (Select id FROM @thirdIds)
                                                );";

                using (SqlCommand command = connect.CreateSqlCommand(commandText))
                {
                    command.Parameters.Clear();
                    // The domain comes from CreateDomainIdParameter, which takes no argument,
                    // rather than from a method parameter.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The third ids go in as a table-valued parameter read through its id column.
                    // An empty list matches no header, and domain-wide headers, whose ThirdId is
                    // NULL, never satisfy IN, so both deletes leave them alone.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    command.ExecuteNonQuery();
                }

                commandText =
                    @" DELETE PV.OtherSupplyFilterSettings 
                                  WHERE PV.OtherSupplyFilterSettings.DomainId = @DomainId
                                  AND PV.OtherSupplyFilterSettings.ThirdId IN (Select id FROM @thirdIds);";

                using (SqlCommand command = connect.CreateSqlCommand(commandText))
                {

                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());                    
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    command.ExecuteNonQuery();
                }
                // Because businessResult comes from the caller, any violations it already held
                // before this call also stop the commit, even when both deletes succeeded.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }

            catch (SqlException exception)
            {
                var exceptionHandler =
                    new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                exceptionHandler.Analyze(exception, businessResult);
            }
            finally
            {
                transactionScope?.Dispose();
            }

        }

        /// <summary>
        ///	Populate specific settings with every concerned level data
        /// </summary>
        /// <param name="filterBase">Filter.</param>
        /// <param name="thirdId">Conserned level IDthird parameter</param>
        /// <param name="connect">Telemeca connection.</param>
        /// <param name="businessResult">Import rules violation rule collection result.</param>
        /// <returns>Collection of settings base.</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // Returns the domain-wide header plus, when thirdId is given, that third's header,
            // each with its kinds and ThirdId. Null comes back when a SqlException was recorded.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.OtherSupplyFilterSettings);
            businessResult = new BusinessResult();

            SettingsBaseCollection settingsCollection = new SettingsBaseCollection();
            OtherSupplyFilterSettings settings = null;
            Connect connectLocal = null;
            Guid settingsId = Guid.Empty;

            // The domain comes from the ambient service context, not from an argument.
            var domainId = ServiceContext.Current.DomainId;

            var syncAction = SyncSqlQueryService.GetSyncAction();

            System.Transactions.TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // The text carries @SELECT, @FROM and @WHERE markers and is passed through
                // CompleteQuery, with the table name and key column, before it runs. Here the join
                // matches kinds on the header's own DomainId.
                String query =
                    @"@SELECT
                                                            PV.OtherSupplyFilterSettings.Id,
                                                            PV.OtherSupplyFilterSettings_SupplyKind.SupplyKindId,
                                                            PV.OtherSupplyFilterSettings.ThirdId
                                                       @FROM
                                                            PV.OtherSupplyFilterSettings
                                                            LEFT OUTER JOIN PV.OtherSupplyFilterSettings_SupplyKind ON (PV.OtherSupplyFilterSettings.Id = PV.OtherSupplyFilterSettings_SupplyKind.OtherSupplyFilterSettingsId AND PV.OtherSupplyFilterSettings_SupplyKind.DomainId = PV.OtherSupplyFilterSettings.DomainId)
			                                       @WHERE
                                                            PV.OtherSupplyFilterSettings.DomainId = @DomainId
                                                            AND
                                                            (PV.OtherSupplyFilterSettings.ThirdId = @ThirdId
                                                            OR
                                                            PV.OtherSupplyFilterSettings.ThirdId IS NULL) ; ";

                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // Both null and Guid.Empty send a NULL @ThirdId. Under SQL null comparison,
                    // ThirdId = NULL is never true, so only the domain-wide header matches. With a
                    // real third T, rows with ThirdId T and rows with a NULL ThirdId both come
                    // back.
                    if (thirdId is { } && thirdId != Guid.Empty)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                    }

                    // The matching last entity id in the current sync context is reset to the
                    // empty Guid text only at this concept's filter level and only for the Add or
                    // Update sync action; other actions leave it unchanged.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.OtherSupplyFilterSettings)
                    {
                        if (syncAction == SyncAction.Add)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }
                        if (syncAction == SyncAction.Update)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                    }

                    SqlQueryService.CompleteQuery(command, "PV.OtherSupplyFilterSettings", "Id");

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var currentSettingsId = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");

                            // Grouping works as in LoadDataBaseSettings, by comparing each row's
                            // Id with the previous row's Id.
                            if (currentSettingsId != settingsId)
                            {
                                settings = new OtherSupplyFilterSettings { SettingsId = currentSettingsId };
                                settingsId = settings.SettingsId;
                                settings.OtherSupplyKinds = new List<int>();
                            }

                            var supplyKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "SupplyKindId");
                            // settings is set by this point, because the first row's Id always
                            // differs from the initial Guid.Empty.
                            if (supplyKindId.HasValue)
                            {
                                settings.OtherSupplyKinds.Add(supplyKindId.Value);
                            }
                            var loadedThirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");

                            // A NULL or empty ThirdId leaves the property as it is, so a
                            // domain-wide header keeps its default ThirdId.
                            if (loadedThirdId is { } && loadedThirdId != Guid.Empty)
                            {
                                settings.ThirdId = loadedThirdId.Value;
                            }

                            // Each object is added once, on its first row. Later rows of the same
                            // header find it and only grow its kind list, which the collection
                            // already refers to. For example, rows (A,3,NULL), (A,7,NULL), (B,5,T)
                            // give A with [3,7] and B with [5] and ThirdId T.
                            if (settingsCollection.Find(item => item.SettingsId == settings.SettingsId && (item as OtherSupplyFilterSettings).ThirdId == settings.ThirdId) is null)
                                settingsCollection.Add(settings);
                        }
                    }
                }

                // No step adds violations on success, so the scope is completed whenever the query
                // ran.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            catch (SqlException exception)
            {
                var exceptionHandler = new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                exceptionHandler.Analyze(exception, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                transactionScope?.Dispose();
            }
            return settingsCollection;
        }

        /// <summary>
        ///	Saves filter settings data in database.
        /// </summary>
        /// <param name="settingsBases">Filter settings collection to save.</param>
        /// <param name="connect">Telemeca connection.</param>
        /// <param name="businessResult">Import rules violation rule collection result.</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // Writes every settings object in the collection under one scope. A header row is
            // inserted only during an Add sync action, and under every action the object's kind
            // rows are replaced.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();

            string query;
            SqlCommand command;

            Connect connectLocal = null;

            var syncAction = SyncSqlQueryService.GetSyncAction();

            System.Transactions.TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // The collection is walked as a List<SettingsBase>, and each element is cast to
                // OtherSupplyFilterSettings. An element of another type throws
                // InvalidCastException, which the SqlException handler does not catch. Null
                // entries are skipped.
                foreach (OtherSupplyFilterSettings settings in settingsBases as List<SettingsBase>)
                {
                    if (settings is null)
                    {
                        continue;
                    }

                    // This condition holds only when the sync action is Add. Under Update or any
                    // other action, no header is inserted and only the kinds are rewritten.
                    if (syncAction != SyncAction.Update && syncAction == SyncAction.Add)
                    {
                        try
                        {
                            query =
                                @"INSERT INTO PV.OtherSupplyFilterSettings(
                                        Id,
                                        ThirdId,
                                        DomainId)
        			                       VALUES(
                                        @Id,
                                        @ThirdId,
                                        @DomainId);";

                            using (command = connectLocal.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();
                                // The domain comes from CreateDomainIdParameter, not from the
                                // settings object.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                                // An empty ThirdId is stored as NULL, which marks the domain-wide
                                // header that the loads above read as the domain level.
                                if (settings.ThirdId != Guid.Empty)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                }
                                else
                                {
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                }
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException exception)
                        {
                            // A failed header insert is recorded, and the loop goes on to the
                            // kinds of the same settings and then to the next settings. The
                            // recorded violation later blocks the commit of the whole collection.
                            var exceptionHandler =
                                new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                            exceptionHandler.Analyze(exception, businessResult);
                        }
                    }

                    // Kinds are replaced for every settings object, whether or not a header was
                    // inserted for it in this call.
                    query = @"DELETE FROM PV.OtherSupplyFilterSettings_SupplyKind
                                                        WHERE
                                                            OtherSupplyFilterSettingsId = @SettingsId
                                                            AND
                                                            PV.OtherSupplyFilterSettings_SupplyKind.DomainId = @DomainId ; ";
                    // The command variable is shared by all statements, and each using block
                    // disposes the command it was given.
                    using (command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));
                        command.ExecuteNonQuery();
                    }

                    // A null or empty list leaves this header with no kind rows after the delete.
                    if (settings.OtherSupplyKinds is { Count: > 0 })
                    {
                        query = @"INSERT INTO PV.OtherSupplyFilterSettings_SupplyKind(
                                                                SupplyKindId,
                                                                OtherSupplyFilterSettingsId,
                                                                DomainId)
                                                        VALUES (
                                                                @SupplyKindId,
                                                                @SettingsId,
                                                                @DomainId);";
                        // Each kind gets its own INSERT on one reused command, with the parameters
                        // cleared every time.
                        using (command = connectLocal.CreateSqlCommand(query))
                        {
                            foreach (var supplyKind in settings.OtherSupplyKinds)
                            {

                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", supplyKind));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));

                                command.ExecuteNonQuery();
                            }
                        }

                    }
                }
                // A single violation anywhere in the loop discards every write for the whole
                // collection, because all of them share this one scope.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }

            }
            catch (SqlException exception)
            {
                // A SqlException from a kind delete or insert lands here and stops the loop, so
                // later settings are not written and the scope is not completed.
                var exceptionHandler = new SqlDataExceptionHandler<OtherSupplyFilterSettings>();
                exceptionHandler.Analyze(exception, businessResult);
            }
            finally
            {
                // The local connection and the scope are released whether the loop finished or
                // stopped early.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                transactionScope?.Dispose();
            }
        }
    }
}
