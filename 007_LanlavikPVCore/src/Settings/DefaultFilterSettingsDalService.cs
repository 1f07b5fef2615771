/*
 * Reads and writes default filter settings in PV.DefaultFilterSettings and in its company and farm
 * link tables. A settings row is either domain-wide (ThirdId NULL) or belongs to one user (ThirdId
 * set). The load methods run a main SELECT, then a three-result query per settings object that
 * fills CompanyIds, FarmIds and FarmGroupIds. When a user row has no farm group, the group of the
 * user's FarmLabor record is used instead. The save methods update or insert the main row, then
 * rewrite the link rows by deleting and re-inserting them. Each database operation commits its
 * TransactionScope or DataAccessSession only when the BusinessResult has no violations, and caught
 * SqlExceptions are recorded through SqlDataExceptionHandlerDefaultFilterSettings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Data-access service for default filter settings, derived from SettingsBaseDalService. Its
    /// overrides load and save a single row for a domain or user, load and save the collection used
    /// at client level and in synchronisation, and delete the rows of given users. Its extra
    /// methods remove links when a company or farm is deleted and repoint rows when a harvest year
    /// is deleted or hidden.
    /// </summary>
    public class DefaultFilterSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Concept handed to SyncSqlQueryService.UseContextInQuery together with each command that
        /// SaveAllClientLevelsSettings executes on the main table. It is static, so the static and
        /// instance code of this class share the same value.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                #region SyncConcept

                return SyncConcept.DefaultFilterSettings;

                #endregion
            }
        }

        /// <summary>
        /// Loads a single DefaultFilterSettings. A Labor request with a thirdId reads that user's
        /// row; every other request reads the domain-wide row. Scalar fields come from that row,
        /// the two MobileOnly fields from the domain-wide row, and the id lists from the link
        /// tables. It returns null when no row matches, and also after an SqlException, which is
        /// then recorded in businessResult.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId,
                                                          Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Stays null until the main SELECT returns a row. Each follow-up step checks it, so
            // when no row exists none of the later queries run and the method returns null with no
            // violation recorded.
            DefaultFilterSettings defaultFilterSettings = null;
            Connect connectLocal = null;
            // DalHelper.GetTransactionScopeOption derives the scope option from the caller's
            // connect. If Complete is not reached, because of violations or an SqlException,
            // disposing the scope does not commit.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(
                DalHelper.GetTransactionScopeOption(connect)))
            {
                // Every command in this method runs on connectLocal. It is obtained inside the
                // scope and released in the finally block through DalHelper.DisposeConnectLocal,
                // which also receives the caller's connect. The release also runs on the early
                // return after an exception.
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    String queryString =
                        @"SELECT Id as Id,
                                            HarvestYearId as HarvestYearId,
                                            IsShowOnLoad as IsShowOnLoad,
                                            DisplayOnlyVisibleInList as DisplayOnlyVisibleInList,
                                            StartingScreenId as StartingScreenId,
                                            IsSettingsAlwaysUpdated as IsSettingsAlwaysUpdated
                                    FROM PV.DefaultFilterSettings
                                    WHERE DomainId = @DomainId";

                    // Only Labor level combined with a thirdId targets a user row. Labor level
                    // without a thirdId, Client level and the other levels all read the row where
                    // ThirdId IS NULL. The same test decides below whether @ThirdId is added, so
                    // the query text and its parameters must change together.
                    if ((level == PVContextLevel.Labor) && (thirdId.HasValue))
                    {
                        queryString += " AND ThirdId = @ThirdId";
                    }
                    else
                    {
                        queryString += " AND ThirdId IS NULL;";
                    }

                    // Commande pour les paramètres globaux
                    String queryStringFillMobileOnly =
                        @"SELECT  MobileOnlyOADCustomerId as MobileOnlyOADCustomerId,
                                                            MobileOnlyCustomerId as MobileOnlyCustomerId
                                                            FROM PV.DefaultFilterSettings
                                                            WHERE DomainId = @DomainId
                                                            AND ThirdId IS NULL
                                                        ;";

                    // Commande pour les entreprises et exploitations 
                    const String queryStringId =
                        @"SELECT CompanyId 
                                    FROM PV.DefaultFilterSettings_Company 
                                    WHERE DefaultFilterSettingsId = @DefaultFilterSettingsId
                                    AND PV.DefaultFilterSettings_Company.DomainId = @DomainId;
                                    
                                    SELECT FarmId 
                                    FROM PV.DefaultFilterSettings_Farm 
                                    WHERE DefaultFilterSettingsId = @DefaultFilterSettingsId
                                    AND PV.DefaultFilterSettings_Farm.DomainId = @DomainId;

                                    SELECT DISTINCT FarmGroupId as FarmGroupId
                                    FROM PV.Farm
                                    WHERE FarmId IN (SELECT FarmId 
                                        FROM PV.DefaultFilterSettings_Farm 
                                        WHERE DefaultFilterSettingsId = @DefaultFilterSettingsId
                                        AND PV.DefaultFilterSettings_Farm.DomainId = @DomainId); ";

                    // Runs only for a Labor request whose settings ended up with no farm group. It
                    // reads the FarmGroupId of the FarmLabor record whose FarmLaborId equals the
                    // user's thirdId, in the same domain.
                    const String queryStringFarmGroup = @"SELECT FarmGroupId as FarmGroupId
                                                FROM PV.FarmLabor
                                                WHERE FarmLaborId = @ThirdId
                                                AND DomainId = @DomainId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is added only when the query text references it. The IS NULL
                        // form needs no parameter, and a parameter the text never uses is not
                        // added.
                        if ((level == PVContextLevel.Labor) && (thirdId.HasValue))
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter(
                                                                "@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // If several rows match, each pass writes into the same object, which
                            // is created on the first row only. The fields therefore hold the
                            // values of the last row read. For example, with two matching rows,
                            // the second row's flags and ids remain.
                            while (reader.Read())
                            {
                                if (defaultFilterSettings == null)
                                {
                                    defaultFilterSettings = new DefaultFilterSettings();
                                }

                                // SettingsId is the row key. The link query below filters on it
                                // through @DefaultFilterSettingsId, so the lists belong to
                                // whichever row was read last.
                                defaultFilterSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                defaultFilterSettings.HarvestYearId =
                                            SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                                if (level == PVContextLevel.Client)
                                {
                                    // Gestion du cas des clients l'année de récolte prise en compte dans le filtre
                                    // par défaut est l'année de récolte non atributé
                                    defaultFilterSettings.HarvestYearId = Guid.Empty;
                                }
                                // The smallint flag becomes false for -1 and 0 and true for any
                                // other value. For example, 1 gives true, and 0 or -1 give false.
                                // Saving writes 1 or 0, so a stored -1 turns into 0 the next time
                                // these settings are saved.
                                Int16 isShowOnLoad = SqlQueryService.GetSmallIntFromDataReader(reader, "IsShowOnLoad");
                                if ((isShowOnLoad == -1) || (isShowOnLoad == 0))
                                {
                                    defaultFilterSettings.IsShowOnLoad = false;
                                }
                                else
                                {
                                    defaultFilterSettings.IsShowOnLoad = true;
                                }

                                // Follows the same rule as IsShowOnLoad: -1 and 0 read as false,
                                // anything else as true.
                                Int16 displayOnlyVisibleInList = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayOnlyVisibleInList");
                                if ((displayOnlyVisibleInList == -1) || (displayOnlyVisibleInList == 0))
                                {
                                    defaultFilterSettings.DisplayOnlyVisibleInList = false;
                                }
                                else
                                {
                                    defaultFilterSettings.DisplayOnlyVisibleInList = true;
                                }

                                // The integer id is formatted with the invariant culture, so 2
                                // becomes "2" whatever the thread culture is.
                                // EnumHelperPV.EnumValueOf then maps that text to a
                                // StartingScreen. Saving does the reverse with StringValueOf and
                                // Convert.ToInt32, which throws FormatException if the enum's
                                // string value is not numeric.
                                Int32 startingScreenId =
                                            SqlQueryService.GetIntFromDataReader(reader, "StartingScreenId");
                                defaultFilterSettings.StartingScreen =
                                            EnumHelperPV.EnumValueOf<StartingScreen>(
                                                startingScreenId.ToString(
                                                    CultureInfo.InvariantCulture));
                                // This column is nullable. NULL reads as false, just like -1 and
                                // 0, so a row without a value behaves as not always updated.
                                Int16? isSettingsAlwaysUpdated
                                    = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsSettingsAlwaysUpdated");
                                if ((isSettingsAlwaysUpdated == -1) || (isSettingsAlwaysUpdated == 0) || (isSettingsAlwaysUpdated == null))
                                {
                                    defaultFilterSettings.IsSettingsAlwaysUpdated = false;
                                }
                                else
                                {
                                    defaultFilterSettings.IsSettingsAlwaysUpdated = true;
                                }

                            }
                        }
                    }

                    // Runs only when the main row was found. It reads the domain-wide row (ThirdId
                    // IS NULL) even for a Labor request, so a user-level object carries the
                    // domain's mobile-only ids. If the domain-wide row does not exist, both fields
                    // keep the values the new object was created with.
                    if (defaultFilterSettings != null)
                    {
                        using (SqlCommand command = connectLocal.CreateSqlCommand(queryStringFillMobileOnly))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    defaultFilterSettings.MobileOnlyOADCustomerId =
                                        SqlQueryService.GetStringFromDataReader(
                                            reader, "MobileOnlyOADCustomerId");
                                    defaultFilterSettings.MobileOnlyCustomerId
                                        = SqlQueryService.GetStringFromDataReader(reader, "MobileOnlyCustomerId");
                                }
                            }
                        }
                    }

                    // Remplissage des entreprises et exploitations
                    if (defaultFilterSettings != null)
                    {
                        // This single command returns three result sets in a fixed order: company
                        // ids, farm ids, then the distinct farm groups of those farms. The reader
                        // must move through them with NextResult in that same order.
                        using (SqlCommand command = connectLocal.CreateSqlCommand(queryStringId))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(
                                SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", defaultFilterSettings.SettingsId));
                            // The domain value here comes from CreateDomainIdParameter, not from
                            // the domainId argument that the main SELECT used.
                            command.Parameters.Add(
                                SqlQueryService.CreateDomainIdParameter());
                            
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // A list is created only when its result set has a row. An
                                    // empty set therefore leaves CompanyIds, FarmIds or
                                    // FarmGroupIds null rather than empty. SaveDataBaseSettings
                                    // reads a null list as "leave the stored links unchanged".
                                    if (defaultFilterSettings.CompanyIds == null)
                                    {
                                        defaultFilterSettings.CompanyIds = new List<Guid>();
                                    }

                                    defaultFilterSettings.CompanyIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "CompanyId"));
                                }

                                // Moves the reader to the farm result set. Once the first set is
                                // exhausted, Read keeps returning false, so without this call the
                                // next loop would receive no rows.
                                reader.NextResult();

                                while (reader.Read())
                                {
                                    if (defaultFilterSettings.FarmIds == null)
                                    {
                                        defaultFilterSettings.FarmIds = new List<Guid>();
                                    }

                                    defaultFilterSettings.FarmIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmId"));
                                }
                                
                                // Moves to the farm-group set, which the SQL derives from PV.Farm
                                // for the farms just listed. For example, two linked farms in the
                                // same group give a single FarmGroupId because of DISTINCT.
                                reader.NextResult();

                                while (reader.Read())
                                {
                                    if (defaultFilterSettings.FarmGroupIds == null)
                                    {
                                        defaultFilterSettings.FarmGroupIds = new List<Guid>();
                                    }

                                    defaultFilterSettings.FarmGroupIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId"));
                                }
                            }
                        }
                    }

                    if (defaultFilterSettings != null)
                    {
                        // Fallback for a user-level request: when none of the linked farms
                        // supplied a group, the group of the user's FarmLabor record is used
                        // instead.
                        if (level == PVContextLevel.Labor && thirdId.HasValue)
                        {
                            Guid farmGroupId = Guid.Empty;
                            // A null list and an empty list are both treated as having no farm
                            // group.
                            if (defaultFilterSettings.FarmGroupIds == null || (defaultFilterSettings.FarmGroupIds != null && defaultFilterSettings.FarmGroupIds.Count == 0))
                            {
                                using (SqlCommand command = connectLocal.CreateSqlCommand(queryStringFarmGroup))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                                    using (SqlDataReader reader = command.ExecuteReader())
                                    {
                                        // If several FarmLabor rows come back, the last one read
                                        // wins. If none come back, farmGroupId stays Guid.Empty
                                        // and nothing is added below.
                                        while (reader.Read())
                                        {
                                            farmGroupId = SqlQueryService.GetGuidFromDataReader(
                                                reader, "FarmGroupId");
                                        }
                                    }
                                }

                                // Only a non-empty group is added, and the list is created if
                                // needed. When the fallback applies, FarmGroupIds ends with
                                // exactly that single entry, since it was null or empty before.
                                if (!GuidHelper.IsNullOrEmpty(farmGroupId))
                                {
                                    if (defaultFilterSettings.FarmGroupIds == null)
                                    {
                                        defaultFilterSettings.FarmGroupIds = new List<Guid>();
                                    }
                                    defaultFilterSettings.FarmGroupIds.Add(farmGroupId);
                                }
                            }
                        }
                    }
                    // Complete is called only when businessResult holds no violations. Otherwise
                    // the scope is disposed without committing, and the loaded object is still
                    // returned.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // The handler records the exception in businessResult. The method then returns
                    // null, the finally block still releases connectLocal, and the scope ends
                    // without Complete.
                    new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return defaultFilterSettings;
        }

        /// <summary>
        /// Saves settings for a domain and an optional user. It updates the matching row, inserts
        /// one if the update affected nothing, rewrites company and farm links for a user row, and
        /// merges the result of FarmRuleService.UpdateAMPConsult. Every command runs on one
        /// DataAccessSession, which is completed only when businessResult has no violations.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId,
                                                  SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The cast throws InvalidCastException when settings is another SettingsBase type. A
            // null settings gets through the cast and fails at the first property read below.
            DefaultFilterSettings defaultFilterSettings = (DefaultFilterSettings)settings;
            using (DataAccessSession<SqlDataExceptionHandler<SettingsBase>> dac = new DataAccessSession<SqlDataExceptionHandler<SettingsBase>>(connect, businessResult))
            {
                // CommandResult carries the number of affected rows. It is preset to 0, so the
                // insert branch runs when the update reports no row.
                DataAccessNonQueryResult result = new DataAccessNonQueryResult(businessResult);
                using (result)
                {
                    result.CommandResult = 0;
                    String queryString = @"UPDATE PV.DefaultFilterSettings SET
                            PV.DefaultFilterSettings.HarvestYearId = @HarvestYearId,
                            PV.DefaultFilterSettings.ThirdId = @ThirdId,
                            PV.DefaultFilterSettings.IsShowOnLoad = @IsShowOnLoad,
                            PV.DefaultFilterSettings.DisplayOnlyVisibleInList = @DisplayOnlyVisibleInList,
                            PV.DefaultFilterSettings.StartingScreenId = @StartingScreenId,
                            PV.DefaultFilterSettings.IsSettingsAlwaysUpdated = @IsSettingsAlwaysUpdated,
                            PV.DefaultFilterSettings.MobileOnlyOADCustomerId = @MobileOnlyOADCustomerId,
                            PV.DefaultFilterSettings.MobileOnlyCustomerId = @MobileOnlyCustomerId
                            WHERE DomainId = @DomainId ";

                    // A null thirdId targets the domain-wide row, while Guid.Empty is not null and
                    // uses the equality form. The SET clause also writes ThirdId = @ThirdId; that
                    // value equals the one in WHERE, so the key column keeps its value.
                    if (thirdId == null)
                    {
                        queryString += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        queryString += " AND ThirdId = @ThirdId;";
                    }

                    using (DataAccessCommand command = dac.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter(
                                                          "@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", defaultFilterSettings.HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsShowOnLoad", defaultFilterSettings.IsShowOnLoad ? 1 : 0));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayOnlyVisibleInList", defaultFilterSettings.DisplayOnlyVisibleInList ? 1 : 0));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@StartingScreenId", Convert.ToInt32(EnumHelperPV.StringValueOf(defaultFilterSettings.StartingScreen), CultureInfo.InvariantCulture)));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSettingsAlwaysUpdated", defaultFilterSettings.IsSettingsAlwaysUpdated ? 1 : 0));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@MobileOnlyOADCustomerId", defaultFilterSettings.MobileOnlyOADCustomerId, false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@MobileOnlyCustomerId", defaultFilterSettings.MobileOnlyCustomerId, false));
                        try
                        {
                            // ExecuteNonQuery returns a new DataAccessNonQueryResult. If it throws
                            // instead, result keeps CommandResult 0, and after the exception is
                            // recorded the INSERT branch below still runs.
                            result = command.ExecuteNonQuery();
                        }
                        catch (SqlException sqlEx)
                        {
                            new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(sqlEx, businessResult);
                        }
                    }

                    // Zero affected rows means no row exists for this domain and user, so one is
                    // created. For example, a user's first save updates 0 rows and inserts; the
                    // next save updates 1 row and skips the insert.
                    if (result.CommandResult == 0)
                    {
                        queryString = @"INSERT INTO PV.DefaultFilterSettings (Id, 
                                                                        ThirdId, 
                                                                        DomainId, 
                                                                        HarvestYearId, 
                                                                        IsShowOnLoad, 
                                                                        DisplayOnlyVisibleInList, 
                                                                        StartingScreenId,
                                                                        IsSettingsAlwaysUpdated,
                                                                        MobileOnlyOADCustomerId,
                                                                        MobileOnlyCustomerId)
                                    VALUES (@DefaultFilterSettingsId, 
                                            @ThirdId, 
                                            @DomainId, 
                                            @HarvestYearId, 
                                            @IsShowOnLoad,  
                                            @DisplayOnlyVisibleInList, 
                                            @StartingScreenId, 
                                            @IsSettingsAlwaysUpdated,
                                            @MobileOnlyOADCustomerId,
                                            @MobileOnlyCustomerId);";
                        
                        using (DataAccessCommand command = dac.CreateSqlCommand(queryString))
                        {
                            command.Parameters.Clear();
                            // The new row takes its Id from the object's SettingsId, so the caller
                            // supplies the key. The link rows written below use the same value.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", defaultFilterSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            // The insert takes the domainId argument, as the UPDATE above does.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", defaultFilterSettings.HarvestYearId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsShowOnLoad", defaultFilterSettings.IsShowOnLoad ? 1 : 0));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayOnlyVisibleInList", defaultFilterSettings.DisplayOnlyVisibleInList ? 1 : 0));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@StartingScreenId", Convert.ToInt32(EnumHelperPV.StringValueOf(defaultFilterSettings.StartingScreen), CultureInfo.InvariantCulture)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSettingsAlwaysUpdated", defaultFilterSettings.IsSettingsAlwaysUpdated ? 1 : 0));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@MobileOnlyOADCustomerId", defaultFilterSettings.MobileOnlyOADCustomerId, false));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@MobileOnlyCustomerId", defaultFilterSettings.MobileOnlyCustomerId, false));
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException sqlEx)
                            {
                                new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(sqlEx, businessResult);
                            }
                        }
                    }

                    // Company links are rewritten only for a user row (thirdId neither null nor
                    // empty) and only when CompanyIds is non-null. A null list leaves the stored
                    // links unchanged, an empty list deletes them all, and a list of n ids issues
                    // one INSERT per id.
                    if (!GuidHelper.IsNullOrEmpty(thirdId) && defaultFilterSettings.CompanyIds != null)
                    {
                        queryString = @"DELETE PV.DefaultFilterSettings_Company 
                                  WHERE DefaultFilterSettingsId = @DefaultFilterSettingsId
                                  AND PV.DefaultFilterSettings_Company.DomainId = @DomainId;";
                        using (DataAccessCommand command = dac.CreateSqlCommand(queryString))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(
                                SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", defaultFilterSettings.SettingsId));
                            command.Parameters.Add(
                                SqlQueryService.CreateDomainIdParameter());
                            // This DELETE and the INSERTs after it have no local try. An
                            // SqlException from them propagates out of the method through the
                            // using blocks instead of being recorded by the handler.
                            command.ExecuteNonQuery();

                        }
                        if (defaultFilterSettings.CompanyIds.Count > 0)
                        {
                            foreach (var companyId in defaultFilterSettings.CompanyIds)
                            {
                                // The link row repeats the domain value so that reads and deletes,
                                // which filter on DomainId, can find it again.
                                queryString = @"INSERT INTO PV.DefaultFilterSettings_Company 
                                    (DefaultFilterSettingsId, CompanyId, DomainId) 
                                    VALUES (@DefaultFilterSettingsId, @CompanyId, @DomainId);";
                                using (DataAccessCommand command = dac.CreateSqlCommand(queryString))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", defaultFilterSettings.SettingsId));
                                    command.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@CompanyId", companyId));
                                    command.Parameters.Add(
                                        SqlQueryService.CreateDomainIdParameter());
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // Farm links follow the same rule as company links: they change only for a
                    // user row, a null list keeps them, and an empty list removes them.
                    if (!GuidHelper.IsNullOrEmpty(thirdId) && defaultFilterSettings.FarmIds != null)
                    {
                        queryString = @"DELETE PV.DefaultFilterSettings_Farm 
                                  WHERE DefaultFilterSettingsId = @DefaultFilterSettingsId
                                  AND PV.DefaultFilterSettings_Farm.DomainId = @DomainId;";
                        using (DataAccessCommand command = dac.CreateSqlCommand(queryString))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(
                                SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", defaultFilterSettings.SettingsId));
                            command.Parameters.Add(
                                SqlQueryService.CreateDomainIdParameter());
                            command.ExecuteNonQuery();

                        }

                        if (defaultFilterSettings.FarmIds.Count > 0)
                        {
                            // Ids are inserted exactly as listed, with no duplicate check. A farm
                            // listed twice reaches the database twice.
                            foreach (var farmId in defaultFilterSettings.FarmIds)
                            {
                                queryString = @"INSERT INTO PV.DefaultFilterSettings_Farm 
                                    (DefaultFilterSettingsId, FarmId, DomainId) 
                                    VALUES (@DefaultFilterSettingsId, @FarmId, @DomainId);";
                                using (DataAccessCommand command = dac.CreateSqlCommand(queryString))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", defaultFilterSettings.SettingsId));
                                    command.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                                    command.Parameters.Add(
                                        SqlQueryService.CreateDomainIdParameter());
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // ajout des informations de compte AMP used pour les settings par défaut
                    businessResult.Merge(Core.Third.Farm.FarmRuleService.UpdateAMPConsult(defaultFilterSettings.MobileOnlyOADCustomerId, defaultFilterSettings.MobileOnlyCustomerId, dac.Connection));
                    
                    // The check also covers violations merged from UpdateAMPConsult. Without
                    // Complete, the main row, its links and the AMP update all end with the
                    // uncompleted session.
                    if (!businessResult.HasViolations())
                    {
                        dac.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the settings rows, and their links, of the given users in the current domain.
        /// Both connect and thirdIds must be non-null, and an empty list matches no row. A null
        /// businessResult is replaced by a local instance, which the caller does not receive
        /// because the parameter is passed by value.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Required joins an ambient transaction when one exists and otherwise starts one. The
            // three deletes therefore commit or are discarded together.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(
                TransactionScopeOption.Required))
            {
                try
                {
                    // The link-table deletes find their rows through the parent table's Id for the
                    // given users, so they must run before the parent delete. If the parents went
                    // first, the subqueries would match nothing and the links would stay.
                    String queryDefaultFilterSettings_Farm =
                        @"DELETE PV.DefaultFilterSettings_Farm 
                                                      WHERE PV.DefaultFilterSettings_Farm.DefaultFilterSettingsId IN 
                                                          (SELECT PV.DefaultFilterSettings.Id 
                                                            FROM PV.DefaultFilterSettings 
                                                            WHERE PV.DefaultFilterSettings.ThirdId IN (SELECT id FROM @thirdIds)
                                                            AND PV.DefaultFilterSettings.DomainId = @DomainId);";

                    String queryDefaultFilterSettings_Company = @"DELETE PV.DefaultFilterSettings_Company 
                                                        WHERE PV.DefaultFilterSettings_Company.DefaultFilterSettingsId IN 
                                                          (SELECT PV.DefaultFilterSettings.Id 
                                                            FROM PV.DefaultFilterSettings 
                                                            WHERE PV.DefaultFilterSettings.ThirdId IN (SELECT id FROM @thirdIds)
                                                            AND PV.DefaultFilterSettings.DomainId = @DomainId);";

                    String queryDefaultFilterSettings = @" DELETE PV.DefaultFilterSettings 
                                                  WHERE PV.DefaultFilterSettings.DomainId = @DomainId
                                                  AND PV.DefaultFilterSettings.ThirdId IN (SELECT id FROM @thirdIds);";

                    using (SqlCommand command = connect.CreateSqlCommand(queryDefaultFilterSettings_Farm))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The Guid list becomes a table-valued parameter, which the SQL reads as
                        // SELECT id FROM @thirdIds. The same parameter is built again for each of
                        // the three commands.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        command.ExecuteNonQuery();
                    }

                    // On supprime les associations entreprises / settings
                    using (SqlCommand command = connect.CreateSqlCommand(queryDefaultFilterSettings_Company))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        command.ExecuteNonQuery();
                    }

                    // On supprime ensuite les settings
                    using (SqlCommand command = connect.CreateSqlCommand(queryDefaultFilterSettings))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    // Commits only without violations. An exception caught below skips this call,
                    // so nothing from the three deletes is kept.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The exception is recorded and not rethrown, and the scope is disposed
                    // without Complete.
                    new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(e, businessResult);
                }
            }
        }

        /// <summary>
        /// Cleans up settings after items are removed. At Company or Farm level it deletes, for
        /// every settings row of the domain, the links to the given companies or farms. At
        /// HarvestYear level it repoints rows that used the given years. Both itemIds and the level
        /// must be non-null.
        /// </summary>
        public void DeleteItemsInSettings(
            List<Guid> itemIds, DeleteDefaultFilterLevel deleteDefaultFilterLevel, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(deleteDefaultFilterLevel, "deleteDefaultFilterLevel");
            ParameterHelper.CheckNullParameter(itemIds, "itemIds");

            // The harvest-year path returns before the null check below, so it substitutes a
            // local result when businessResult is null.
            if (deleteDefaultFilterLevel == DeleteDefaultFilterLevel.HarvestYear)
            {
                // The harvest-year branch passes deleted as true. It uses its own transaction and
                // connection, inside the static method.
                HarvestYearDeletedOrHidden(itemIds, true, businessResult ?? new BusinessResult());
                return;
            }

            /**************************************************************************************************
             * Suppression des associations "DefaultFilterSettings - Entreprise" quand une "Entreprise" est      *
             * supprimée ou "DefaultFilterSettings - Exploitation" quand une "Exploitation" est supprimée.        *
             **************************************************************************************************/
            
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives this cleanup its own transaction, independent of any ambient one.
            // It opens its own Connect, so the cleanup commits even if a caller's surrounding
            // transaction is later rolled back.
            using (TransactionScope transaction =
                TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    try
                    {
                        String queryString = String.Empty;

                        // The Company level removes the rows whose CompanyId is in itemIds,
                        // whichever user or domain-wide settings they belong to. The Farm level
                        // below does the same on the farm link table.
                        if (deleteDefaultFilterLevel == DeleteDefaultFilterLevel.Company)
                        {
                            // Suppression des associations DefaultFilterSettings - Entreprise
                            queryString = @" DELETE PV.DefaultFilterSettings_Company 
                                WHERE PV.DefaultFilterSettings_Company.DomainId = @DomainId
                                AND PV.DefaultFilterSettings_Company.CompanyId IN (SELECT id FROM @itemIds);";

                        }

                        if (deleteDefaultFilterLevel == DeleteDefaultFilterLevel.Farm)
                        {

                            // Suppression des associations DefaultFilterSettings - Exploitation
                            queryString = @" DELETE PV.DefaultFilterSettings_Farm 
                                WHERE PV.DefaultFilterSettings_Farm.DomainId = @DomainId
                                AND PV.DefaultFilterSettings_Farm.FarmId IN (SELECT id FROM @itemIds);";
                        }

                        // Suppression de l'association DefaultFilterSettings - Entreprise/Exploitation
                        using (
                            SqlCommand command =
                                connect.CreateSqlCommand(queryString))
                        {
                            // Ajout des paramètres de la requête
                            command.Parameters.Clear();
                            // Both parameters are matched by name, so the order in which they are
                            // added does not matter to the chosen DELETE text.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@itemIds", itemIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // Execution de la requête
                            command.ExecuteNonQuery();
                        }
                        // Commits the new transaction only when businessResult has no violations,
                        // which may include violations the caller passed in.
                        if (!businessResult.HasViolations())
                        {
                            transaction.Complete();
                        }
                    }
                    catch (SqlException e)
                    {
                        // The exception is recorded in businessResult and the new transaction is
                        // left uncommitted, without affecting the caller's transaction.
                        new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(e, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Mise à jour des paramètres utilisateurs lors de masquage ou déplacement d'une année de récolte en base locale
        /// </summary>
        /// <param name="itemIds">Année(s) à masquer</param>
        /// <param name="businessResult">Erreurs</param>
        /// <remarks>
        /// Si l'année de récolte est masqué et et dans les paramètres utilisateurs alors l'année les paramètres sont mises à jour en prenant l'année
        /// de récolte visible la plus récente.
        /// </remarks>
        public static void HarvestYearDeletedOrHidden(IList<Guid> itemIds, bool deleted, BusinessResult businessResult)
        {
            // RequiresNew again gives this update its own transaction. The method opens its own
            // Connect, so a caller needs no connection, and it can be called statically from
            // elsewhere.
            using (TransactionScope transaction =
                    TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    try
                    {
                        // Récupération de l'année de récolte par défaut
                        BusinessResult localBusinessResult;
                        Guid harvestYearId = Guid.Empty;
                        // LoadSettings from the base class is asked for the Domain level on this
                        // connection. Its BusinessResult stays in localBusinessResult and is not
                        // merged into businessResult. If nothing is loaded, harvestYearId remains
                        // Guid.Empty.
                        DefaultFilterSettings defaultFilter =
                            new DefaultFilterSettingsDalService().LoadSettings(
                                PVContextLevel.Domain, connect, out localBusinessResult
                                                              ) as DefaultFilterSettings;

                        if (defaultFilter != null)
                        {
                            harvestYearId = defaultFilter.HarvestYearId;
                        }

                        String queryString = string.Empty;

                        // Chooses the replacement year for rows whose HarvestYearId is in itemIds.
                        // Example: itemIds {Y1} with domain default Y2 moves rows from Y1 to Y2.
                        // If the default is unset or is itself Y1, rows move to the visible year
                        // with the highest YearId outside itemIds. If no such year exists, the
                        // subquery yields NULL.
                        if (harvestYearId != Guid.Empty && !itemIds.Contains(harvestYearId))
                        {
                            queryString = @"
UPDATE PV.DefaultFilterSettings
SET 
    HarvestYearId = @HarvestYearId
WHERE HarvestYearId IN (SELECT id FROM @itemIds) AND DomainId = @DomainId;";
                        }
                        else
                        {
                            queryString = @" 
UPDATE PV.DefaultFilterSettings
SET HarvestYearId = (
    SELECT TOP 1 Id 
    FROM PV.HarvestYear
	WHERE PV.HarvestYear.DomainId = @DomainId AND PV.HarvestYear.Id NOT IN (SELECT id FROM @itemIds) AND PV.HarvestYear.IsVisible = 1 
    ORDER BY PV.HarvestYear.YearId DESC)
WHERE HarvestYearId IN (SELECT id FROM @itemIds) AND DomainId = @DomainId;";
                        }

                        using (SqlCommand command = connect.CreateSqlCommand(queryString))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@itemIds", itemIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // @HarvestYearId is added whenever a domain default exists. The first
                            // query text, the only one that references it, is never chosen without
                            // a default.
                            if (harvestYearId != Guid.Empty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                            }

                            // Execution de la requête
                            command.ExecuteNonQuery();
                        }
                        // Commits only without violations in businessResult. Problems reported by
                        // the settings load went to the local result and do not block the commit.
                        if (!businessResult.HasViolations())
                        {
                            transaction.Complete();
                        }
                    }
                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(e, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the company links of the given users' settings rows with newCompanyIds. An
        /// empty thirdIds list does nothing, and an empty newCompanyIds only removes the existing
        /// links. All four arguments must be non-null.
        /// </summary>
        internal void UpdateDefaultFilterSettings_Company(List<Guid> thirdIds, List<Guid> newCompanyIds,
            Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(newCompanyIds, "newCompanyIds");
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            if (thirdIds.Count > 0)
            {
                // Required joins the caller's ambient transaction if one exists, so the delete and
                // all the inserts commit or roll back together.
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(
                    TransactionScopeOption.Required))
                {
                    try
                    {
                        // The join to the parent table selects links by the parent's ThirdId.
                        // Every current link of these users is removed before the new set is
                        // written, so the result is a replacement and not a merge.
                        string queryDeleteDefaultFilterSettings_Company = @"DELETE PV.DefaultFilterSettings_Company 
                                                FROM PV.DefaultFilterSettings_Company 
                                                INNER JOIN PV.DefaultFilterSettings ON PV.DefaultFilterSettings.Id = PV.DefaultFilterSettings_Company.DefaultFilterSettingsId 
                                                WHERE PV.DefaultFilterSettings_Company.DomainId = @DomainId 
                                                AND PV.DefaultFilterSettings.ThirdId IN (SELECT id FROM @ThirdIds); ";

                        // Suppression de tous les DefaultFilterSettings_Companies qui existent déjà (à cause du refresh)
                        using (SqlCommand command =
                            connect.CreateSqlCommand(queryDeleteDefaultFilterSettings_Company))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

                            command.ExecuteNonQuery();
                        }

                        if (newCompanyIds.Count > 0)
                        {
                            // INSERT ... SELECT takes the settings Id from the user's own row. A
                            // user without a settings row gets no link and no error, and a user
                            // with one row gets one link per company.
                            String insertDefaultFilterSettings_Company =
                                @"INSERT INTO PV.DefaultFilterSettings_Company
                                                    SELECT PV.DefaultFilterSettings.Id, @CompanyId, @DomainId
                                                    FROM PV.DefaultFilterSettings
                                                    WHERE PV.DefaultFilterSettings.ThirdId = @ThirdId
                                                    AND PV.DefaultFilterSettings.DomainId = @DomainId; "; //to avoid linked server usage

                            // Runs one command per user and company pair. For example, 2 users and
                            // 3 companies run 6 inserts and produce at most 6 links.
                            foreach (Guid id in thirdIds)
                            {
                                foreach (Guid companyIdActive in newCompanyIds)
                                {
                                    using (SqlCommand command = connect.CreateSqlCommand(insertDefaultFilterSettings_Company))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId",
                                                                                                    id));
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId",
                                                                                                   companyIdActive));

                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                        }

                        if (!businessResult.HasViolations())
                        {
                            ts.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Unlike the other methods here, the exception is rethrown after being
                        // recorded, so the caller sees it. The scope ends without Complete.
                        new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(ex, businessResult);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Loads settings for client-level use and device synchronisation. The main query creates
        /// one object per returned row. Each object then receives its company, farm and farm-group
        /// ids, with the FarmLabor fallback for user rows. The method returns null after an
        /// SqlException, and otherwise a collection that may be empty.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId,
                                                                           Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.ForDeviceSynchro);
            businessResult = new BusinessResult();
            SettingsBaseCollection defaultFilterSettingsCollectionToReturn = new SettingsBaseCollection();
            SettingsBaseCollection settingsTemp = new SettingsBaseCollection();
            DefaultFilterSettings defaultFilterSettings = null;
            Connect connectLocal = null;
            // The domain comes from ServiceContext.Current, not from an argument. The link queries
            // below get their domain through CreateDomainIdParameter.
            Int32 domainId = ServiceContext.Current.DomainId;
            String filterDomainId = string.Empty;
            // The sync action is read once here. It decides further down which sync-context id is
            // reset before the rows are read.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();


            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(
                DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    #region SELECT

                    // Device synchronisation with a DeviceSyncFilter takes a three-step fallback.
                    // It returns the user's own row if one exists for @ThirdId. Otherwise it
                    // returns the domain-wide row (ThirdId IS NULL). If neither exists, it returns
                    // every row of the domain given by @LanlavikDomainId. The branches are
                    // exclusive, so at most one tier's rows come back.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.ForDeviceSynchro
                            && filterBase.SyncFilter is DeviceSyncFilter)
                    {
                        // s'il on filterSettings avec le bon thirdId
                        filterDomainId += @" IF EXISTS(
                                            SELECT 
                                                PV.DefaultFilterSettings.Id,
                                                PV.DefaultFilterSettings.HarvestYearId,
                                                PV.DefaultFilterSettings.IsShowOnLoad,
                                                PV.DefaultFilterSettings.DisplayOnlyVisibleInList,
                                                PV.DefaultFilterSettings.IsSettingsAlwaysUpdated,
                                                PV.DefaultFilterSettings.StartingScreenId,
                                                PV.DefaultFilterSettings.ThirdId
                                            FROM
                                                PV.DefaultFilterSettings
                                            WHERE
                                                PV.DefaultFilterSettings.DomainId = @DomainId
                                                AND
                                                PV.DefaultFilterSettings.ThirdId = @ThirdId
                                )
                                BEGIN
                                        SELECT 
                                            PV.DefaultFilterSettings.Id,
                                            PV.DefaultFilterSettings.HarvestYearId,
                                            PV.DefaultFilterSettings.IsShowOnLoad,
                                            PV.DefaultFilterSettings.DisplayOnlyVisibleInList,
                                            PV.DefaultFilterSettings.IsSettingsAlwaysUpdated,
                                            PV.DefaultFilterSettings.StartingScreenId,
                                            PV.DefaultFilterSettings.ThirdId
                                        FROM
                                            PV.DefaultFilterSettings
                                        WHERE
                                            PV.DefaultFilterSettings.DomainId = @DomainId
                                            AND
                                            PV.DefaultFilterSettings.ThirdId = @ThirdId
                                END

                                ELSE

                                BEGIN
                                    IF EXISTS(
                                                SELECT 
                                                    PV.DefaultFilterSettings.Id,
                                                    PV.DefaultFilterSettings.HarvestYearId,
                                                    PV.DefaultFilterSettings.IsShowOnLoad,
                                                    PV.DefaultFilterSettings.DisplayOnlyVisibleInList,
                                                    PV.DefaultFilterSettings.IsSettingsAlwaysUpdated,
                                                    PV.DefaultFilterSettings.StartingScreenId,
                                                    PV.DefaultFilterSettings.ThirdId
                                                FROM
                                                    PV.DefaultFilterSettings
                                                WHERE
                                                    PV.DefaultFilterSettings.DomainId = @DomainId
                                                    AND
                                                    PV.DefaultFilterSettings.ThirdId IS NULL
                                            )
                                            BEGIN
                                                    SELECT 
                                                        PV.DefaultFilterSettings.Id,
                                                        PV.DefaultFilterSettings.HarvestYearId,
                                                        PV.DefaultFilterSettings.IsShowOnLoad,
                                                        PV.DefaultFilterSettings.DisplayOnlyVisibleInList,
                                                        PV.DefaultFilterSettings.IsSettingsAlwaysUpdated,
                                                        PV.DefaultFilterSettings.StartingScreenId,
                                                        PV.DefaultFilterSettings.ThirdId
                                                    FROM
                                                        PV.DefaultFilterSettings
                                                    WHERE
                                                        PV.DefaultFilterSettings.DomainId = @DomainId
                                                        AND
                                                        PV.DefaultFilterSettings.ThirdId IS NULL
                                            END
                                    ELSE
                                            BEGIN
                                                    SELECT 
                                                        PV.DefaultFilterSettings.Id,
                                                        PV.DefaultFilterSettings.HarvestYearId,
                                                        PV.DefaultFilterSettings.IsShowOnLoad,
                                                        PV.DefaultFilterSettings.DisplayOnlyVisibleInList,
                                                        PV.DefaultFilterSettings.IsSettingsAlwaysUpdated,
                                                        PV.DefaultFilterSettings.StartingScreenId,
                                                        PV.DefaultFilterSettings.ThirdId
                                                    FROM
                                                        PV.DefaultFilterSettings
                                                    WHERE
                                                        PV.DefaultFilterSettings.DomainId = @LanlavikDomainId 
                                            END
                                END ";
                    }
                    else
                    {
                        // On this path both the user's row and the domain-wide row come back, so
                        // up to two objects are returned. SELECT, FROM and WHERE carry an @ prefix
                        // in this text. The text is passed to SqlQueryService.CompleteQuery, with
                        // the table name and key column, before execution.
                        filterDomainId += @"@SELECT
                                            PV.DefaultFilterSettings.Id,
                                            PV.DefaultFilterSettings.HarvestYearId,
                                            PV.DefaultFilterSettings.IsShowOnLoad,
                                            PV.DefaultFilterSettings.DisplayOnlyVisibleInList,
                                            PV.DefaultFilterSettings.IsSettingsAlwaysUpdated,
                                            PV.DefaultFilterSettings.StartingScreenId,
                                            PV.DefaultFilterSettings.ThirdId
                                    @FROM
                                            PV.DefaultFilterSettings
                                    @WHERE
                                            PV.DefaultFilterSettings.DomainId = @DomainId
                                            AND
                                            (PV.DefaultFilterSettings.ThirdId = @ThirdId
                                            OR
                                            PV.DefaultFilterSettings.ThirdId IS NULL) ; "; //To avoid linked serveur usage
                    }

                    // Returns the same three result sets as the link query in
                    // LoadDataBaseSettings: companies, farms, then the distinct farm groups of
                    // those farms. They are consumed in that order with NextResult.
                    String queryStringCompanies_Farms =
                        @"SELECT
                                                                    PV.DefaultFilterSettings_Company.CompanyId 
                                                                FROM
                                                                    PV.DefaultFilterSettings_Company 
                                                                WHERE
                                                                    PV.DefaultFilterSettings_Company.DefaultFilterSettingsId = @DefaultFilterSettingsId
                                                                    AND
                                                                    PV.DefaultFilterSettings_Company.DomainId = @DomainId;
                                    
                                                                SELECT
                                                                    PV.DefaultFilterSettings_Farm.FarmId 
                                                                FROM
                                                                    PV.DefaultFilterSettings_Farm 
                                                                WHERE
                                                                    PV.DefaultFilterSettings_Farm.DefaultFilterSettingsId = @DefaultFilterSettingsId
                                                                    AND
                                                                    PV.DefaultFilterSettings_Farm.DomainId = @DomainId;

                                                                SELECT DISTINCT
                                                                    PV.Farm.FarmGroupId
                                                                FROM
                                                                    PV.Farm
                                                                WHERE
                                                                    PV.Farm.FarmId IN (SELECT PV.DefaultFilterSettings_Farm.FarmId 
                                                                                       FROM PV.DefaultFilterSettings_Farm 
                                                                                       WHERE
                                                                                            PV.DefaultFilterSettings_Farm.DefaultFilterSettingsId = @DefaultFilterSettingsId
                                                                                            AND
                                                                                            PV.DefaultFilterSettings_Farm.DomainId = @DomainId); ";

                    // The FarmLabor lookup used when an object with a user ThirdId ends up with no
                    // farm group after the link query.
                    String queryRecoverFarmGroupForLApps =
                        @"SELECT
                                                    PV.FarmLabor.FarmGroupId
                                                FROM
                                                    PV.FarmLabor
                                                WHERE
                                                    PV.FarmLabor.FarmLaborId = @ThirdId
                                                    AND
                                                    PV.FarmLabor.DomainId = @DomainId; ";
                    
                    #endregion


                    #region Execute

                    using (SqlCommand command = connectLocal.CreateSqlCommand(filterDomainId))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // The same device-sync test that chose the query text is repeated here and
                        // below, so text, parameters and post-processing stay paired.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.ForDeviceSynchro
                            && filterBase.SyncFilter is DeviceSyncFilter)
                        {
                            // @LanlavikDomainId only appears in the device-sync text, so it is
                            // added only on that path. The other text would not reference it.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        }

                        // A null or empty thirdId is sent as a NULL @ThirdId. Under SQL's usual
                        // NULL comparison, ThirdId = NULL matches nothing. The non-device query
                        // then returns only the domain-wide row, and the device query skips its
                        // first tier.
                        if (thirdId.HasValue
                                && thirdId.Value != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // For device synchronisation, the sync-context id for the current action
                        // is set to the text form of Guid.Empty before the rows are read. Only
                        // Insert and Update actions are reset, and any other action leaves the
                        // context untouched.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.ForDeviceSynchro)
                        {
                            if (syncAction == SyncAction.Insert)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }

                            if (syncAction == SyncAction.Update)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }

                        // Each query text is paired with its own helper: the device-sync text goes
                        // through UnmarkMainSqlWord, and the text with @-prefixed keywords goes
                        // through CompleteQuery. Swapping the pairing would send a text to a
                        // helper meant for the other form.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.ForDeviceSynchro
                            && filterBase.SyncFilter is DeviceSyncFilter)
                        {
                            SqlQueryService.UnmarkMainSqlWord(command);
                        }
                        else
                        {
                            SqlQueryService.CompleteQuery(command, "PV.DefaultFilterSettings", "Id");
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Unlike LoadDataBaseSettings, each row creates a new object, so
                                // the user row and the domain-wide row stay separate.
                                // HarvestYearId is kept for every level here.
                                defaultFilterSettings = new DefaultFilterSettings();
                                // SettingsId is read through SyncSqlQueryService.GetEntityId, not
                                // through the plain Guid reader used for the other columns.
                                defaultFilterSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                defaultFilterSettings.HarvestYearId =
                                            SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");

                                Int32 startingScreenId =
                                            SqlQueryService.GetIntFromDataReader(reader, "StartingScreenId");
                                defaultFilterSettings.StartingScreen =
                                            EnumHelperPV.EnumValueOf<StartingScreen>(
                                                startingScreenId.ToString(
                                                    CultureInfo.InvariantCulture));
                                // The flags follow the same rules as in LoadDataBaseSettings: -1
                                // and 0 read as false, and a NULL IsSettingsAlwaysUpdated also
                                // reads as false.
                                Int16 isShowOnLoad = SqlQueryService.GetSmallIntFromDataReader(reader, "IsShowOnLoad");
                                if ((isShowOnLoad == -1) || (isShowOnLoad == 0))
                                {
                                    defaultFilterSettings.IsShowOnLoad = false;
                                }
                                else
                                {
                                    defaultFilterSettings.IsShowOnLoad = true;
                                }

                                Int16 displayOnlyVisibleInList = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayOnlyVisibleInList");
                                if ((displayOnlyVisibleInList == -1) || (displayOnlyVisibleInList == 0))
                                {
                                    defaultFilterSettings.DisplayOnlyVisibleInList = false;
                                }
                                else
                                {
                                    defaultFilterSettings.DisplayOnlyVisibleInList = true;
                                }

                                Int16? isSettingsAlwaysUpdated
                                    = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsSettingsAlwaysUpdated");
                                if ((isSettingsAlwaysUpdated == -1) || (isSettingsAlwaysUpdated == 0)
                                        || (isSettingsAlwaysUpdated == null))
                                {
                                    defaultFilterSettings.IsSettingsAlwaysUpdated = false;
                                }
                                else
                                {
                                    defaultFilterSettings.IsSettingsAlwaysUpdated = true;
                                }
                                
                                // This overwrites the thirdId argument with each row's ThirdId.
                                // After the loop it holds the value from the last row read. The
                                // farm-group fallback further down uses each object's own ThirdId.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                                if (thirdId.HasValue
                                        && thirdId.Value != Guid.Empty)
                                {
                                    // The object's ThirdId is set only for a non-empty value. A
                                    // domain-wide row keeps its default ThirdId, so the fallback
                                    // below treats it as having no user.
                                    defaultFilterSettings.ThirdId = thirdId.Value;
                                }
                                
                                settingsTemp.Add(defaultFilterSettings);
                            }
                        }
                    }
                    

                    if (settingsTemp != null  && settingsTemp.Count > 0)
                    {
                        // The link queries run only after the main reader is closed, so at most
                        // one reader is open on connectLocal at a time.
                        foreach (DefaultFilterSettings settings in settingsTemp)
                        {
                            if (settings != null)
                            {
                                // One command per object. With two objects, a user row and the
                                // domain-wide row, the three-result query runs twice, once per
                                // SettingsId.
                                using (SqlCommand command = connectLocal.CreateSqlCommand(queryStringCompanies_Farms))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId",
                                                                            settings.SettingsId));
                                    command.Parameters.Add(
                                        SqlQueryService.CreateDomainIdParameter());
                                    
                                    using (SqlDataReader readerCompanyIdFarmId = command.ExecuteReader())
                                    {
                                        while (readerCompanyIdFarmId.Read())
                                        {
                                            if (settings.CompanyIds == null)
                                            {
                                                settings.CompanyIds = new List<Guid>();
                                            }

                                            Guid companyId = SqlQueryService.GetGuidFromDataReader(readerCompanyIdFarmId,
                                                                                      "CompanyId");
                                            // The Contains checks skip repeated ids; for example,
                                            // a company linked twice to the same row appears once.
                                            // LoadDataBaseSettings adds ids without this check.
                                            if (!settings.CompanyIds.Contains(companyId))
                                            {
                                                settings.CompanyIds.Add(companyId);
                                            }
                                        }

                                        // Moves to the farm set. Without NextResult, Read would
                                        // stay false after the company rows and the farm loop
                                        // would read nothing.
                                        readerCompanyIdFarmId.NextResult();

                                        while (readerCompanyIdFarmId.Read())
                                        {
                                            if (settings.FarmIds == null)
                                            {
                                                settings.FarmIds = new List<Guid>();
                                            }

                                            Guid farmId = SqlQueryService.GetGuidFromDataReader(readerCompanyIdFarmId,
                                                                                           "FarmId");
                                            if (!settings.FarmIds.Contains(farmId))
                                            {
                                                settings.FarmIds.Add(farmId);
                                            }
                                        }

                                        // Moves to the distinct farm groups of the farms just
                                        // read.
                                        readerCompanyIdFarmId.NextResult();
                                        
                                        while (readerCompanyIdFarmId.Read())
                                        {
                                            if (settings.FarmGroupIds == null)
                                            {
                                                settings.FarmGroupIds = new List<Guid>();
                                            }

                                            Guid farmGroupId = SqlQueryService.GetGuidFromDataReader(readerCompanyIdFarmId,
                                                                                           "FarmGroupId");
                                            if (!settings.FarmGroupIds.Contains(farmGroupId))
                                            {
                                                settings.FarmGroupIds.Add(farmGroupId);
                                            }
                                        }
                                    }
                                }

                                // This fallback only runs for an object whose own row carried a
                                // user id and that has no farm groups.
                                if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                {
                                    Guid farmGroupId = Guid.Empty;
                                    // A null list and an empty list both count as having no farm
                                    // group, so the FarmLabor lookup runs in either case.
                                    if (settings.FarmGroupIds == null || (settings.FarmGroupIds != null && settings.FarmGroupIds.Count == 0))
                                    {
                                        using (SqlCommand command = connectLocal.CreateSqlCommand(queryRecoverFarmGroupForLApps))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", settings.ThirdId));
                                            using (SqlDataReader reader = command.ExecuteReader())
                                            {
                                                // If the FarmLabor lookup returns several rows, the
                                                // last one read wins. If it returns none,
                                                // farmGroupId stays empty and nothing is added.
                                                while (reader.Read())
                                                {
                                                    farmGroupId = SqlQueryService.GetGuidFromDataReader(
                                                        reader, "FarmGroupId");
                                                }
                                            }
                                        }

                                        if (!GuidHelper.IsNullOrEmpty(farmGroupId))
                                        {
                                            if (settings.FarmGroupIds == null)
                                            {
                                                settings.FarmGroupIds = new List<Guid>();
                                            }

                                            if (!settings.FarmGroupIds.Contains(farmGroupId))
                                            {
                                                settings.FarmGroupIds.Add(farmGroupId);
                                            }
                                        }
                                    }
                                }

                                // Every non-null object is returned, whether or not it received
                                // any links or a farm group.
                                defaultFilterSettingsCollectionToReturn.Add(settings);
                            }
                        }
                    }

                    #endregion
                    
                    // Commits only without violations. The collection is returned in either case,
                    // since the return follows the using block.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(sqlEx, businessResult);
                    // The exception is recorded. The method returns null, connectLocal is released
                    // in finally, and the scope ends without Complete.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return defaultFilterSettingsCollectionToReturn;
        }

        /// <summary>
        /// Writes settings received through synchronisation. The current SyncAction decides the
        /// work: Update rewrites existing rows, Insert creates new ones, and any other action
        /// writes nothing although the scope still completes. Each element has its own try, so an
        /// SqlException on one element is recorded and the loop goes on. The MobileOnly columns are
        /// not written here.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();
            Connect connectLocal = null;
            Int32 commandResult;
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(
                DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Obtained inside the outer try, so a failure here is caught by the outer
                    // handler, and the finally block still runs.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    if (syncAction == SyncAction.Update)
                    {
                        // The foreach casts each element to DefaultFilterSettings and throws
                        // InvalidCastException for any other SettingsBase type. Null elements are
                        // skipped.
                        foreach (DefaultFilterSettings settings in settingsBases)
                        {
                            if (settings != null)
                            {
                                try
                                {
                                    string queryString = @"UPDATE PV.DefaultFilterSettings
                                              SET
                                                    PV.DefaultFilterSettings.HarvestYearId = @HarvestYearId,
                                                    PV.DefaultFilterSettings.ThirdId = @ThirdId,
                                                    PV.DefaultFilterSettings.IsShowOnLoad = @IsShowOnLoad,
                                                    PV.DefaultFilterSettings.DisplayOnlyVisibleInList = @DisplayOnlyVisibleInList,
                                                    PV.DefaultFilterSettings.IsSettingsAlwaysUpdated = @IsSettingsAlwaysUpdated,
                                                    PV.DefaultFilterSettings.StartingScreenId = @StartingScreenId
                                              WHERE
                                                    DomainId = @DomainId ";
                                    // The row is matched by domain and user. An empty ThirdId
                                    // targets the domain-wide row. SettingsId is not part of the
                                    // WHERE clause, so the incoming Id need not equal the stored
                                    // one.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        queryString += " AND ThirdId = @ThirdId ; ";
                                    }
                                    else
                                    {
                                        queryString += " AND ThirdId IS NULL ; ";
                                    }
                                    //To avoid linked server usage
                                    using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            command.Parameters.Add(
                                                SqlQueryService.CreateNullableGuidParameter("@ThirdId",
                                                                                            settings.ThirdId));
                                        }
                                        else
                                        {
                                            command.Parameters.Add(
                                                SqlQueryService.CreateNullableGuidParameter("@ThirdId",
                                                                                            null));
                                        }

                                        command.Parameters.Add(
                                            SqlQueryService.CreateGuidParameter("@HarvestYearId",
                                                                                settings.HarvestYearId));
                                        command.Parameters.Add(
                                            SqlQueryService.CreateIntParameter("@IsShowOnLoad",
                                                                               settings.IsShowOnLoad ? 1 : 0));
                                        command.Parameters.Add(
                                            SqlQueryService.CreateIntParameter("@DisplayOnlyVisibleInList",
                                                                               settings.DisplayOnlyVisibleInList
                                                                                   ? 1
                                                                                   : 0));
                                        command.Parameters.Add(
                                            SqlQueryService.CreateIntParameter("@IsSettingsAlwaysUpdated",
                                                                               settings.IsSettingsAlwaysUpdated
                                                                                   ? 1
                                                                                   : 0));
                                        command.Parameters.Add(
                                            SqlQueryService.CreateIntParameter("@StartingScreenId",
                                                                               Convert.ToInt32(EnumHelperPV.StringValueOf(settings.StartingScreen),
                                                                                               CultureInfo.InvariantCulture)));

                                        // The command is passed with this class's SyncConcept to
                                        // UseContextInQuery before execution, and the Insert path
                                        // does the same.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                        
                                        commandResult = command.ExecuteNonQuery();
                                    }
                                    // Links are rewritten only when the update touched a row. If
                                    // no row matched, the element creates nothing and its links
                                    // are left as they are.
                                    if (commandResult > 0)
                                    {
                                        #region Sous table DefaultFilterSettings_Company

                                        // For a user row with a non-null list, the link rows are
                                        // found through the parent's ThirdId and the HarvestYearId
                                        // just written, not through SettingsId. Example: after the
                                        // user's row is set to year Y, only links of the row with
                                        // that ThirdId and HarvestYearId Y are replaced.
                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId) && settings.CompanyIds != null)
                                        {
                                            queryString =
                                              @"  DELETE DFSC
                                                        FROM PV.DefaultFilterSettings_Company DFSC
                                                        INNER JOIN PV.DefaultFilterSettings DFS ON DFS.DomainId = DFSC.DomainId AND DFS.Id = DFSC.DefaultFilterSettingsId
                                                        WHERE DFS.ThirdId = @ThirdId
                                                        AND DFS.HarvestYearId = @HarvestYearId
                                                        AND DFSC.DomainId = @DomainId;";
                                            //to avoid linked server usage
                                            using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                            {
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateDomainIdParameter());
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateGuidParameter("@HarvestYearId",
                                                                                        settings.HarvestYearId));
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateGuidParameter("@ThirdId",
                                                                                        settings.ThirdId));

                                                command.ExecuteNonQuery();

                                            }
                                            // Runs one INSERT ... SELECT per company. If no parent
                                            // row has this ThirdId and HarvestYearId, the SELECT
                                            // is empty and nothing is inserted.
                                            if (settings.CompanyIds.Count > 0)
                                            {
                                                foreach (Guid companyId in settings.CompanyIds)
                                                {
                                                    queryString =
                                                        @"INSERT INTO PV.DefaultFilterSettings_Company (DefaultFilterSettingsId, CompanyId, DomainId) 
                                                                SELECT DFS.Id, @CompanyId, @DomainId
                                                                FROM PV.DefaultFilterSettings DFS
                                                                WHERE DFS.ThirdId = @ThirdId
                                                                AND DFS.HarvestYearId = @HarvestYearId
                                                                AND DFS.DomainId = @DomainId;"; //to avoid linked server usage

                                                    //to avoid linked server usage
                                                    using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                                    {
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateGuidParameter("@CompanyId", companyId));
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateGuidParameter("@ThirdId", settings.ThirdId));
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateGuidParameter("@HarvestYearId", settings.HarvestYearId));
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateDomainIdParameter());
                                                        command.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                        }

                                        #endregion

                                        #region Sous table DefaultFilterSettings_Farm

                                        // Farm links follow the same rule as company links: only
                                        // for a user row with a non-null list, located by ThirdId
                                        // and HarvestYearId.
                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId) && settings.FarmIds != null)
                                        {
                                            queryString =
                                                @"  DELETE DFSF
                                                        FROM PV.DefaultFilterSettings_Farm DFSF
                                                        INNER JOIN PV.DefaultFilterSettings DFS ON DFS.DomainId = DFSF.DomainId AND DFS.Id = DFSF.DefaultFilterSettingsId
                                                        WHERE DFS.ThirdId = @ThirdId
                                                        AND DFS.HarvestYearId = @HarvestYearId
                                                        AND DFSF.DomainId = @DomainId;";
                                            using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                            {
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateDomainIdParameter());
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateGuidParameter("@HarvestYearId",
                                                                                        settings.HarvestYearId));
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateGuidParameter("@ThirdId",
                                                                                        settings.ThirdId));
                                                command.Parameters.Add(
                                                    SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId",
                                                                                        settings.SettingsId));
                                                command.ExecuteNonQuery();

                                            }
                                            // Deuxième select nécessaire à cause du droit sur le serveur
                                            if (settings.FarmIds.Count > 0)
                                            {
                                                // One INSERT per farm, with no duplicate check, so a
                                                // repeated FarmId is inserted as often as it is
                                                // listed.
                                                foreach (Guid farmId in settings.FarmIds)
                                                {

                                                    queryString =
                                                    @"  INSERT INTO PV.DefaultFilterSettings_Farm (DefaultFilterSettingsId, FarmId, DomainId) 
                                                                SELECT DFS.Id, @FarmId, @DomainId
                                                                FROM PV.DefaultFilterSettings DFS
                                                                WHERE DFS.ThirdId = @ThirdId
                                                                AND DFS.HarvestYearId = @HarvestYearId
                                                                AND DFS.DomainId = @DomainId;";

                                                    //to avoid linked server usage
                                                    using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                                    {
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateDomainIdParameter());
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateGuidParameter("@ThirdId", settings.ThirdId));
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateGuidParameter("@HarvestYearId", settings.HarvestYearId));
                                                        command.Parameters.Add(
                                                            SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                                                        
                                                        command.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                        }

                                        #endregion
                                    }
                                }
                                catch (SqlException sqlEx)
                                {
                                    // The failure of this element is recorded and the loop
                                    // continues. If the handler adds a violation, the final check
                                    // skips Complete, and no element's writes are committed,
                                    // including earlier successful ones.
                                    new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(sqlEx, businessResult);
                                }
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Insert)
                    {
                        foreach (DefaultFilterSettings settings in settingsBases)
                        {
                            if (settings != null)
                            {
                                try
                                {
                                    // The incoming SettingsId becomes the row Id. The links below
                                    // are keyed directly by that Id, not by ThirdId and
                                    // HarvestYearId as on the update path.
                                    String queryString = @"INSERT INTO PV.DefaultFilterSettings (
                                                        Id,
                                                        ThirdId,
                                                        DomainId, 
                                                        HarvestYearId,
                                                        IsShowOnLoad, 
                                                        DisplayOnlyVisibleInList,
                                                        IsSettingsAlwaysUpdated, 
                                                        StartingScreenId)
                                                VALUES (
                                                        @DefaultFilterSettingsId,
                                                        @ThirdId,
                                                        @DomainId, 
                                                        @HarvestYearId,
                                                        @IsShowOnLoad,  
                                                        @DisplayOnlyVisibleInList,
                                                        @IsSettingsAlwaysUpdated,
                                                        @StartingScreenId);";

                                    using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());


                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            command.Parameters.Add(
                                                SqlQueryService.CreateNullableGuidParameter("@ThirdId",
                                                                                            settings.ThirdId));
                                        }
                                        else
                                        {
                                            command.Parameters.Add(
                                                SqlQueryService.CreateNullableGuidParameter("@ThirdId",
                                                                                            null));
                                        }

                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId",
                                                                             settings.SettingsId));
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId",
                                                                             settings.HarvestYearId));
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsShowOnLoad",
                                                                            settings.IsShowOnLoad ? 1 : 0));
                                        command.Parameters.Add(
                                            SqlQueryService.CreateIntParameter(
                                                "@DisplayOnlyVisibleInList",
                                                settings.DisplayOnlyVisibleInList ? 1 : 0));
                                        command.Parameters.Add(
                                            SqlQueryService.CreateIntParameter("@IsSettingsAlwaysUpdated",
                                                                               settings.IsSettingsAlwaysUpdated
                                                                                   ? 1
                                                                                   : 0));
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@StartingScreenId",
                                                                    Convert.ToInt32(EnumHelperPV.StringValueOf(settings.StartingScreen),
                                                                    CultureInfo.InvariantCulture)));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                        command.ExecuteNonQuery();
                                    }

                                    // For a user row with a non-null list, the existing company
                                    // links of this Id are deleted and then inserted one by one. A
                                    // null list leaves them, and an empty list leaves none.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId) && settings.CompanyIds != null)
                                    {
                                        queryString =
                                            "DELETE PV.DefaultFilterSettings_Company \r\n" +
                                            "                                                  WHERE\r\n" +
                                            "                                                        DefaultFilterSettingsId = @DefaultFilterSettingsId\r\n" +
                                            "                                                        AND\r\n" +
                                            "                                                        PV.DefaultFilterSettings_Company.DomainId = @DomainId ; ";


                                        //to avoid linked server usage
                                        using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command.Parameters.Add(
                                                SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", settings.SettingsId));

                                            command.ExecuteNonQuery();
                                        }

                                        if (settings.CompanyIds.Count > 0)
                                        {
                                            foreach (Guid companyId in settings.CompanyIds)
                                            {
                                                
                                                // The text is built with explicit CRLF line breaks.
                                                // SQL Server treats them as whitespace, so the
                                                // command is the same as a single-line INSERT.
                                                queryString = 
                                                    "INSERT INTO PV.DefaultFilterSettings_Company \r\n" +
                                                    "                                                                (DefaultFilterSettingsId,\r\n" +
                                                    "                                                                CompanyId,\r\n" +
                                                    "                                                                DomainId) \r\n" +
                                                    "                                                          VALUES (\r\n" +
                                                    "                                                                @DefaultFilterSettingsId,\r\n" +
                                                    "                                                                @CompanyId,\r\n" +
                                                    "                                                                @DomainId);";


                                                //to avoid linked server usage
                                                using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                                {
                                                    command.Parameters.Clear();
                                                    command.Parameters.Add(
                                                        SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", settings.SettingsId));
                                                    command.Parameters.Add(
                                                        SqlQueryService.CreateGuidParameter("@CompanyId", companyId));
                                                    command.Parameters.Add(
                                                        SqlQueryService.CreateDomainIdParameter());
                                                    command.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }

                                    // Farm links follow the same delete-then-insert rule, keyed by
                                    // the inserted row's SettingsId.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId) && settings.FarmIds != null)
                                    {
                                        queryString =
                                            "DELETE PV.DefaultFilterSettings_Farm \r\n" +
                                            "                                                  WHERE\r\n" +
                                            "                                                        DefaultFilterSettingsId = @DefaultFilterSettingsId\r\n" +
                                            "                                                        AND\r\n" +
                                            "                                                        PV.DefaultFilterSettings_Farm.DomainId = @DomainId ; ";

                                        //to avoid linked server usage
                                        using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command.Parameters.Add(
                                                SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", settings.SettingsId));
                                            command.ExecuteNonQuery();
                                        }

                                        if (settings.FarmIds.Count > 0)
                                        {
                                            foreach (Guid farmId in settings.FarmIds)
                                            {
                                                
                                                queryString = 
                                                    "INSERT INTO PV.DefaultFilterSettings_Farm \r\n" +
                                                    "                                                                (DefaultFilterSettingsId,\r\n" +
                                                    "                                                                FarmId,\r\n" +
                                                    "                                                                DomainId) \r\n" +
                                                    "                                                          VALUES (@DefaultFilterSettingsId,\r\n" +
                                                    "                                                                 @FarmId,\r\n" +
                                                    "                                                                 @DomainId);";

                                                //to avoid linked server usage
                                                using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
                                                {
                                                    command.Parameters.Clear();
                                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                                    command.Parameters.Add(
                                                        SqlQueryService.CreateGuidParameter("@DefaultFilterSettingsId", settings.SettingsId));
                                                    command.Parameters.Add(
                                                        SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                                                    command.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (SqlException sqlEx)
                                {
                                    new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(sqlEx, businessResult);
                                }
                            }
                        }
                    }
                    
                    // Commits only without violations, so one recorded failure in any element
                    // discards the whole batch.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Catches SqlExceptions raised outside the per-element tries, including one
                    // from obtaining connectLocal. The exception is recorded without rethrowing.
                    new SqlDataExceptionHandlerDefaultFilterSettings().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    // Releases connectLocal through DalHelper on success and on failure, before
                    // the scope is disposed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }


    }
}
