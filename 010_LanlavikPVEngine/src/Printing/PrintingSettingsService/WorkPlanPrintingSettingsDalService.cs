/*
 * Reads and writes per-document printing settings for work plans in the
 * PV.WorkPlanPrintingSettings table, plus a lookup of an external third's contact details for the
 * printed document. The two public wrappers store a document id in the instance field _documentId
 * and then call the base class; the LoadDataBaseSettings and SaveDataBaseSettings overrides read
 * that field, so the wrapper call has to come first. Each setting row is keyed by domain, document
 * and an optional third, and a null third marks the shared row that applies when no third-specific
 * row is used. The bulk methods move whole collections for synchronisation: one returns the
 * third-specific rows together with the shared ones, and the other applies an incoming collection
 * as updates or as inserts depending on the current sync action. Every database method opens its
 * own DataAccessSession on the passed connection and calls Complete only when the BusinessResult
 * still reports success.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.BusinessFilter;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Settings data access for work plan printing, keyed by the domain, a document id held per
    /// instance and an optional third id.
    /// </summary>
    public class WorkPlanPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Passed to SyncSqlQueryService.UseContextInQuery by both bulk save helpers, so these rows
        /// are labelled with the agenda printing concept in sync queries.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.AgendaPrintingSettings;
            }
        }

        /// <summary>
        /// Holds one document id per instance at a time. It starts as Guid.Empty and is overwritten
        /// by each LoadSettings or SaveSettings wrapper call; the overrides below read whichever
        /// value was set last.
        /// </summary>
        Guid _documentId = System.Guid.Empty;

        /// <summary>
        /// Wrapper method to load the WorkPlance printing settings according to the parameter
        /// </summary>
        /// <param name="level">Parameter is used to provide the level to work on.</param>
        /// <param name="documentId">Parameter is used to provide the DocumentId to work on.</param>
        /// <param name="connect">Connect to the database.</param>
        /// <param name="businessResult">Business result</param>
        /// <returns></returns>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Must be set before the base call, because LoadDataBaseSettings builds its
            // @DocumentId filter from this field and not from a parameter.
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Wrapper method to save the WorkPlance printing settings according to the parameter
        /// </summary>
        /// <param name="settings">Parameter is used to provide base settings.</param>
        /// <param name="level">Parameter is used to provide the level to work on.</param>
        /// <param name="documentId">Parameter is used to provide the DocumentId to work on.</param>
        /// <param name="businessResult">Business result</param>
        /// <returns></returns>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Set before the base call for the same reason: SaveDataBaseSettings passes this field
            // to AddParameters for both its UPDATE and its INSERT.
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }              


        /// <summary>
        /// Loads work planning work provider informations according to the third Id.
        /// </summary>
        /// <param name="thirdId">Parameter to provide the id.</param>
        /// <param name="connect">Parameter to provide the connect object.</param>
        /// <param name="businessResult">Out parameter used to return business result informations.</param>
        /// <returns></returns>
        public static WorkPlanDocumentParameters LoadWorkPlanWorkProviderInfos(Guid thirdId, ConnectBase connect, out BusinessResult businessResult)
        {
            // The result is created before the session so the session can record failures in it,
            // and the caller always receives an instance even when no row matches.
            businessResult = new BusinessResult();

            WorkPlanDocumentParameters retVal = null;

            // The session gets the caller's connection and this BusinessResult. Its success flag
            // decides below whether Complete is called.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session
                = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // INNER JOIN keeps only external thirds that have a matching PV.Third row. The
                // LEFT OUTER JOIN on City still returns the third when CityId has no match, in
                // which case CITY and POSTALCODE come back null.
                string query = @"
                                    SELECT                               
                                    PV.Third.FirstName              AS FIRSTNAME, 
                                    PV.Third.Name                   AS NAME,
                                    PV.Third.Address                AS ADDRESS,
                                    PV.Third.AddressComplement      AS ADDRESSCOMPLEMENT,
                                    PV.Third.Telephone              AS TELEPHONE, 
                                    PV.Third.MobilePhone            AS MOBILEPHONE,
                                    PV.City.Name                    AS CITY,
                                    PV.City.PostalCode              AS POSTALCODE,
                                    PV.ExternalThird.ApprovalNumber AS APPROVALNUMBER 
                                FROM PV.ExternalThird
                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.ExternalThird.ExternalThirdId)
                                        LEFT OUTER JOIN PV.City ON (PV.City.Id = PV.Third.CityId)
                                    WHERE PV.ExternalThird.DomainId = @DomainId
                                        AND PV.ExternalThird.ExternalThirdId = @ThirdId ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter()); 
                    // The domain parameter is created without an explicit value here, while the
                    // third id is bound as a nullable guid even though thirdId is a plain Guid.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first row is read. If the third has no external record in this
                        // domain, retVal stays null and the method returns null with a successful
                        // result.
                        if (reader.Read())
                        {
                            retVal = new WorkPlanDocumentParameters();
                            retVal.FirstName = SqlQueryService.GetStringFromDataReader(reader, "FIRSTNAME");
                            retVal.LastName = SqlQueryService.GetStringFromDataReader(reader, "NAME");
                            retVal.Adress = SqlQueryService.GetStringFromDataReader(reader, "ADDRESS");
                            retVal.AdressComplement = SqlQueryService.GetStringFromDataReader(reader, "ADDRESSCOMPLEMENT");
                            retVal.Telephone = SqlQueryService.GetStringFromDataReader(reader, "TELEPHONE");
                            retVal.MobilePhone = SqlQueryService.GetStringFromDataReader(reader, "MOBILEPHONE");
                            retVal.PostalCode = SqlQueryService.GetStringFromDataReader(reader, "POSTALCODE");
                            retVal.City = SqlQueryService.GetStringFromDataReader(reader, "CITY");
                            retVal.ApprovalNumber = SqlQueryService.GetStringFromDataReader(reader, "APPROVALNUMBER");
                        }
                    }
                }

                // Complete runs only on success, so a failure reported through businessResult
                // leaves the session uncompleted when it is disposed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return retVal;
        }      

        #region SettingsBaseDalService Members

        /// <summary>
        /// Load the work plan printing settings.
        /// </summary>
        /// <param name="level">Parameter to provide the reference level.</param>
        /// <param name="thirdId">Parameter is used to provide the third Id.</param>
        /// <param name="domainId">Parameter is used to provide the domain Id.</param>
        /// <param name="connect">Parameter to provide the connect object.</param>
        /// <param name="businessResult">Out parameter used to return business result informations.</param>
        /// <returns></returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Loads the single settings row for the current _documentId at the requested level and
            // returns null when no row matches.
            businessResult = new BusinessResult();

            WorkPlanPrintingSettings retVal = null;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string query = @"SELECT     Id as Id,
                                            ETAId as ETAId,
                                            Goggles,
                                            Coverall,
                                            Apron,
                                            Boots,
                                            RespiratorMask,
                                            Gloves,
                                            Hood
                                 FROM       PV.WorkPlanPrintingSettings
                                 WHERE      DomainId = @DomainId";

                // The Third level filters on the given third only when an id is actually supplied.
                // For example, level Third with thirdId null falls through to the ThirdId IS NULL
                // branch and loads the shared row for the document.
                if (level == PVContextLevel.Third && thirdId != null)
                {
                    query += " AND ThirdId = @ThirdId ";
                }
                else
                {
                    query += " AND ThirdId IS NULL ";
                }
                // The document filter is appended after the third clause so every query variant is
                // limited to the document stored by the LoadSettings wrapper.
                query += " AND  DocumentId = @DocumentId ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // Uses _documentId; if the override is reached without the wrapper, this is
                    // Guid.Empty or the id from an earlier call on the same instance.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                    if (level == PVContextLevel.Third && thirdId != null)
                    {
                        // Added only under the same condition that put @ThirdId into the query
                        // text, so the parameter list matches the SQL in both branches.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", (Guid)thirdId));
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first matching row is mapped. If several rows share the domain,
                        // document and third, the rest are ignored.
                        if (reader.Read())
                        {
                            retVal = new WorkPlanPrintingSettings();
                            retVal.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");                           
                            // DocumentId is not selected, so it is copied from the field that the
                            // WHERE clause already filtered on. ThirdId is not read and stays at
                            // its default on the returned object.
                            retVal.DocumentId = _documentId;
                            retVal.ETAId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ETAId");
                            retVal.Goggles = SqlQueryService.GetBoolFromDataReader(reader, "Goggles");
                            retVal.Coverall = SqlQueryService.GetBoolFromDataReader(reader, "Coverall");
                            retVal.Apron = SqlQueryService.GetBoolFromDataReader(reader, "Apron");
                            retVal.Boots = SqlQueryService.GetBoolFromDataReader(reader, "Boots");
                            retVal.RespiratorMask = SqlQueryService.GetBoolFromDataReader(reader, "RespiratorMask");
                            retVal.Gloves = SqlQueryService.GetBoolFromDataReader(reader, "Gloves");
                            retVal.Hood = SqlQueryService.GetBoolFromDataReader(reader, "Hood");
                        }
                    }
                }

                // Complete is skipped when the BusinessResult reports a failure.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Save the work plan printing settings.
        /// </summary>
        /// <param name="level">Parameter to provide the reference level.</param>
        /// <param name="thirdId">Parameter is used to provide the third Id.</param>
        /// <param name="domainId">Parameter is used to provide the domain Id.</param>
        /// <param name="settings">Parameter to provide the generic settings.</param>
        /// <param name="connect">Connect to the database.</param>
        /// <param name="businessResult">Business result</param>
        /// <returns></returns>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Direct cast: passing any other SettingsBase subtype throws InvalidCastException
            // before the session is opened.
            WorkPlanPrintingSettings settingsSpecific = (WorkPlanPrintingSettings)settings;
            int result = 0;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session
                = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Save is done as an update first. The WHERE clause identifies the row by domain
                // and document, and the third clause is added below.
                string query = @" UPDATE PV.WorkPlanPrintingSettings
                                        SET ETAId = @ETAId,
                                        Goggles = @Goggles,
                                        Coverall = @Coverall,
                                        Apron = @Apron,
                                        Boots = @Boots,
                                        RespiratorMask = @RespiratorMask,
                                        Gloves = @Gloves,
                                        Hood = @Hood
                                    WHERE DomainId = @DomainId 
                                            AND DocumentId = @DocumentId ";

                // Same level rule as the load: a third-specific row only for level Third with a
                // non-null id, otherwise the shared row whose ThirdId is NULL.
                if (level == PVContextLevel.Third && thirdId != null)
                {
                    query += " AND ThirdId = @ThirdId ";
                }
                else
                {
                    query += " AND ThirdId IS NULL ";
                }
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // AddParameters always adds @ThirdId. When the query uses ThirdId IS NULL,
                    // that parameter is simply not referenced by the UPDATE text.
                    AddParameters(thirdId, domainId, settingsSpecific, command, _documentId);

                    // CommandResult is read as the affected row count, and it drives the insert
                    // decision below.
                    result = command.ExecuteNonQuery().CommandResult;
                }

                // Zero updated rows means no row exists yet for this key. For example, the first
                // save for a document updates 0 rows and inserts one, and the next save updates
                // that 1 row and skips the insert.
                if (result == 0)
                {
                    // The new row's Id is generated by the database with NEWId(), unlike
                    // InsertAllWorkPlanPrintingSettings, which writes the SettingsId carried by
                    // the object.
                    string queryInsert = @" INSERT INTO PV.WorkPlanPrintingSettings
                                            (Id, DomainId, DocumentId, ThirdId, ETAId, Goggles, Coverall, Apron, Boots, RespiratorMask, Gloves, Hood)
                                            VALUES (NEWId(), @DomainId, @DocumentId, @ThirdId, @ETAId, @Goggles, @Coverall, @Apron, @Boots, @RespiratorMask, @Gloves, @Hood) ";
                    using (DataAccessCommand command = session.CreateSqlCommand(queryInsert))
                    {
                        // A new command is created for the INSERT, so the parameters are rebuilt
                        // from the same inputs. ThirdId is written as given, and a null thirdId
                        // stores NULL.
                        AddParameters(thirdId, domainId, settingsSpecific, command, _documentId);
                        command.ExecuteNonQuery();
                    }
                }

                // Both statements run in the same session, and Complete is called only if neither
                // reported a failure.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Fills a command with every parameter used by the single-row UPDATE and INSERT. Clear
        /// runs first so the method can be reused on any command, and the parameter names must
        /// match the placeholders in both statements.
        /// </summary>
        private static void AddParameters(Guid? thirdId, int domainId, WorkPlanPrintingSettings workSheetPrintingSettings, DataAccessCommand command, Guid documentId)
        {
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", documentId));
            // A null thirdId is passed through as a null parameter value, which is what the INSERT
            // needs for a shared row.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", workSheetPrintingSettings.ETAId));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Goggles", workSheetPrintingSettings.Goggles));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Coverall", workSheetPrintingSettings.Coverall));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Apron", workSheetPrintingSettings.Apron));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Boots", workSheetPrintingSettings.Boots));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@RespiratorMask", workSheetPrintingSettings.RespiratorMask));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Gloves", workSheetPrintingSettings.Gloves));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Hood", workSheetPrintingSettings.Hood));

        }
        #endregion 

        /// <summary>
        /// Load All Settings in all readable elevels
        /// </summary>
        /// <param name="thirdId">third id.</param>
        /// <param name="connect">Connect object parameter.</param>
        /// <param name="businessResult">Business result.</param>
        /// <returns>The settings.</returns>
        /// <exception cref="NullParameterException"></exception>
        /// <exception cref="ServerSideException"></exception>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // Throws for a null filter before anything else, since FilterInfoLevels is read on the
            // next line.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // Receives only the boolean saying whether the filter asks for the complete collection
            // used for a sync zip.
            SyncSqlQueryService.CheckSyncNullParameter((filterBase.FilterInfoLevels == FilterInfoLevels.LoadCompleteSettingsCollectionForSyncZip));

            businessResult = new BusinessResult();

            // Read once before the session opens. It decides below which sync context id is reset
            // when the full collection is requested.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();            

            SettingsBaseCollection retVal = new SettingsBaseCollection();

            // Domain comes from the ambient service context, not from a parameter, so callers
            // cannot load another domain's rows through this method.
            int domainId = ServiceContext.Current.DomainId;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The @SELECT, @FROM and @WHERE markers are kept in the text that
                // SqlQueryService.CompleteQuery receives. The filter returns the given third's
                // rows together with the shared rows. With a null thirdId, ThirdId = NULL is not
                // true under standard SQL null comparison, so only the shared rows come back.
                string query = @"@SELECT 
                                Id,
                                DocumentId,
                                ThirdId,
                                ETAId,
                                Goggles,
                                Coverall,
                                Apron,
                                Boots,
                                RespiratorMask,
                                Gloves,
                                Hood
                            @FROM
                                PV.WorkPlanPrintingSettings
                            @WHERE
                                DomainId = @DomainId
                                AND
                                (ThirdId = @ThirdId OR ThirdId IS NULL) ;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", (int)domainId));
                    // Bound as nullable, so a missing third id is sent as a database null instead
                    // of an empty guid.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                    // Only for the full sync-zip load, the last added or last updated entity id in
                    // the current sync context is set to the empty GUID string, according to the
                    // sync action. Any other action leaves both ids untouched.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.LoadCompleteSettingsCollectionForSyncZip)
                    {
                        if (syncAction == SyncAction.Insert)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = System.Guid.Empty.ToString();
                        }

                        if (syncAction == SyncAction.Update)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = System.Guid.Empty.ToString();
                        }
                    }

                    // Runs after all parameters are added and the sync context is set, and before
                    // execution, with the table name and its key column.
                    SqlQueryService.CompleteQuery(command, "PV.WorkPlanPrintingSettings", "Id", null);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Every row becomes one item, so shared and third-specific rows for the
                        // same document are both returned and are told apart only by ThirdId.
                        while (reader.Read())
                        {
                            WorkPlanPrintingSettings retValItem = new WorkPlanPrintingSettings();
                            retValItem.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            retValItem.DocumentId = SqlQueryService.GetGuidFromDataReader(reader, "DocumentId");
                            retValItem.ETAId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ETAId");
                            retValItem.Goggles = SqlQueryService.GetBoolFromDataReader(reader, "Goggles");
                            retValItem.Coverall = SqlQueryService.GetBoolFromDataReader(reader, "Coverall");
                            retValItem.Apron = SqlQueryService.GetBoolFromDataReader(reader, "Apron");
                            retValItem.Boots = SqlQueryService.GetBoolFromDataReader(reader, "Boots");
                            retValItem.RespiratorMask = SqlQueryService.GetBoolFromDataReader(reader, "RespiratorMask");
                            retValItem.Gloves = SqlQueryService.GetBoolFromDataReader(reader, "Gloves");
                            retValItem.Hood = SqlQueryService.GetBoolFromDataReader(reader, "Hood");

                            // ThirdId is assigned only when the column value does not pass
                            // IsNullOrEmpty, so shared rows keep the default ThirdId. The column
                            // is read a second time for the assignment.
                            if (!SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId").IsNullOrEmpty())
                            {
                                retValItem.ThirdId = (Guid)SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                            }

                            retVal.Add(retValItem);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Prepare settings to save
        /// </summary>
        /// <param name="settingsBases">Generic settings to save</param>
        /// <param name="connect">Connect object parameter.</param>
        /// <param name="businessResult">Business result.</param>
        /// <returns>The settings.</returns>
        /// <exception cref="NullParameterException"></exception>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // Rejects a null collection. An empty collection passes and results in no statements
            // being run.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();

            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {                
                // Update and Insert are the only sync actions handled. Under any other action no
                // statement runs, and the session is still completed if the result is successful.
                if (syncAction == SyncAction.Update)
                {
                    UpdateAllWorkPlanPrintingSettings(settingsBases, session);
                }

                // The two checks are independent ifs, but a single action value can match only one
                // of them.
                if (syncAction == SyncAction.Insert)
                {
                    InsertAllWorkPlanPrintingSettings(settingsBases, session);
                }

                // All per-item statements share this one session, and Complete is called once
                // after the last item if no failure was recorded.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// construction d'une requête pour mettre à jour les paramétrages d'imprimé existant en base.
        /// </summary>
        /// <param name="settingsBases">liste de paramétrage à mettre à jour.</param>
        /// <param name="session">session de connexion à la base.</param>
        private static void UpdateAllWorkPlanPrintingSettings(SettingsBaseCollection settingsBases, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            // OfType keeps only WorkPlanPrintingSettings items, so other settings types in the
            // collection are skipped without error.
            foreach (WorkPlanPrintingSettings workPlanPrintingSettings in settingsBases.OfType<WorkPlanPrintingSettings>())
            {
                if (workPlanPrintingSettings != null)
                {
                    string query = @" UPDATE PV.WorkPlanPrintingSettings
                                                        SET ETAId = @ETAId,
                                                            Goggles = @Goggles,
                                                            Coverall = @Coverall,
                                                            Apron = @Apron,
                                                            Boots = @Boots,
                                                            RespiratorMask = @RespiratorMask,
                                                            Gloves = @Gloves,
                                                            Hood = @Hood
                                                        WHERE 
                                                            DomainId = @DomainId
                                                        AND 
                                                            DocumentId = @DocumentId ";
                    // The third clause depends on the item itself rather than on a level: an item
                    // with a third updates its third-specific row, and any other item updates the
                    // shared row for its document.
                    if (!(workPlanPrintingSettings.ThirdId).IsNullOrEmpty())
                    {
                        query += " AND ThirdId = @ThirdId ; ";
                    }
                    else
                    {
                        query += " AND ThirdId IS NULL ; ";
                    }

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // The domain parameter is created without an item value, so the domain
                        // used is not taken from the settings objects.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", workPlanPrintingSettings.DocumentId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", workPlanPrintingSettings.ETAId));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Goggles", workPlanPrintingSettings.Goggles));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Coverall", workPlanPrintingSettings.Coverall));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Apron", workPlanPrintingSettings.Apron));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Boots", workPlanPrintingSettings.Boots));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@RespiratorMask", workPlanPrintingSettings.RespiratorMask));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Gloves", workPlanPrintingSettings.Gloves));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Hood", workPlanPrintingSettings.Hood));

                        // Added only when the query contains the ThirdId = @ThirdId clause, which
                        // uses the same IsNullOrEmpty test. Items without a third send no @ThirdId
                        // at all.
                        if (!(workPlanPrintingSettings.ThirdId).IsNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", workPlanPrintingSettings.ThirdId));
                        }
                        // Attaches the sync context for SyncConcept to the command before it runs,
                        // so every per-item update is tied to this settings concept.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// construction d'une requête pour insérer les paramétrages d'imprimé reçus.
        /// </summary>
        /// <param name="settingsBases">liste des paramétrages d'imprimé  à ajouter.</param>
        /// <param name="session">session de connexion à la base.</param>
        private static void InsertAllWorkPlanPrintingSettings(SettingsBaseCollection settingsBases, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            // Only WorkPlanPrintingSettings items are inserted. Each insert uses its own command,
            // and there is no existence check, so each item is expected to be a new row.
            foreach (WorkPlanPrintingSettings workPlanPrintingSettings in settingsBases.OfType<WorkPlanPrintingSettings>())
            {
                if (workPlanPrintingSettings != null)
                {
                    string query = @" INSERT INTO PV.WorkPlanPrintingSettings(Id, DomainId, DocumentId, ThirdId, ETAId, Goggles, Coverall, Apron, Boots, RespiratorMask, Gloves, Hood)
                                                                        VALUES (@Id, @DomainId, @DocumentId, @ThirdId, @ETAId, @Goggles, @Coverall, @Apron, @Boots, @RespiratorMask, @Gloves, @Hood); ";

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The incoming SettingsId becomes the row Id, so the inserted row keeps
                        // the same key it has in the collection being applied.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", workPlanPrintingSettings.SettingsId));

                        // Here a third counts as present when ThirdId differs from Guid.Empty,
                        // which is a different test from the IsNullOrEmpty check used by the
                        // update path.
                        if (workPlanPrintingSettings.ThirdId != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", workPlanPrintingSettings.ThirdId));
                        }
                        else
                        {
                            // Items without a third are stored with a NULL ThirdId, which makes
                            // them the shared rows that the level-based load and save queries
                            // match with ThirdId IS NULL.
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", workPlanPrintingSettings.DocumentId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", workPlanPrintingSettings.ETAId));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Goggles", workPlanPrintingSettings.Goggles));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Coverall", workPlanPrintingSettings.Coverall));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Apron", workPlanPrintingSettings.Apron));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Boots", workPlanPrintingSettings.Boots));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@RespiratorMask", workPlanPrintingSettings.RespiratorMask));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Gloves", workPlanPrintingSettings.Gloves));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@Hood", workPlanPrintingSettings.Hood));
                        // Same sync context as in the update path, attached before the INSERT
                        // executes.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        #region services services

        /// <summary>
        /// Deletes the settings rows linked to the listed third ids by passing the table name and
        /// the specific exception handler type to the generic DeleteSettings helper. Failures are
        /// recorded in the passed BusinessResult instead of a new one.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            DeleteSettings<WorkPlanPrintingSettings, SqlDataExceptionHandlerWorkPlanPrintingSettings>(thirdIds, "PV.WorkPlanPrintingSettings", connect, businessResult);
        }

        #endregion


    }
}
