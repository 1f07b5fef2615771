/*
 * Reads and writes group printing settings across three SQL Server tables: a main
 * PV.GroupPrintingSettings row per domain and optional third, an optional
 * PV.GroupPrintingFTPSettings row keyed by the settings Id, and a list of collapsed document
 * category Ids. The single-context load and save pick one main row by DomainId plus either ThirdId
 * = @ThirdId or ThirdId IS NULL, and saves upsert by running an UPDATE and inserting only when it
 * changed no row. The client-level sync methods load many rows, or add or patch them, inside one
 * DataAccessSession and attach the sync context to each write. FTP passwords are encrypted with
 * AESEncodingHelper on write and decrypted on read, except in the two static password methods,
 * which move the stored text unchanged. Wherever a session is completed, that happens only when
 * the BusinessResult reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Overrides the load, save, delete and client-level sync hooks of SettingsBaseDalService; the
    /// private static helpers take the caller's DataAccessSession, so their commands run in that
    /// session instead of opening their own.
    /// </summary>
    public class GroupPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Sync concept handed to SyncSqlQueryService.UseContextInQuery when client-level rows are
        /// added or patched; every read returns SyncConcept.Settings.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Settings; } }

        /// <summary>
        /// Builds one GroupPrintingSettings from up to three reads in a single session: the
        /// context's main row with its optional FTP row, the PDF naming flags from the domain-level
        /// row, then the collapsed category Ids. Returns null when neither of the first two queries
        /// yields a row; businessResult carries the session's outcome merged with the category
        /// load's.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Lanlavik.Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            GroupPrintingSettings groupPrintingSettings = null;
            string query;

            // The session receives businessResult, and the state of that result at the end decides
            // whether the session is completed.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connect, businessResult))
            {
                query = @"SELECT
                            PV.GroupPrintingSettings.Id,
                            PV.GroupPrintingSettings.ThirdId,
                            PV.GroupPrintingSettings.PrintingAssemblyId,
                            PV.GroupPrintingSettings.PrintingDestinationId,
                            PV.GroupPrintingSettings.PageNumberDisplayed,
                            PV.GroupPrintingFTPSettings.GroupPrintingSettingsId,
                            PV.GroupPrintingFTPSettings.Login,
                            PV.GroupPrintingFTPSettings.Password,
                            PV.GroupPrintingFTPSettings.Host,
                            PV.GroupPrintingFTPSettings.Port,
                            PV.GroupPrintingFTPSettings.UploadDirectory
                        FROM
                            PV.GroupPrintingSettings
                        LEFT JOIN 
                                PV.GroupPrintingFTPSettings ON PV.GroupPrintingSettings.Id = PV.GroupPrintingFTPSettings.GroupPrintingSettingsId
							AND PV.GroupPrintingSettings.DomainId = PV.GroupPrintingFTPSettings.DomainId
                        WHERE
                            PV.GroupPrintingSettings.DomainId = @DomainId";
                // A Client context with a third Id targets that client's row; any other
                // combination, including Client with a null thirdId, targets the domain-level row
                // whose ThirdId is NULL.
                if (level == PVContextLevel.Client && thirdId.HasValue)
                {
                    query += " AND PV.GroupPrintingSettings.ThirdId = @ThirdId;";
                }
                else
                {
                    query += " AND PV.GroupPrintingSettings.ThirdId IS NULL;";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", domainId);

                    // @ThirdId is bound only in the branch whose SQL references it, so this test
                    // must stay identical to the one that built the query text.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        cmd.SetParam("@ThirdId", thirdId);
                    }

                    using (DataAccessReaderResult oResult = cmd.ExecuteReader())
                    {
                        // The object is created on the first row, so an empty result leaves it
                        // null. If several rows match, each one overwrites the same fields and the
                        // last row read wins.
                        while (oResult.Read())
                        {
                            if (groupPrintingSettings == null)
                            {
                                groupPrintingSettings = new GroupPrintingSettings();
                            }
                            groupPrintingSettings.SettingsId = oResult.GetGuidValue("Id");
                            groupPrintingSettings.ThirdId = oResult.GetGuidValue("ThirdId");
                            // The integer Id is turned into its invariant string before
                            // EnumValueOf maps it, e.g. 2 becomes "2"; saving reverses this with
                            // StringValueOf and Convert.ToInt32, so each enum's string value must
                            // be integer text.
                            groupPrintingSettings.PrintingAssembly = EnumHelperPV.EnumValueOf<PrintingAssembly>(oResult.GetValue<int>("PrintingAssemblyId").ToString(CultureInfo.InvariantCulture));
                            groupPrintingSettings.PrintingDestination = EnumHelperPV.EnumValueOf<PrintingDestination>(oResult.GetValue<int>("PrintingDestinationId").ToString(CultureInfo.InvariantCulture));
                            groupPrintingSettings.PageNumberDisplayed = oResult.GetValue<short>("PageNumberDisplayed");
                            // This column comes from the LEFT JOIN and is NULL when no FTP row
                            // exists for this settings Id and domain; in that case SFTPSettings is
                            // not assigned at all.
                            Guid? groupPrintingSettingsId = oResult.GetNullableValue<Guid>("GroupPrintingSettingsId");

                            if (!GuidHelper.IsNullOrEmpty(groupPrintingSettingsId))
                            {
                                groupPrintingSettings.SFTPSettings = new GroupPrintingSFTPSettings();
                                groupPrintingSettings.SFTPSettings.Id = groupPrintingSettingsId.Value;
                                groupPrintingSettings.SFTPSettings.Login = SqlQueryService.GetStringFromDataReader(oResult, "Login");
                                // The stored password is the text written by
                                // SaveGroupPrintingSFTPSettings through EncryptToString;
                                // DecryptString turns it back before it is placed on the object.
                                groupPrintingSettings.SFTPSettings.Password = new AESEncodingHelper().DecryptString(SqlQueryService.GetStringFromDataReader(oResult, "Password"));
                                groupPrintingSettings.SFTPSettings.Host = SqlQueryService.GetStringFromDataReader(oResult, "Host");
                                // Port is read as a non-nullable int, which matches rows where the
                                // FTP join found a row, the only case in which this block runs.
                                groupPrintingSettings.SFTPSettings.Port = oResult.GetValue<int>("Port");
                                groupPrintingSettings.SFTPSettings.UploadDirectory = SqlQueryService.GetStringFromDataReader(oResult, "UploadDirectory");
                            }
                        }
                    }
                }

                // The PDF naming flags are always read from the domain-level row (ThirdId IS
                // NULL), even when the first query read a client row, so a client context gets
                // assembly, destination and FTP data from its own row but its naming flags from
                // the domain row.
                query = @"SELECT
                            PV.GroupPrintingSettings.IsPdfNameWithFarmCode,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmSIRET,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmPACId,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmName,
                            PV.GroupPrintingSettings.IsPdfNameWithGroupPrintingName,
                            PV.GroupPrintingSettings.IsPdfNameWithHarvestYear,
                            PV.GroupPrintingSettings.IsPdfNameWithTimeStamp,
                            PV.GroupPrintingSettings.IsPdfNameWithCategoryDocCode
                        FROM                        
                            PV.GroupPrintingSettings
                        WHERE
                            PV.GroupPrintingSettings.DomainId = @DomainId
                            AND
                            PV.GroupPrintingSettings.ThirdId IS NULL;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", domainId);

                    using (DataAccessReaderResult oResult = cmd.ExecuteReader())
                    {
                        while (oResult.Read())
                        {
                            // When the context has no row of its own but the domain row exists, an
                            // object is still created here holding only the flags, with SettingsId
                            // left at Guid.Empty.
                            if (groupPrintingSettings == null)
                            {
                                groupPrintingSettings = new GroupPrintingSettings();
                            }
                            groupPrintingSettings.IsPdfNameWithFarmCode = oResult.GetValue<short>("IsPdfNameWithFarmCode");
                            groupPrintingSettings.IsPdfNameWithFarmSIRET = oResult.GetValue<short>("IsPdfNameWithFarmSIRET");
                            groupPrintingSettings.IsPdfNameWithFarmPACId = oResult.GetValue<short>("IsPdfNameWithFarmPACId");
                            groupPrintingSettings.IsPdfNameWithFarmName = oResult.GetValue<short>("IsPdfNameWithFarmName");
                            groupPrintingSettings.IsPdfNameWithGroupPrintingName = oResult.GetValue<short>("IsPdfNameWithGroupPrintingName");
                            groupPrintingSettings.IsPdfNameWithHarvestYear = oResult.GetValue<short>("IsPdfNameWithHarvestYear");
                            groupPrintingSettings.IsPdfNameWithTimeStamp = oResult.GetValue<short>("IsPdfNameWithTimeStamp");
                            groupPrintingSettings.IsPdfNameWithCategoryDocCode = oResult.GetValue<short>("IsPdfNameWithCategoryDocCode");
                        }
                    }
                }

                // Categories are keyed by the settings Id, so they are loaded only when the first
                // query found a row; in the flags-only case above, SettingsId is Guid.Empty and
                // the list keeps the default that GroupPrintingSettings gives it.
                if (groupPrintingSettings != null && groupPrintingSettings.SettingsId != Guid.Empty)
                {
                    groupPrintingSettings.CollapsedDocumentCategoryIds = LoadCollapsedDocumentCategory(groupPrintingSettings.SettingsId, domainId, session, out BusinessResult collapsedDocumentCategorynBRes);
                    // Merging moves any error from the category load into the result that decides
                    // the Complete call below.
                    businessResult.Merge(collapsedDocumentCategorynBRes);
                }

                // The session is completed only when no step recorded an error in businessResult.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return groupPrintingSettings;
        }

        /// <summary>
        /// Upserts the context's main row, then writes the FTP row when its settings are complete,
        /// then replaces the collapsed category list, all in one session. The settings argument is
        /// cast with as and then dereferenced, so it must be a GroupPrintingSettings.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Lanlavik.Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            string query;
            GroupPrintingSettings groupPrintingSettings = settings as GroupPrintingSettings;
            int result = 0;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connect, businessResult))
            {
                // The UPDATE runs first and its affected-row count decides whether an INSERT
                // follows. AllCollapsed and AllExpanded are absent from the SET list, so an update
                // keeps their stored values.
                query = @"  UPDATE PV.GroupPrintingSettings
                            SET
                                PV.GroupPrintingSettings.PrintingAssemblyId = @PrintingAssemblyId,
                                PV.GroupPrintingSettings.PrintingDestinationId = @PrintingDestinationId,
                                PV.GroupPrintingSettings.PageNumberDisplayed = @PageNumberDisplayed,
                                PV.GroupPrintingSettings.IsPdfNameWithFarmCode = @IsPdfNameWithFarmCode,
                                PV.GroupPrintingSettings.IsPdfNameWithFarmSIRET = @IsPdfNameWithFarmSIRET,
                                PV.GroupPrintingSettings.IsPdfNameWithFarmPACId = @IsPdfNameWithFarmPACId,
                                PV.GroupPrintingSettings.IsPdfNameWithFarmName = @IsPdfNameWithFarmName,
                                PV.GroupPrintingSettings.IsPdfNameWithGroupPrintingName = @IsPdfNameWithGroupPrintingName,
                                PV.GroupPrintingSettings.IsPdfNameWithHarvestYear = @IsPdfNameWithHarvestYear,
                                PV.GroupPrintingSettings.IsPdfNameWithTimeStamp = @IsPdfNameWithTimeStamp,
                                PV.GroupPrintingSettings.IsExtranetPdfName = @IsExtranetPdfName,
                                PV.GroupPrintingSettings.IsPdfNameWithCategoryDocCode = @IsPdfNameWithCategoryDocCode
                            WHERE
                                PV.GroupPrintingSettings.DomainId = @DomainId";

                // Same row selection as in LoadDataBaseSettings: a client row when level is Client
                // and thirdId has a value, the domain-level row otherwise.
                if (level == PVContextLevel.Client && thirdId.HasValue)
                {
                    query += " AND PV.GroupPrintingSettings.ThirdId = @ThirdId;";
                }
                else
                {
                    query += " AND PV.GroupPrintingSettings.ThirdId IS NULL;";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", domainId);

                    // @ThirdId is bound only when the WHERE clause above references it; the two
                    // tests must stay in step.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        cmd.SetParam("@ThirdId", thirdId);
                    }

                    // Enum values go back to integers through their string form; Convert.ToInt32
                    // throws FormatException if StringValueOf returns text that is not an integer.
                    cmd.SetParam("@PrintingAssemblyId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingAssembly), CultureInfo.InvariantCulture));
                    cmd.SetParam("@PrintingDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingDestination), CultureInfo.InvariantCulture));
                    cmd.SetParam("@PageNumberDisplayed", groupPrintingSettings.PageNumberDisplayed);
                    cmd.SetParam("@IsPdfNameWithFarmCode", groupPrintingSettings.IsPdfNameWithFarmCode);
                    cmd.SetParam("@IsPdfNameWithFarmSIRET", groupPrintingSettings.IsPdfNameWithFarmSIRET);
                    cmd.SetParam("@IsPdfNameWithFarmPACId", groupPrintingSettings.IsPdfNameWithFarmPACId);
                    cmd.SetParam("@IsPdfNameWithFarmName", groupPrintingSettings.IsPdfNameWithFarmName);
                    cmd.SetParam("@IsPdfNameWithGroupPrintingName", groupPrintingSettings.IsPdfNameWithGroupPrintingName);
                    cmd.SetParam("@IsPdfNameWithHarvestYear", groupPrintingSettings.IsPdfNameWithHarvestYear);
                    cmd.SetParam("@IsPdfNameWithTimeStamp", groupPrintingSettings.IsPdfNameWithTimeStamp);
                    cmd.SetParam("@IsExtranetPdfName", groupPrintingSettings.IsExtranetPdfName);
                    cmd.SetParam("@IsPdfNameWithCategoryDocCode", groupPrintingSettings.IsPdfNameWithCategoryDocCode);

                    // CommandResult holds the affected row count; 0 means no row matched the
                    // domain and third filter.
                    result = cmd.ExecuteNonQuery().CommandResult;
                }

                // Example: the first save for a client with thirdId T updates 0 rows, so this
                // block inserts the row with Id = SettingsId and ThirdId = T; the next save
                // updates 1 row and skips the insert.
                if (result == 0)
                {
                    // A new row always starts with 0 in AllCollapsed and AllExpanded, since
                    // neither is taken from the settings object.
                    query = @"  INSERT INTO PV.GroupPrintingSettings(   PV.GroupPrintingSettings.Id,
                                                                        PV.GroupPrintingSettings.DomainId,
                                                                        PV.GroupPrintingSettings.ThirdId,
                                                                        PV.GroupPrintingSettings.PrintingAssemblyId,
                                                                        PV.GroupPrintingSettings.PrintingDestinationId,
                                                                        PV.GroupPrintingSettings.PageNumberDisplayed,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithFarmCode,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithFarmSIRET,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithFarmPACId,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithFarmName,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithGroupPrintingName,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithHarvestYear,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithTimeStamp,
                                                                        PV.GroupPrintingSettings.AllCollapsed,
                                                                        PV.GroupPrintingSettings.AllExpanded,
                                                                        PV.GroupPrintingSettings.IsExtranetPdfName,
                                                                        PV.GroupPrintingSettings.IsPdfNameWithCategoryDocCode
)
                                    VALUES  (   @Id,
                                                @DomainId,
                                                @ThirdId,
                                                @PrintingAssemblyId,
                                                @PrintingDestinationId,
                                                @PageNumberDisplayed,
                                                @IsPdfNameWithFarmCode,
                                                @IsPdfNameWithFarmSIRET,
                                                @IsPdfNameWithFarmPACId,
                                                @IsPdfNameWithFarmName,
                                                @IsPdfNameWithGroupPrintingName,
                                                @IsPdfNameWithHarvestYear,
                                                @IsPdfNameWithTimeStamp,
                                                0,
                                                0,
                                                @IsExtranetPdfName,
                                                @IsPdfNameWithCategoryDocCode); ";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.SetParam("@Id", groupPrintingSettings.SettingsId);
                        // The INSERT binds @ThirdId straight from the thirdId argument, with no
                        // level test like the one applied to the UPDATE.
                        cmd.SetParam("@ThirdId", thirdId);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@PrintingAssemblyId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingAssembly), CultureInfo.InvariantCulture));
                        cmd.SetParam("@PrintingDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingDestination), CultureInfo.InvariantCulture));
                        cmd.SetParam("@PageNumberDisplayed", groupPrintingSettings.PageNumberDisplayed);
                        cmd.SetParam("@IsPdfNameWithFarmCode", groupPrintingSettings.IsPdfNameWithFarmCode);
                        cmd.SetParam("@IsPdfNameWithFarmSIRET", groupPrintingSettings.IsPdfNameWithFarmSIRET);
                        cmd.SetParam("@IsPdfNameWithFarmPACId", groupPrintingSettings.IsPdfNameWithFarmPACId);
                        cmd.SetParam("@IsPdfNameWithFarmName", groupPrintingSettings.IsPdfNameWithFarmName);
                        cmd.SetParam("@IsPdfNameWithGroupPrintingName", groupPrintingSettings.IsPdfNameWithGroupPrintingName);
                        cmd.SetParam("@IsPdfNameWithHarvestYear", groupPrintingSettings.IsPdfNameWithHarvestYear);
                        cmd.SetParam("@IsPdfNameWithTimeStamp", groupPrintingSettings.IsPdfNameWithTimeStamp);
                        cmd.SetParam("@IsExtranetPdfName", groupPrintingSettings.IsExtranetPdfName);
                        cmd.SetParam("@IsPdfNameWithCategoryDocCode", groupPrintingSettings.IsPdfNameWithCategoryDocCode);

                        cmd.ExecuteNonQuery();
                    }
                }

                // The FTP row is written only when CommonRule.IsSFTPSettingsComplete accepts
                // SFTPSettings; otherwise any stored FTP row stays as it is.
                if (CommonRule.IsSFTPSettingsComplete(groupPrintingSettings.SFTPSettings))
                {
                    SaveGroupPrintingSFTPSettings(groupPrintingSettings, session);
                }

                // Runs on every save and replaces the stored category list with
                // CollapsedDocumentCategoryIds, so an empty list clears it; the list itself must
                // not be null.
                SaveCollapsedDocumentCategory(groupPrintingSettings.CollapsedDocumentCategoryIds,
                groupPrintingSettings.SettingsId,
                domainId,
                session);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes every main row of the given thirds in the domain bound by
        /// CreateDomainIdParameter, together with their collapsed categories and FTP rows, in one
        /// batch. A SqlException is caught and recorded in the caller's businessResult instead of
        /// being thrown.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // All three arguments are checked before any connection is obtained.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            string query;
            Progiciel.Data.Connect localConnect = null;
            try
            {
                // The local connect obtained here is handed back in finally through
                // DisposeConnectLocal, which also receives the caller's connect.
                localConnect = DalHelper.GetConnectLocal(connect);
                using (var session = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connect, businessResult))
                {
                    // Child rows go first because both child DELETEs find their rows by joining to
                    // PV.GroupPrintingSettings on Id and DomainId; deleting the main rows first
                    // would leave nothing to join, and those child rows would remain.
                    query = @"  DELETE PV.GroupPrintingSettings_CollapsedDocumentCategory
                                FROM PV.GroupPrintingSettings_CollapsedDocumentCategory
	                            INNER JOIN PV.GroupPrintingSettings ON PV.GroupPrintingSettings.Id = PV.GroupPrintingSettings_CollapsedDocumentCategory.GroupPrintingSettingsId
										AND PV.GroupPrintingSettings.DomainId = PV.GroupPrintingSettings_CollapsedDocumentCategory.DomainId
                                WHERE 
	                                PV.GroupPrintingSettings.DomainId = @DomainId
	                                AND PV.GroupPrintingSettings.ThirdId IN (SELECT Id FROM @ThirdIds);
                                
                                DELETE PV.GroupPrintingFTPSettings 
                                FROM PV.GroupPrintingFTPSettings
	                            INNER JOIN PV.GroupPrintingSettings ON PV.GroupPrintingSettings.Id = PV.GroupPrintingFTPSettings.GroupPrintingSettingsId
										AND PV.GroupPrintingSettings.DomainId = PV.GroupPrintingFTPSettings.DomainId
                                WHERE 
	                                PV.GroupPrintingSettings.DomainId = @DomainId
	                                AND PV.GroupPrintingSettings.ThirdId IN (SELECT Id FROM @ThirdIds);

                                DELETE PV.GroupPrintingSettings
                                WHERE 
	                                PV.GroupPrintingSettings.DomainId = @DomainId
	                                AND PV.GroupPrintingSettings.ThirdId IN (SELECT Id FROM @ThirdIds);";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.ClearParams();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The third Ids travel as one table-valued parameter read by all three IN
                        // (SELECT Id FROM @ThirdIds) filters; an empty list matches no rows and
                        // deletes nothing.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                        cmd.ExecuteNonQuery();
                    }

                    // The session is completed only when the batch recorded no error in
                    // businessResult.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException that escapes the session is analysed into businessResult by the
                // same handler type the session is typed with.
                var handler = new SqlDataExceptionHandlerGroupPrintingSettings();
                handler.Analyze(ex, businessResult);
            }
            finally
            {
                // Runs on success and failure alike, so the local connect is released either way.
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }
        }

        /// <summary>
        /// Returns every row of the ambient domain that belongs to thirdId or to the domain level,
        /// each with its FTP data, as a flat collection; collapsed categories are not loaded here.
        /// On SqlException it returns an empty collection with the error recorded in
        /// businessResult.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // The filter-level check is passed to SyncSqlQueryService.CheckSyncNullParameter
            // before anything else runs.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Client);

            businessResult = new BusinessResult();

            var groupPrintingSettingsCollection = new SettingsBaseCollection();
            GroupPrintingSettings settings = null;
            Progiciel.Data.Connect localConnect = null;

            string query = string.Empty;

            // The domain comes from the ambient ServiceContext, not from an argument.
            int domainId = ServiceContext.Current.DomainId;

            // The sync action is read once here and drives the sync-context resets below.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            try
            {
                localConnect = DalHelper.GetConnectLocal(connect);

                using (var session = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(localConnect, businessResult))
                {
                    // The text carries @SELECT, @FROM and @WHERE tokens and goes through
                    // SqlQueryService.CompleteQuery with filterBase before it runs. The ThirdId
                    // test returns both the client's row and the domain-level row.
                    query = @"@SELECT
                            PV.GroupPrintingSettings.Id,
                            PV.GroupPrintingSettings.ThirdId,
                            PV.GroupPrintingSettings.PrintingAssemblyId,
                            PV.GroupPrintingSettings.PrintingDestinationId,
                            PV.GroupPrintingSettings.PageNumberDisplayed,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmCode,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmSIRET,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmPACId,
                            PV.GroupPrintingSettings.IsPdfNameWithFarmName,
                            PV.GroupPrintingSettings.IsPdfNameWithGroupPrintingName,
                            PV.GroupPrintingSettings.IsPdfNameWithHarvestYear,
                            PV.GroupPrintingSettings.IsPdfNameWithTimeStamp,
                            PV.GroupPrintingSettings.IsPdfNameWithCategoryDocCode,
                            PV.GroupPrintingFTPSettings.GroupPrintingSettingsId,
                            PV.GroupPrintingFTPSettings.Login,
                            PV.GroupPrintingFTPSettings.Password,
                            PV.GroupPrintingFTPSettings.Host,
                            PV.GroupPrintingFTPSettings.Port,
                            PV.GroupPrintingFTPSettings.UploadDirectory
                        @FROM
                            PV.GroupPrintingSettings
                        LEFT JOIN 
                                PV.GroupPrintingFTPSettings ON PV.GroupPrintingSettings.Id = PV.GroupPrintingFTPSettings.GroupPrintingSettingsId
							AND PV.GroupPrintingSettings.DomainId = PV.GroupPrintingFTPSettings.DomainId
                        @WHERE
                            PV.GroupPrintingSettings.DomainId = @DomainId
                            AND     (PV.GroupPrintingSettings.ThirdId = @ThirdId
                                    OR PV.GroupPrintingSettings.ThirdId IS NULL);";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.ClearParams();

                        cmd.SetParam("@DomainId", domainId);

                        // Without a usable thirdId, @ThirdId is bound as SQL NULL; ThirdId = NULL
                        // is never true under standard null comparison, so only the domain-level
                        // row with ThirdId IS NULL comes back.
                        if (thirdId.HasValue && thirdId != Guid.Empty)
                        {
                            cmd.SetParam("@ThirdId", thirdId.Value);
                        }
                        else
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // For client-level filters, the sync context's last added or last updated
                        // entity Id, chosen by the current sync action, is reset to the string
                        // form of Guid.Empty before the read.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.Client)
                        {
                            if (syncAction == SyncAction.Add)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }
                            if (syncAction == SyncAction.Patch)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }

                        // Completes the query on the command using the table name, its Id column
                        // and filterBase; it must run after the parameters are set and before
                        // ExecuteReader.
                        SqlQueryService.CompleteQuery(cmd, "PV.GroupPrintingSettings", "Id", filterBase);

                        using (DataAccessReaderResult oResult = cmd.ExecuteReader())
                        {
                            // A new object is built for each row. Example: with thirdId T and both
                            // a client row and a domain row stored, the collection holds two
                            // entries, one read from each row.
                            while (oResult.Read())
                            {
                                settings = new GroupPrintingSettings();
                                // The Id is read through SyncSqlQueryService.GetEntityId, the sync
                                // helper, rather than GetGuidValue used for the other Guid
                                // columns.
                                settings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(oResult, "Id");
                                settings.ThirdId = oResult.GetGuidValue("ThirdId");
                                settings.PrintingAssembly = EnumHelperPV.EnumValueOf<PrintingAssembly>(oResult.GetValue<int>("PrintingAssemblyId").ToString(CultureInfo.InvariantCulture));
                                settings.PrintingDestination = EnumHelperPV.EnumValueOf<PrintingDestination>(oResult.GetValue<int>("PrintingDestinationId").ToString(CultureInfo.InvariantCulture));
                                settings.PageNumberDisplayed = oResult.GetValue<short>("PageNumberDisplayed");
                                settings.IsPdfNameWithFarmCode = oResult.GetValue<short>("IsPdfNameWithFarmCode");
                                settings.IsPdfNameWithFarmSIRET = oResult.GetValue<short>("IsPdfNameWithFarmSIRET");
                                settings.IsPdfNameWithFarmPACId = oResult.GetValue<short>("IsPdfNameWithFarmPACId");
                                settings.IsPdfNameWithFarmName = oResult.GetValue<short>("IsPdfNameWithFarmName");
                                settings.IsPdfNameWithGroupPrintingName = oResult.GetValue<short>("IsPdfNameWithGroupPrintingName");
                                settings.IsPdfNameWithHarvestYear = oResult.GetValue<short>("IsPdfNameWithHarvestYear");
                                settings.IsPdfNameWithTimeStamp = oResult.GetValue<short>("IsPdfNameWithTimeStamp");
                                settings.IsPdfNameWithCategoryDocCode = oResult.GetValue<short>("IsPdfNameWithCategoryDocCode");
                                Guid? groupPrintingSettingsId = oResult.GetNullableValue<Guid>("GroupPrintingSettingsId");

                                // As in the single-context load, a NULL join key means no FTP row,
                                // and SFTPSettings stays unassigned.
                                if (!GuidHelper.IsNullOrEmpty(groupPrintingSettingsId))
                                {
                                    settings.SFTPSettings = new GroupPrintingSFTPSettings();
                                    settings.SFTPSettings.Id = groupPrintingSettingsId.Value;
                                    settings.SFTPSettings.Login = SqlQueryService.GetStringFromDataReader(oResult, "Login");
                                    // Decrypts the text stored by SaveGroupPrintingSFTPSettings,
                                    // so callers get the same password value that was saved.
                                    settings.SFTPSettings.Password = new AESEncodingHelper().DecryptString(SqlQueryService.GetStringFromDataReader(oResult, "Password"));
                                    settings.SFTPSettings.Host = SqlQueryService.GetStringFromDataReader(oResult, "Host");
                                    settings.SFTPSettings.Port = oResult.GetValue<int>("Port");
                                    settings.SFTPSettings.UploadDirectory = SqlQueryService.GetStringFromDataReader(oResult, "UploadDirectory");
                                }

                                groupPrintingSettingsCollection.Add(settings);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                var handler = new SqlDataExceptionHandlerGroupPrintingSettings();
                handler.Analyze(ex, businessResult);
                // Returns a fresh empty collection, discarding any rows read before the exception.
                return new SettingsBaseCollection();
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }

            return groupPrintingSettingsCollection;
        }

        /// <summary>
        /// Applies the collection according to the current sync action: Patch updates rows, Add
        /// inserts them, and any other action writes nothing. All writes share one session,
        /// completed only when no item recorded an error.
        /// </summary>
        public override void SaveAllClientLevelsSettings(
            SettingsBaseCollection settingsBases,
            Progiciel.Data.Connect connect,
            out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();

            var syncAction = SyncSqlQueryService.GetSyncAction();

            // The session below runs on the local connect returned by GetConnectLocal.
            var connectLocal = DalHelper.GetConnectLocal(connect);

            using (var session = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connectLocal, businessResult))
            {
                if (syncAction == SyncAction.Patch)
                {
                    UpdateClientLevelSettings(settingsBases, businessResult, session);
                }
                else if (syncAction == SyncAction.Add)
                {
                    AddClientLevelSettings(settingsBases, businessResult, session);
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts one main row per GroupPrintingSettings in the collection, skipping entries of
        /// other types. Each insert has its own try/catch, so a SqlException is recorded in
        /// businessResult and the loop moves on to the next item.
        /// </summary>
        private static void AddClientLevelSettings(SettingsBaseCollection settingsBases, BusinessResult businessResult, DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings> session)
        {
            foreach (var groupPrintingSettings in settingsBases.OfType<GroupPrintingSettings>())
            {
                if (groupPrintingSettings != null)
                {
                    try
                    {
                        string query = @"  INSERT INTO PV.GroupPrintingSettings
                                                (   PV.GroupPrintingSettings.Id,
                                                    PV.GroupPrintingSettings.DomainId,
                                                    PV.GroupPrintingSettings.ThirdId,
                                                    PV.GroupPrintingSettings.PrintingAssemblyId,
                                                    PV.GroupPrintingSettings.PrintingDestinationId,
                                                    PV.GroupPrintingSettings.PageNumberDisplayed,
                                                    PV.GroupPrintingSettings.IsPdfNameWithFarmCode,
                                                    PV.GroupPrintingSettings.IsPdfNameWithFarmSIRET,
                                                    PV.GroupPrintingSettings.IsPdfNameWithFarmPACId,
                                                    PV.GroupPrintingSettings.IsPdfNameWithFarmName,
                                                    PV.GroupPrintingSettings.IsPdfNameWithGroupPrintingName,
                                                    PV.GroupPrintingSettings.IsPdfNameWithHarvestYear,
                                                    PV.GroupPrintingSettings.IsPdfNameWithTimeStamp,
                                                    PV.GroupPrintingSettings.AllCollapsed,
                                                    PV.GroupPrintingSettings.AllExpanded,
                                                    PV.GroupPrintingSettings.IsExtranetPdfName,
                                                    PV.GroupPrintingSettings.IsPdfNameWithCategoryDocCode)
                                                VALUES  (   @Id,
                                                            @DomainId,
                                                            @ThirdId,
                                                            @PrintingAssemblyId,
                                                            @PrintingDestinationId,
                                                            @PageNumberDisplayed,
                                                            @IsPdfNameWithFarmCode,
                                                            @IsPdfNameWithFarmSIRET,
                                                            @IsPdfNameWithFarmPACId,
                                                            @IsPdfNameWithFarmName,
                                                            @IsPdfNameWithGroupPrintingName,
                                                            @IsPdfNameWithHarvestYear,
                                                            @IsPdfNameWithTimeStamp,
                                                            0,
                                                            0,
                                                            @IsExtranetPdfName,
                                                            @IsPdfNameWithCategoryDocCode);";

                        using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                        {
                            cmd.ClearParams();

                            // The row keeps the Id carried by the incoming object, so the inserted
                            // Id is the one the caller supplies.
                            cmd.SetParam("@Id", groupPrintingSettings.SettingsId);
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // A null or empty ThirdId becomes SQL NULL, which makes the inserted
                            // row domain-level.
                            if (!GuidHelper.IsNullOrEmpty(groupPrintingSettings.ThirdId))
                            {
                                cmd.SetParam("@ThirdId", groupPrintingSettings.ThirdId);
                            }
                            else
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                            }

                            cmd.SetParam("@PrintingAssemblyId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingAssembly), CultureInfo.InvariantCulture));
                            cmd.SetParam("@PrintingDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingDestination), CultureInfo.InvariantCulture));
                            cmd.SetParam("@PageNumberDisplayed", groupPrintingSettings.PageNumberDisplayed);
                            cmd.SetParam("@IsPdfNameWithFarmCode", groupPrintingSettings.IsPdfNameWithFarmCode);
                            cmd.SetParam("@IsPdfNameWithFarmSIRET", groupPrintingSettings.IsPdfNameWithFarmSIRET);
                            cmd.SetParam("@IsPdfNameWithFarmPACId", groupPrintingSettings.IsPdfNameWithFarmPACId);
                            cmd.SetParam("@IsPdfNameWithFarmName", groupPrintingSettings.IsPdfNameWithFarmName);
                            cmd.SetParam("@IsPdfNameWithGroupPrintingName", groupPrintingSettings.IsPdfNameWithGroupPrintingName);
                            cmd.SetParam("@IsPdfNameWithHarvestYear", groupPrintingSettings.IsPdfNameWithHarvestYear);
                            cmd.SetParam("@IsPdfNameWithTimeStamp", groupPrintingSettings.IsPdfNameWithTimeStamp);
                            cmd.SetParam("@IsExtranetPdfName", groupPrintingSettings.IsExtranetPdfName);
                            cmd.SetParam("@IsPdfNameWithCategoryDocCode", groupPrintingSettings.IsPdfNameWithCategoryDocCode);

                            // Attaches the sync context for SyncConcept.Settings to the command
                            // before it runs.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex)
                    {
                        var handler = new SqlDataExceptionHandlerPrintingSettings();
                        handler.Analyze(ex, businessResult);
                    }

                    // The FTP row is saved even when the insert above failed; that error is
                    // already in businessResult, so SaveAllClientLevelsSettings will not complete
                    // the session.
                    if (CommonRule.IsSFTPSettingsComplete(groupPrintingSettings.SFTPSettings))
                    {
                        SaveGroupPrintingSFTPSettings(groupPrintingSettings, session);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the row matching each item's domain and ThirdId. An UPDATE that matches nothing
        /// does not fall back to an INSERT here, so an item without a stored main row changes
        /// nothing apart from what SaveGroupPrintingSFTPSettings writes.
        /// </summary>
        private static void UpdateClientLevelSettings(SettingsBaseCollection settingsBases, BusinessResult businessResult, DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings> session)
        {

            foreach (var groupPrintingSettings in settingsBases.OfType<GroupPrintingSettings>())
            {
                if (groupPrintingSettings != null)
                {
                    try
                    {
                        string query = @"  UPDATE PV.GroupPrintingSettings
                                            SET
                                                PV.GroupPrintingSettings.PrintingAssemblyId = @PrintingAssemblyId,
                                                PV.GroupPrintingSettings.PrintingDestinationId = @PrintingDestinationId,
                                                PV.GroupPrintingSettings.PageNumberDisplayed = @PageNumberDisplayed,
                                                PV.GroupPrintingSettings.IsPdfNameWithFarmCode = @IsPdfNameWithFarmCode,
                                                PV.GroupPrintingSettings.IsPdfNameWithFarmSIRET = @IsPdfNameWithFarmSIRET,
                                                PV.GroupPrintingSettings.IsPdfNameWithFarmPACId = @IsPdfNameWithFarmPACId,
                                                PV.GroupPrintingSettings.IsPdfNameWithFarmName = @IsPdfNameWithFarmName,
                                                PV.GroupPrintingSettings.IsPdfNameWithGroupPrintingName = @IsPdfNameWithGroupPrintingName,
                                                PV.GroupPrintingSettings.IsPdfNameWithHarvestYear = @IsPdfNameWithHarvestYear,
                                                PV.GroupPrintingSettings.IsPdfNameWithTimeStamp = @IsPdfNameWithTimeStamp,
                                                PV.GroupPrintingSettings.IsExtranetPdfName = @IsExtranetPdfName,
                                                PV.GroupPrintingSettings.IsPdfNameWithCategoryDocCode = @IsPdfNameWithCategoryDocCode
                                            WHERE
                                                PV.GroupPrintingSettings.DomainId = @DomainId";

                        // A non-empty ThirdId targets that client's row; a null or empty one
                        // targets the domain-level row.
                        if (!GuidHelper.IsNullOrEmpty(groupPrintingSettings.ThirdId))
                        {
                            query += " AND PV.GroupPrintingSettings.ThirdId = @ThirdId;";
                        }
                        else
                        {
                            query += " AND PV.GroupPrintingSettings.ThirdId IS NULL;";
                        }

                        using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                        {
                            cmd.ClearParams();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // @ThirdId is added only in the branch whose SQL references it.
                            if (!GuidHelper.IsNullOrEmpty(groupPrintingSettings.ThirdId))
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", groupPrintingSettings.ThirdId));
                            }

                            cmd.SetParam("@PrintingAssemblyId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingAssembly), CultureInfo.InvariantCulture));
                            cmd.SetParam("@PrintingDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(groupPrintingSettings.PrintingDestination), CultureInfo.InvariantCulture));
                            cmd.SetParam("@PageNumberDisplayed", groupPrintingSettings.PageNumberDisplayed);
                            cmd.SetParam("@IsPdfNameWithFarmCode", groupPrintingSettings.IsPdfNameWithFarmCode);
                            cmd.SetParam("@IsPdfNameWithFarmSIRET", groupPrintingSettings.IsPdfNameWithFarmSIRET);
                            cmd.SetParam("@IsPdfNameWithFarmPACId", groupPrintingSettings.IsPdfNameWithFarmPACId);
                            cmd.SetParam("@IsPdfNameWithFarmName", groupPrintingSettings.IsPdfNameWithFarmName);
                            cmd.SetParam("@IsPdfNameWithGroupPrintingName", groupPrintingSettings.IsPdfNameWithGroupPrintingName);
                            cmd.SetParam("@IsPdfNameWithHarvestYear", groupPrintingSettings.IsPdfNameWithHarvestYear);
                            cmd.SetParam("@IsPdfNameWithTimeStamp", groupPrintingSettings.IsPdfNameWithTimeStamp);
                            cmd.SetParam("@IsExtranetPdfName", groupPrintingSettings.IsExtranetPdfName);
                            cmd.SetParam("@IsPdfNameWithCategoryDocCode", groupPrintingSettings.IsPdfNameWithCategoryDocCode);

                            // Attaches the sync context for SyncConcept.Settings before the UPDATE
                            // runs.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex)
                    {
                        var handler = new SqlDataExceptionHandlerSyncSettings();
                        handler.Analyze(ex, businessResult);
                    }

                    // Runs whether or not the update above succeeded; an earlier failure already
                    // sits in businessResult and stops the session from completing.
                    if (CommonRule.IsSFTPSettingsComplete(groupPrintingSettings.SFTPSettings))
                    {
                        SaveGroupPrintingSFTPSettings(groupPrintingSettings, session);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the category Ids stored for one settings row in the domain, in reader order, or
        /// an empty list when none exist. The out result is a new BusinessResult that nothing in
        /// this method changes.
        /// </summary>
        private static List<Guid> LoadCollapsedDocumentCategory(Guid settingsId,
        int domainId,
        DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings> session,
        out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsId, "settingsId");
            ParameterHelper.CheckNullParameter(domainId, "domainId");

            businessResult = new BusinessResult();
            string query;

            List<Guid> documentCategoryIds = new List<Guid>();

            query = @"SELECT
                            PV.GroupPrintingSettings_CollapsedDocumentCategory.DocumentCategoryId
                        FROM                        
                            PV.GroupPrintingSettings_CollapsedDocumentCategory
                        WHERE
                            PV.GroupPrintingSettings_CollapsedDocumentCategory.DomainId = @DomainId
                            AND PV.GroupPrintingSettings_CollapsedDocumentCategory.GroupPrintingSettingsId = @GroupPrintingSettingsId;";

            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.ClearParams();
                cmd.SetParam("@DomainId", domainId);
                cmd.SetParam("@GroupPrintingSettingsId", settingsId);

                using (DataAccessReaderResult oResult = cmd.ExecuteReader())
                {
                    while (oResult.Read())
                    {
                        // Each row adds one Id; nothing here removes duplicates.
                        documentCategoryIds.Add(oResult.GetGuidValue("DocumentCategoryId"));
                    }
                }
            }

            return documentCategoryIds;
        }

        /// <summary>
        /// Replaces the stored list: deletes every category row for the settings Id and domain,
        /// then bulk inserts the given Ids through a table-valued parameter. documentCategoryIds is
        /// enumerated directly, so it must not be null.
        /// </summary>
        private static void SaveCollapsedDocumentCategory(List<Guid> documentCategoryIds,
        Guid settingsId,
        int domainId,
        DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings> session)
        {
            ParameterHelper.CheckNullParameter(settingsId, "settingsId");
            ParameterHelper.CheckNullParameter(domainId, "domainId");

            string query = @"DELETE FROM                        
                                    PV.GroupPrintingSettings_CollapsedDocumentCategory
                                WHERE
                                    PV.GroupPrintingSettings_CollapsedDocumentCategory.DomainId = @DomainId
                                    AND PV.GroupPrintingSettings_CollapsedDocumentCategory.GroupPrintingSettingsId = @GroupPrintingSettingsId;";
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.ClearParams();
                cmd.SetParam("@DomainId", domainId);
                cmd.SetParam("@GroupPrintingSettingsId", settingsId);

                // The DELETE runs even for an empty list, which is how a save clears the list.
                cmd.ExecuteNonQuery();
            }

            // The INSERT reads DomainId, GroupPrintingSettingsId and DocumentCategoryId from
            // @table, so the table type and the DataTable from
            // CollapsedDocumentCategoryDataTable.Create must provide those columns.
            query = @"INSERT INTO PV.GroupPrintingSettings_CollapsedDocumentCategory (DomainId, GroupPrintingSettingsId, DocumentCategoryId)
                            SELECT DomainId, GroupPrintingSettingsId, DocumentCategoryId FROM @table;";

            using (DataTable table = CollapsedDocumentCategoryDataTable.Create())
            {

                table.Rows.Clear();

                foreach (var documentCategory in documentCategoryIds)
                {
                    // Each row repeats domainId and settingsId with one category Id. Example: Ids
                    // A and B for settings S give two rows, (domainId, S, A) and (domainId, S, B).
                    CollapsedDocumentCategoryDataTable.Insert(table,
                    domainId,
                    settingsId,
                    documentCategory);
                }

                // With no Ids the method stops after the DELETE and sends no INSERT.
                if (table.Rows.Count == 0)
                {
                    return;
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // The table goes in as a structured parameter of type
                    // PV.CollapsedDocumentCategoryTableType.
                    cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@table", "PV.CollapsedDocumentCategoryTableType", table));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Upserts the FTP row keyed by SettingsId: an UPDATE first, then an INSERT with the
        /// current domain when the update touched no row. The password is encrypted with
        /// EncryptToString on both paths, matching the DecryptString used by the loads;
        /// SFTPSettings must not be null.
        /// </summary>
        private static void SaveGroupPrintingSFTPSettings(GroupPrintingSettings groupPrintingSettings, DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings> session)
        {
            ParameterHelper.CheckNullParameter(groupPrintingSettings, "GroupPrintingSettings");

            int result = -1;
            // The UPDATE matches on GroupPrintingSettingsId alone, with no DomainId condition.
            string query = @"  UPDATE PV.GroupPrintingFTPSettings
                                            SET
                                                PV.GroupPrintingFTPSettings.Login = @Login,
                                                PV.GroupPrintingFTPSettings.Password = @Password,
                                                PV.GroupPrintingFTPSettings.Host = @Host,
                                                PV.GroupPrintingFTPSettings.Port = @Port,
                                                PV.GroupPrintingFTPSettings.UploadDirectory = @UploadDirectory
                                            WHERE
                                                PV.GroupPrintingFTPSettings.GroupPrintingSettingsId = @Id";

            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.ClearParams();
                cmd.SetParam("@Login", groupPrintingSettings.SFTPSettings.Login);
                cmd.SetParam("@Password", new AESEncodingHelper().EncryptToString(groupPrintingSettings.SFTPSettings.Password));
                cmd.SetParam("@Host", groupPrintingSettings.SFTPSettings.Host);
                cmd.SetParam("@Port", groupPrintingSettings.SFTPSettings.Port);
                cmd.SetParam("@UploadDirectory", groupPrintingSettings.SFTPSettings.UploadDirectory);
                // The FTP row's key is the main row's SettingsId, the same value the loads copy
                // into SFTPSettings.Id.
                cmd.SetParam("@Id", groupPrintingSettings.SettingsId);

                result = cmd.ExecuteNonQuery().CommandResult;
            }

            // Example: the first save of complete FTP settings for settings S updates 0 rows, so a
            // row with GroupPrintingSettingsId S is inserted; later saves update that row.
            if (result == 0)
            {
                query = @"  INSERT INTO PV.GroupPrintingFTPSettings
                                                (   PV.GroupPrintingFTPSettings.GroupPrintingSettingsId,
                                                    PV.GroupPrintingFTPSettings.DomainId,
                                                    PV.GroupPrintingFTPSettings.Login,
                                                    PV.GroupPrintingFTPSettings.Password,
                                                    PV.GroupPrintingFTPSettings.Host,
                                                    PV.GroupPrintingFTPSettings.Port,
                                                    PV.GroupPrintingFTPSettings.UploadDirectory )
                                                VALUES  (   @Id,
                                                            @DomainId,
                                                            @Login,
                                                            @Password,
                                                            @Host,
                                                            @Port,
                                                            @UploadDirectory);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", groupPrintingSettings.SettingsId);
                    // The domain on insert comes from CreateDomainIdParameter, not from the
                    // settings object.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.SetParam("@Login", groupPrintingSettings.SFTPSettings.Login);
                    cmd.SetParam("@Password", new AESEncodingHelper().EncryptToString(groupPrintingSettings.SFTPSettings.Password));
                    cmd.SetParam("@Host", groupPrintingSettings.SFTPSettings.Host);
                    cmd.SetParam("@Port", groupPrintingSettings.SFTPSettings.Port);
                    cmd.SetParam("@UploadDirectory", groupPrintingSettings.SFTPSettings.UploadDirectory);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the Id and stored password of every FTP row in the table, with no domain filter
        /// and no decryption, so each Password holds the stored text. The list starts empty and
        /// stays empty when the table has no rows.
        /// </summary>
        public static BusinessResult<List<GroupPrintingSFTPSettings>> GetSFTPPasswords(ConnectBase connect)
        {
            BusinessResult<List<GroupPrintingSFTPSettings>> businessResult = new BusinessResult<List<GroupPrintingSFTPSettings>>()
            {
                Value = new List<GroupPrintingSFTPSettings>()
            };
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connect, businessResult))
            {
                string query = @"SELECT
                                    PV.GroupPrintingFTPSettings.GroupPrintingSettingsId,
                                    PV.GroupPrintingFTPSettings.Password
                                FROM
                                    PV.GroupPrintingFTPSettings;";

                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    using (DataAccessReaderResult oResult = command.ExecuteReader())
                    {
                        while (oResult.Read())
                        {
                            // Only Id and Password are filled; the other FTP fields keep their
                            // defaults.
                            GroupPrintingSFTPSettings tmp = new()
                            {
                                Id = oResult.GetValue<Guid>("GroupPrintingSettingsId"),
                                Password = SqlQueryService.GetStringFromDataReader(oResult, "Password")
                            };
                            businessResult.Value.Add(tmp);
                        }
                    }
                }

                // The session is completed only when the read recorded no error.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Writes each item's Password to the FTP row whose GroupPrintingSettingsId equals its Id,
        /// as given and with no AESEncodingHelper step, so callers pass the exact text to store.
        /// </summary>
        public static BusinessResult UpdateSFTPPasswords(ConnectBase connect, List<GroupPrintingSFTPSettings> groupPrintingSFTPSettings)
        {
            BusinessResult businessResult = new();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connect, businessResult))
            {
                string query = @"   UPDATE PV.GroupPrintingFTPSettings
                                SET
                                    PV.GroupPrintingFTPSettings.Password = @Password
                                WHERE
                                    PV.GroupPrintingFTPSettings.GroupPrintingSettingsId = @GroupPrintingSettingsId";
                // One command serves every item, with its parameters reset and rebound per item;
                // an empty list sends no UPDATE and still completes the session.
                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    foreach (GroupPrintingSFTPSettings settings in groupPrintingSFTPSettings)
                    {
                        command.ClearParams();
                        command.SetParam("@Password", settings.Password);
                        command.SetParam("@GroupPrintingSettingsId", settings.Id);
                        command.ExecuteNonQuery();
                    }
                }
                // The session is completed only when no update recorded an error, so all password
                // updates are committed together or not at all.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return businessResult;
        }
    }
}
