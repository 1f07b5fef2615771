/*
 * Reads and writes equipment report printing settings in the PV.EquipmentReportPrintingSettings
 * table with raw SQL, with each row keyed by domain, an optional third and a document. The
 * LoadSettings and SaveSettings overloads store the document id in an instance field and then call
 * the base class. The database load and save overrides read that field to scope their queries. A
 * single save tries an UPDATE and falls back to an INSERT when no row changed. The client-level
 * methods load all rows for a domain and a third, including rows with no third, and write batches
 * as either updates or inserts depending on the current synchronization action. Each database
 * method opens a local connection inside a TransactionScope, records SqlExceptions in the business
 * result, and completes the scope only when that result has no violations.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Transactions;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Service database for the settings for EquipmentReportPrintingSettings
    /// </summary>
    public class EquipmentReportPrintingSettingsDalService : SettingsBaseDalService
    {
        #region Constants and fields

        /// <summary>
        /// Synchronization concept corresponding to this service
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                // This concept is passed to SyncSqlQueryService.UseContextInQuery for every update
                // and insert made in SaveAllClientLevelsSettings.
                return SyncConcept.EquipmentReportPrintingSettings;
            }
        }

        /// <summary>
        /// Document id
        /// </summary>
        private Guid _documentId = Guid.Empty;

        #endregion

        #region Methods

        /// <summary>
        /// Load settings
        /// </summary>
        /// <param name="level">PV context level</param>
        /// <param name="documentId">Document id</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Settings</returns>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // The base LoadSettings call takes no document id, so the id is stored here first.
            // LoadDataBaseSettings and SaveDataBaseSettings read it from this field, and it stays
            // on the instance until the next LoadSettings or SaveSettings call replaces it.
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Save settings
        /// </summary>
        /// <param name="settings">Settings</param>
        /// <param name="level">PV context level</param>
        /// <param name="documentId">Document id</param>
        /// <param name="businessResult">Business result</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // As in LoadSettings, the document id has to be stored before the base call, because
            // the base signature cannot carry it.
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Load settings
        /// </summary>
        /// <param name="level">PV context level</param>
        /// <param name="thirdId">Third id</param>
        /// <param name="domainId">Domain id</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Settings</returns>
        public override Common.Settings.SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Every call starts with a fresh result, so violations from earlier calls never carry
            // over into this load.
            businessResult = new BusinessResult();

            EquipmentReportPrintingSettings settings = null;
            Connect subConnect = null;
            // The scope is created before the try block, so it exists before any connection is
            // opened; the finally block disposes it whether or not it was completed.
            TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

            try
            {
                // A local connection obtained from the caller's Connect is paired with
                // DisposeConnectLocal in the finally block, so it is released on both success and
                // failure.
                subConnect = DalHelper.GetConnectLocal(connect);

                //INIT DE LA REQUETTE RAW SQL QUERY
                string request = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            PageBreak,
                                            StartingDate,
                                            EndingDate
                                    FROM
                                            PV.EquipmentReportPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                // The third filter is used only when the level is ThirdLevel and an id is
                // supplied. In every other case, such as ThirdLevel with a null thirdId, only rows
                // whose ThirdId is NULL match.
                if (level == PVContextLevel.ThirdLevel && thirdId.HasValue)
                {
                    request += @" AND ThirdId = @ThirdId ";
                }
                else
                {
                    request += @" AND ThirdId IS NULL ";
                }

                // Every load is limited to the document stored in _documentId, so a call that
                // skips the LoadSettings overload uses whatever value the field already holds.
                request += @" AND  DocumentId = @DocumentId ";


                using (SqlCommand command = subConnect.CreateSqlCommand(request))
                {
                    // Init commands parameters
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                    // @ThirdId is bound under exactly the same condition that added "ThirdId =
                    // @ThirdId" to the text, so the IS NULL branch gets no unused parameter.
                    if (level == PVContextLevel.ThirdLevel && thirdId.HasValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                    }

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Each row builds a new object that replaces the previous one, so when
                        // several rows match, the last row read is returned. When no row matches,
                        // settings stays null and null is returned.
                        while (reader.Read())
                        {

                            settings = new EquipmentReportPrintingSettings();
                            settings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            // DocumentId is not in the SELECT list, so it is copied from the field
                            // that filtered the query.
                            settings.DocumentId = _documentId;
                            settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId");
                            settings.PageBreak = SqlQueryService.GetSmallIntFromDataReader(reader, "PageBreak");
                            settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate");
                            settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate");

                        }
                    }
                }

                // The scope commits only when the result has no violations. Disposing an
                // uncompleted TransactionScope rolls back its work.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }

                return settings;
            }
            catch (SqlException sqlException)
            {
                // A SqlException from building or running the query is turned into business result
                // entries, and the method returns null instead of throwing. The scope is left
                // uncompleted.
                SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                handler.Analyze(sqlException, businessResult);

                return null;
            }
            finally
            {
                // The local connection is released before the transaction scope is disposed.
                DalHelper.DisposeConnectLocal(subConnect, connect);

                if (ts != null)
                {
                    ts.Dispose();
                }
            }
        }

        /// <summary>
        /// Save settings
        /// </summary>
        /// <param name="level">PV context level</param>
        /// <param name="thirdId">Third id</param>
        /// <param name="domainId">Domain id</param>
        /// <param name="settings">Settings</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The cast runs before the scope and the connection exist. A settings object of
            // another type throws InvalidCastException here, and nothing is opened that would need
            // cleaning up.
            EquipmentReportPrintingSettings equipmentReportPrintingSettings = (EquipmentReportPrintingSettings)settings;
            Connect subConnect = null;
            int nbRowAffected = 0;
            // The update and the possible insert run inside one scope, so they commit or roll back
            // together.
            TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

            try
            {
                subConnect = DalHelper.GetConnectLocal(connect);

                #region Update

                string requestUpdate = @"UPDATE PV.EquipmentReportPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    PageBreak = @PageBreak,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate
                              WHERE DomainId = @DomainId ";

                // Unlike the load, this filter does not consult the level: any thirdId with a
                // value targets that third's row, and a null thirdId targets the row with a NULL
                // ThirdId.
                if (!thirdId.HasValue)
                {
                    requestUpdate += @" AND ThirdId IS NULL ";
                }
                else
                {
                    requestUpdate += @" AND ThirdId = @ThirdId ";
                }

                // The row is matched on the document stored in _documentId by SaveSettings, so the
                // same settings object saved under different documents produces separate rows.
                requestUpdate += @" AND  DocumentId = @DocumentId; ";

                using (SqlCommand command = subConnect.CreateSqlCommand(requestUpdate))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // @ThirdId is bound in both branches; when the IS NULL clause was chosen, the
                    // text does not reference it.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", equipmentReportPrintingSettings.PeriodKindId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PageBreak", equipmentReportPrintingSettings.PageBreak));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", equipmentReportPrintingSettings.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", equipmentReportPrintingSettings.EndingDate));

                    // An update failure is recorded in the result and not rethrown, so
                    // nbRowAffected stays 0 and the insert below is still attempted.
                    try
                    {
                        nbRowAffected = command.ExecuteNonQuery();
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                        handler.Analyze(sqlException, businessResult);
                    }
                }

                #endregion

                #region Insert
                // This is an upsert. For example, when no row exists for domain 5, no third and
                // the current document, the UPDATE affects 0 rows, so a new row is inserted. When
                // a matching row exists, the count is 1 and the insert is skipped.
                if (nbRowAffected == 0)
                {
                    requestUpdate = @"INSERT INTO PV.EquipmentReportPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, PageBreak, StartingDate, EndingDate)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @PageBreak, @StartingDate, @EndingDate);";

                    using (SqlCommand command = subConnect.CreateSqlCommand(requestUpdate))
                    {
                        command.Parameters.Clear();

                        // The new row's primary key comes from the SettingsId already set on the
                        // settings object; this method generates no id.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", equipmentReportPrintingSettings.SettingsId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", equipmentReportPrintingSettings.PeriodKindId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PageBreak", equipmentReportPrintingSettings.PageBreak));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", equipmentReportPrintingSettings.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", equipmentReportPrintingSettings.EndingDate));

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException sqlException)
                        {
                            SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                            // An insert failure, such as a key conflict, is recorded like the
                            // update failure and does not stop the method.
                            handler.Analyze(sqlException, businessResult);
                        }
                    }
                }
                #endregion

                // A violation recorded by either inner handler prevents the commit, so a failed
                // insert also rolls back the update attempt.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                // This catches SqlExceptions raised outside the two inner try blocks, for example
                // while the connection or the commands are being created.
                SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                handler.Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(subConnect, connect);

                if (ts != null)
                {
                    ts.Dispose();
                }
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="thirdIds">Third Ids</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deletion by third ids is handled by the shared base routine, which receives this
            // table's name and this class's exception handler type.
            base.DeleteSettings<EquipmentReportPrintingSettings, SqlDataExceptionHandler<EquipmentReportPrintingSettings>>(thirdIds, "PV.EquipmentReportPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Load all client levels settings
        /// </summary>
        /// <param name="filterBase">Filter base</param>
        /// <param name="thirdId">Synchronization third id</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>All client levels settings</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // The filter is checked first because FilterInfoLevels is read on the next line and
            // again when the query is built.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // The helper receives whether the filter asks for synchronization entries.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.SynchronizationEntries);

            businessResult = new BusinessResult();
            SettingsBaseCollection settingsCollection = new SettingsBaseCollection();
            EquipmentReportPrintingSettings settings = null;
            Connect subConnect = null;
            SqlCommand command = null;
            SqlDataReader reader = null;
            // The domain comes from the current service context, not from a parameter, unlike
            // LoadDataBaseSettings.
            int nDomainId = ServiceContext.Current.DomainId;
            // The synchronization action is read once and then decides which sync context marker
            // is reset below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

            try
            {
                subConnect = DalHelper.GetConnectLocal(connect);

                // The SELECT, FROM and WHERE keywords are written with @ markers, and the command
                // is passed to SqlQueryService.CompleteQuery before it runs. The text that
                // actually executes is whatever that call leaves.
                string requestUpdate = @"@SELECT
                                    PV.EquipmentReportPrintingSettings.Id,
                                    PV.EquipmentReportPrintingSettings.DocumentId,
                                    PV.EquipmentReportPrintingSettings.PeriodKindId,
                                    PV.EquipmentReportPrintingSettings.ThirdId,
                                    PV.EquipmentReportPrintingSettings.PageBreak,
                                    PV.EquipmentReportPrintingSettings.StartingDate,
                                    PV.EquipmentReportPrintingSettings.EndingDate
                                @FROM
                                    PV.EquipmentReportPrintingSettings
                                @WHERE
                                    PV.EquipmentReportPrintingSettings.DomainId = @DomainId
                                    AND
                                    (PV.EquipmentReportPrintingSettings.ThirdId = @ThirdId
                                    OR
                                    PV.EquipmentReportPrintingSettings.ThirdId IS NULL) ; ";

                // The command is assigned to the method-level variable, but the using block still
                // disposes it when the block ends.
                using (command = subConnect.CreateSqlCommand(requestUpdate))
                {
                    // Init commands parameters
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", nDomainId));

                    // A null or empty thirdId falls to the one-argument overload, so no third
                    // value is supplied. Rows with a NULL ThirdId are matched by the IS NULL
                    // alternative in either case.
                    if (thirdId.HasValue && thirdId.Value != Guid.Empty)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                    }

                    // The sync context marker is reset only for synchronization-entry filters.
                    // Only the marker that matches the current action, add or update, is touched.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.SynchronizationEntries)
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

                    // The command is completed with the table name and the key column "Id" after
                    // all parameters and context markers have been set.
                    SqlQueryService.CompleteQuery(command, "PV.EquipmentReportPrintingSettings", "Id");

                    using (reader = command.ExecuteReader())
                    {
                        // Every matching row is added as its own object, including both
                        // third-specific rows and shared rows with no third, so the caller
                        // receives both kinds together.
                        while (reader.Read())
                        {
                            settings = new EquipmentReportPrintingSettings();

                            settings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            settings.DocumentId = SqlQueryService.GetGuidFromDataReader(reader, "DocumentId");
                            settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId");
                            settings.PageBreak = SqlQueryService.GetSmallIntFromDataReader(reader, "PageBreak");
                            settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate");
                            settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate");

                            // The method's thirdId argument is reused for each row's value. This
                            // is harmless because the argument was already bound to the command
                            // before the reader opened.
                            thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");

                            // ThirdId is set only for a row with a real third id; shared rows keep
                            // the object's default value.
                            if (thirdId != null && thirdId.Value != Guid.Empty)
                            {
                                settings.ThirdId = thirdId.Value;
                            }

                            settingsCollection.Add(settings);
                        }
                    }
                }

                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }

                return settingsCollection;
            }
            catch (SqlException sqlException)
            {
                // On a SqlException the method returns null, not an empty collection, so callers
                // must tell a failed load apart from a load that found no rows.
                SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                handler.Analyze(sqlException, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(subConnect, connect);

                if (ts != null)
                {
                    ts.Dispose();
                }
            }
        }

        /// <summary>
        /// Save settings
        /// </summary>
        /// <param name="settingsBases">Settings</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business result</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // A null collection is rejected before the scope or the connection is created.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect subConnect = null;
            SqlCommand command;
            // Only Update and Add do any work. For any other action both branches are skipped, and
            // the scope is still completed with no changes.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

            try
            {
                subConnect = DalHelper.GetConnectLocal(connect);

                if (syncAction == SyncAction.Update)
                {
                    // The foreach casts each element to EquipmentReportPrintingSettings. An
                    // element of another type throws InvalidCastException, which the SqlException
                    // handlers below do not catch, while null elements are skipped.
                    foreach (EquipmentReportPrintingSettings settingValue in settingsBases)
                    {
                        if (settingValue != null)
                        {
                            // Each item has its own try block, so one failing update is recorded
                            // and the loop moves on to the next item. Any recorded violation still
                            // blocks the commit for the whole batch.
                            try
                            {
                                string updateRequest = @"UPDATE PV.EquipmentReportPrintingSettings
                                                              SET
                                                                PeriodKindId = @PeriodKindId,
                                                                DocumentId = @DocumentId,
                                                                PageBreak = @PageBreak,
                                                                StartingDate = @StartingDate,
                                                                EndingDate = @EndingDate
                                                            WHERE
                                                                DomainId = @DomainId 
                                                                AND
                                                                DocumentId = @DocumentId ";

                                // The WHERE clause is built per item: an item with a third id
                                // updates that third's row, and an item with a null or empty third
                                // id updates the shared row.
                                if (!GuidHelper.IsNullOrEmpty(settingValue.ThirdId))
                                {
                                    updateRequest += @" AND PV.EquipmentReportPrintingSettings.ThirdId = @ThirdId ; ";
                                }
                                else
                                {
                                    updateRequest += @" AND PV.EquipmentReportPrintingSettings.ThirdId IS NULL ; ";
                                }

                                using (command = subConnect.CreateSqlCommand(updateRequest))
                                {
                                    command.Parameters.Clear();
                                    // @DomainId comes from the helper instead of a value passed
                                    // in, so all items are written to the same domain.
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // @ThirdId is bound only when the matching clause references
                                    // it.
                                    if (!GuidHelper.IsNullOrEmpty(settingValue.ThirdId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settingValue.ThirdId));
                                    }
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settingValue.DocumentId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settingValue.PeriodKindId));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PageBreak", settingValue.PageBreak));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settingValue.StartingDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settingValue.EndingDate));

                                    // Use context
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    // The affected-row count is ignored, so an item with no
                                    // existing row is not inserted and gets no error in this
                                    // branch.
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                                handler.Analyze(sqlException, businessResult);
                            }
                        }
                    }
                }
                else if (syncAction == SyncAction.Add)
                {
                    foreach (EquipmentReportPrintingSettings settingValue in settingsBases)
                    {
                        if (settingValue != null)
                        {
                            try
                            {
                                // Inserts are used without checking for an existing row; a key
                                // conflict surfaces as a SqlException and is recorded for that
                                // item.
                                string updateRequest = @"INSERT INTO PV.EquipmentReportPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        PeriodKindId,
                                                                        PageBreak,
                                                                        StartingDate,
                                                                        EndingDate)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @PeriodKindId,
                                                                        @PageBreak,
                                                                        @StartingDate,
                                                                        @EndingDate);";

                                using (command = subConnect.CreateSqlCommand(updateRequest))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settingValue.SettingsId));

                                    // A null or empty third id is written through the one-argument
                                    // overload, which supplies no third value for the new row.
                                    if (!GuidHelper.IsNullOrEmpty(settingValue.ThirdId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settingValue.ThirdId));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                                    }

                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settingValue.DocumentId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settingValue.PeriodKindId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PageBreak", settingValue.PageBreak));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settingValue.StartingDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settingValue.EndingDate));

                                    // Use context
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    // Each insert runs in the shared scope, so any later item that
                                    // records a violation rolls back all earlier inserts as well.
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                                handler.Analyze(sqlException, businessResult);
                            }
                        }
                    }
                }

                // The batch commits only when no item recorded a violation, so the whole
                // collection is written or none of it is.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                // This catches SqlExceptions raised outside the per-item try blocks, for example
                // while the connection is being opened.
                SqlDataExceptionHandler<EquipmentReportPrintingSettings> handler = new SqlDataExceptionHandler<EquipmentReportPrintingSettings>();
                handler.Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(subConnect, connect);

                if (ts != null)
                {
                    ts.Dispose();
                }
            }
        }

        #endregion
    }
}
