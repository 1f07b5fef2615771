/*
 * Reads and writes the parcels generation settings rows of PV.ParcelsGenerationSettings, where a
 * row with a null ThirdId holds the domain-level values and a row with a ThirdId holds one third's
 * values. LoadDataBaseSettings and SaveDataBaseSettings work on one row chosen by the domain and
 * third passed in, and the save updates first and inserts only when no row was touched.
 * LoadAllClientLevelsSettings and SaveAllClientLevelsSettings serve sync: they take the domain
 * from the ambient context, follow the current SyncAction, and tag their commands with this
 * class's SyncConcept. Delete removes third rows for a list of third ids. Each method runs inside
 * a TransactionScope, passes any SqlException to SqlDataExceptionHandlerParcelsGenerationSettings
 * to fill the BusinessResult, and completes the scope only when that result has no violations.
 */
using System;
using System.Collections.Generic;
using Lanlavik;
using Lanlavik.Data;
using System.Globalization;
using Lanlavik.Progiciel.Data;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Every override maps the same columns, turning ParcelsGenerationSourceId into a
    /// ParcelsGenerationSource value and back, so a new column must be added to all four reads and
    /// writes together.
    /// </summary>
    public class ParcelsGenerationSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// SyncConcept associé au paramétrage
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Both sync save branches pass this value to UseContextInQuery for each command they
            // run.
            get { return SyncConcept.ParcelsGenerationSettings; }
        }

        #region Settings Dal Service Members
        /// <summary>
        /// Returns the single settings row for the domain and, at third level, for the given third,
        /// or null when no row matches or a SqlException occurs; the caller tells the two apart
        /// only by inspecting businessResult.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId,  Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Stays null unless the reader yields at least one row, which is what the method
            // returns on a miss.
            ParcelsGenerationSettings parcelsGenerationSettings = null;
            Connect connectLocal = null;

            // The scope option comes from DalHelper based on the connect argument, so a passed-in
            // connection and a locally opened one may run under different transaction behaviour.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string selectQuery = @"  SELECT Id, 
                                                                        ParcelsGenerationSourceId,
                                                                        IsCropsKept,
                                                                        IsNewHarvestYearBecomeCurrent,
                                                                        IsSIEKept,
                                                                        IsRetakeRealizedActions
                                                                FROM PV.ParcelsGenerationSettings
                                                                WHERE DomainId = @DomainId";

                    // Chooses the row: ThirdLevel with a third id X appends "AND ThirdId =
                    // @ThirdId"; any other level, or ThirdLevel with a null id, appends "AND
                    // ThirdId IS NULL" and so reads the domain-level row.
                    if (level == PVContextLevel.ThirdLevel && thirdId != null)
                        selectQuery += " AND ThirdId = @ThirdId";
                    else
                        selectQuery += " AND ThirdId IS NULL;";

                    using (SqlCommand comSelect = connectLocal.CreateSqlCommand(selectQuery))
                    {
                        comSelect.Parameters.Clear();
                        comSelect.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // This test must stay identical to the one that built the WHERE clause,
                        // otherwise the query refers to @ThirdId without it being declared, or
                        // declares it unused.
                        if (level == PVContextLevel.ThirdLevel && thirdId != null)
                            comSelect.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));

                        using (SqlDataReader reader = comSelect.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // One object is created on the first row and reused, so if several
                                // rows match, the values of the last row read are the ones
                                // returned.
                                if (parcelsGenerationSettings == null)
                                    parcelsGenerationSettings = new ParcelsGenerationSettings();
                                
                                // ThirdLevel with a null third reads the domain row but returns it
                                // under a freshly generated Guid instead of its stored Id, so a
                                // save that later inserts uses that new Guid as the key.
                                if (level == PVContextLevel.ThirdLevel && thirdId == null)
                                    parcelsGenerationSettings.SettingsId = Guid.NewGuid();
                                else
                                    parcelsGenerationSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");

                                // The integer column is turned into its decimal text, e.g. 2
                                // becomes "2", and the enum member is looked up by that text; the
                                // save paths reverse this through StringValueOf and
                                // Convert.ToInt16.
                                parcelsGenerationSettings.Source = EnumHelperPV.EnumValueOf<ParcelsGenerationSource>(SqlQueryService.GetIntFromDataReader(reader, "ParcelsGenerationSourceId").ToString(CultureInfo.CurrentCulture));

                                // Three flags are read as small integers and
                                // IsRetakeRealizedActions as a bool; the saves write them back
                                // with the matching parameter kinds.
                                parcelsGenerationSettings.IsCropsKept = SqlQueryService.GetSmallIntFromDataReader(reader, "IsCropsKept");
                                parcelsGenerationSettings.IsNewHarvestYearBecomeCurrent = SqlQueryService.GetSmallIntFromDataReader(reader, "IsNewHarvestYearBecomeCurrent");
                                parcelsGenerationSettings.IsSIEKept = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSIEKept");
                                parcelsGenerationSettings.IsRetakeRealizedActions = SqlQueryService.GetBoolFromDataReader(reader, "IsRetakeRealizedActions");

                            }
                        }
                    }

                    // Nothing in the try adds violations before this check, so on the normal path
                    // the scope is completed.
                    if (!businessResult.HasViolations())
                        scope.Complete();

                    return parcelsGenerationSettings;
                }
                catch (SqlException sqlEx)
                {
                    // The exception is not rethrown: it is recorded in businessResult and null is
                    // returned, with the scope left uncompleted.
                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                    return null;
                }
                finally
                {
                    // Runs on success and on failure; it is given both connections so DalHelper
                    // can decide whether the local one must be released.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Deletes third-level rows whose ThirdId is in thirdIds; domain-level rows have a null
        /// ThirdId and never match the IN list, and an empty list deletes nothing.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            #region Check parameters
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));
            #endregion

            // Unlike the other methods this scope always uses Required rather than an option
            // derived from connect.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    string deleteQuery = @"DELETE PV.ParcelsGenerationSettings 
                                                              WHERE PV.ParcelsGenerationSettings.DomainId = @DomainId
                                                              AND PV.ParcelsGenerationSettings.ThirdId IN (Select id FROM @thirdIds);";
                    // The command is built on the caller's connection directly; no local
                    // connection is opened or disposed here.
                    using (SqlCommand comDelete = connect.CreateSqlCommand(deleteQuery))
                    {
                        comDelete.Parameters.Clear();
                        // The domain filter comes from CreateDomainIdParameter, not from an
                        // argument of this method.
                        comDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids travel as one table-valued parameter read by the IN subquery, so
                        // the list size does not change the query text.
                        comDelete.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        comDelete.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    // A failed delete is recorded in businessResult and swallowed; the scope is
                    // not completed, so under System.Transactions the delete is rolled back.
                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                }
            }
        }

        /// <summary>
        /// Upserts one settings row: it updates the row for domainId and thirdId, and inserts a new
        /// row with the settings' SettingsId when the update touches no row.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            Connect connectLocal = null;
            // A settings object of any other SettingsBase type throws InvalidCastException here,
            // before any database work.
            ParcelsGenerationSettings parcelsGenerationSettings = (ParcelsGenerationSettings) settings;
            // Stays 0 when the update matches nothing or fails, and 0 is what triggers the insert.
            int rowCount = 0;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Obtained outside the try, so an exception from GetConnectLocal is not passed to
                // the handler below.
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    #region update

                    string updateQuery = @" UPDATE PV.ParcelsGenerationSettings SET
                                                                    ThirdId = @ThirdId,
                                                                    ParcelsGenerationSourceId = @ParcelsGenerationSourceId,
                                                                    DomainId = @DomainId,
                                                                    IsCropsKept = @IsCropsKept,
                                                                    IsNewHarvestYearBecomeCurrent = @IsNewHarvestYearBecomeCurrent,
                                                                    IsSIEKept = @IsSIEKept,
                                                                    IsRetakeRealizedActions = @IsRetakeRealizedActions
                                                                WHERE DomainId = @DomainId ";
                    // The row is chosen by thirdId alone; the level argument plays no part in the
                    // save, while the load also requires ThirdLevel before filtering on a third.
                    if (thirdId == null)
                        updateQuery += " AND ThirdId IS NULL;";
                    else
                        updateQuery += " AND ThirdId = @ThirdId;";
                    
                    using (SqlCommand comUpdate = connectLocal.CreateSqlCommand(updateQuery))
                    {
                        comUpdate.Parameters.Clear();
                        // Added even when thirdId is null, because the SET clause writes ThirdId =
                        // @ThirdId whichever filter was appended.
                        comUpdate.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                        // The enum is turned into its string value and parsed with the invariant
                        // culture, e.g. "2" gives 2; a string value that is not a number, or is
                        // outside the Int16 range, throws.
                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@ParcelsGenerationSourceId", Convert.ToInt16(parcelsGenerationSettings.Source.StringValueOf(), CultureInfo.InvariantCulture)));
                        // The update filters on the domainId argument, the domain the load reads.
                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCropsKept", (int)parcelsGenerationSettings.IsCropsKept));
                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@IsNewHarvestYearBecomeCurrent", (int)parcelsGenerationSettings.IsNewHarvestYearBecomeCurrent));
                        comUpdate.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSIEKept", parcelsGenerationSettings.IsSIEKept));
                        comUpdate.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRetakeRealizedActions", parcelsGenerationSettings.IsRetakeRealizedActions));

                        // A failed update is recorded but not rethrown; rowCount stays 0, so the
                        // insert below is still attempted.
                        try
                        {
                            rowCount = comUpdate.ExecuteNonQuery();
                        }
                        catch (SqlException sqlEx)
                        {
                            new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                        }
                    }

                    #endregion 

                    #region insert
                    // Example: with no row for domain 5 and third X the update affects 0 rows, so
                    // a row with Id = SettingsId, DomainId = 5 and ThirdId = X is inserted.
                    if (rowCount == 0)
                    {
                        string InsertQuery = @" INSERT INTO PV.ParcelsGenerationSettings 
                                                                    (Id,
                                                                    ThirdId,
                                                                    ParcelsGenerationSourceId,
                                                                    DomainId,
                                                                    IsCropsKept,
                                                                    IsNewHarvestYearBecomeCurrent,
                                                                    IsSIEKept,
                                                                    IsRetakeRealizedActions)
                                                        VALUES (@Id,
                                                                @ThirdId,
                                                                @ParcelsGenerationSourceId,
                                                                @DomainId,
                                                                @IsCropsKept,
                                                                @IsNewHarvestYearBecomeCurrent,
                                                                @IsSIEKept,
                                                                @IsRetakeRealizedActions);";

                        using (SqlCommand comInsert = connectLocal.CreateSqlCommand(InsertQuery))
                        {
                            comInsert.Parameters.Clear();
                            // If a row already holds this Id, the insert fails with a SqlException
                            // that the inner catch records in businessResult.
                            comInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", parcelsGenerationSettings.SettingsId));
                            comInsert.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@ParcelsGenerationSourceId", Convert.ToInt16(parcelsGenerationSettings.Source.StringValueOf(), CultureInfo.InvariantCulture)));
                            comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCropsKept", (int)parcelsGenerationSettings.IsCropsKept));
                            comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@IsNewHarvestYearBecomeCurrent", (int)parcelsGenerationSettings.IsNewHarvestYearBecomeCurrent));
                            comInsert.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSIEKept", parcelsGenerationSettings.IsSIEKept));
                            comInsert.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRetakeRealizedActions", parcelsGenerationSettings.IsRetakeRealizedActions));

                            try
                            {
                                comInsert.ExecuteNonQuery();
                            }
                            catch (SqlException sqlEx)
                            {
                                new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                            }
                        }
                    }
                    #endregion

                    // A violation recorded by either the update or the insert keeps the scope from
                    // completing, so neither write is committed.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    // Catches SqlExceptions raised outside the two inner try blocks, such as while
                    // creating commands.
                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Returns every settings row of the current domain that applies to thirdId, meaning that
        /// third's row plus the domain-level row; the result is empty when none match and null
        /// after a SqlException.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            #region Check Parameters 

            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.DateAdditionFilterLevel);
            
            #endregion 
            businessResult = new BusinessResult();

            SettingsBaseCollection parcelsGenerationSettingsCollection = new SettingsBaseCollection();
            ParcelsGenerationSettings parcelsGenerationSettings = null;
            Connect connectLocal = null;

            // The domain comes from the ambient ServiceContext, not from an argument, so callers
            // cannot load another domain here.
            int domainId = ServiceContext.Current.DomainId;
            // The sync action is read once and decides below which sync context id, if any, is
            // reset.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The @SELECT, @FROM and @WHERE markers make this text unrunnable as plain
                    // SQL, so it depends on CompleteQuery, called with the table name and the Id
                    // column, before the reader is opened.
                    string selectQuery =
                                        @"  @SELECT
                                                                        PV.ParcelsGenerationSettings.Id, 
                                                                        PV.ParcelsGenerationSettings.ParcelsGenerationSourceId,
                                                                        PV.ParcelsGenerationSettings.IsCropsKept,
                                                                        PV.ParcelsGenerationSettings.IsNewHarvestYearBecomeCurrent,
                                                                        PV.ParcelsGenerationSettings.ThirdId,
                                                                        PV.ParcelsGenerationSettings.IsSIEKept,
                                                                        PV.ParcelsGenerationSettings.IsRetakeRealizedActions
                                                                @FROM
                                                                        PV.ParcelsGenerationSettings
                                                                @WHERE
                                                                        PV.ParcelsGenerationSettings.DomainId = @DomainId
                                                                        AND
                                                                        (PV.ParcelsGenerationSettings.ThirdId = @ThirdId
                                                                        OR
                                                                        PV.ParcelsGenerationSettings.ThirdId IS NULL) ; ";


                    using (SqlCommand comSelect = connectLocal.CreateSqlCommand(selectQuery))
                    {
                        comSelect.Parameters.Clear();
                        comSelect.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null or empty third id binds @ThirdId to NULL; since ThirdId = NULL is
                        // never true in SQL, only the domain-level row is returned, while a real
                        // id X returns both the X row and the domain-level row.
                        if (thirdId != null && thirdId != Guid.Empty)
                            comSelect.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        else
                            comSelect.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                        // At the date-addition filter level, the sync context's last added id
                        // (Insert) or last updated id (Update) is set to the empty-Guid text
                        // before the query is completed and run; any other action leaves both ids
                        // unchanged.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.DateAdditionFilterLevel)
                        {
                            if (syncAction == SyncAction.Insert)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();

                            if (syncAction == SyncAction.Update)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                        // Must run after all parameters are added and before ExecuteReader, since
                        // the command text is not runnable until it is completed.
                        SqlQueryService.CompleteQuery(comSelect, "PV.ParcelsGenerationSettings", "Id");

                        using (SqlDataReader reader = comSelect.ExecuteReader())
                        {
                            while (reader.Read())
                            {                                
                                // A new object per row, unlike the single-row load, so each
                                // matching row becomes its own collection entry.
                                parcelsGenerationSettings = new ParcelsGenerationSettings();
                                // The key is read through the sync service rather than
                                // SqlQueryService, unlike the single-row load.
                                parcelsGenerationSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

                                parcelsGenerationSettings.Source = EnumHelperPV.EnumValueOf<ParcelsGenerationSource>(SqlQueryService.GetIntFromDataReader(reader, "ParcelsGenerationSourceId").ToString(CultureInfo.CurrentCulture));

                                parcelsGenerationSettings.IsCropsKept = SqlQueryService.GetSmallIntFromDataReader(reader, "IsCropsKept");
                                parcelsGenerationSettings.IsNewHarvestYearBecomeCurrent = SqlQueryService.GetSmallIntFromDataReader(reader, "IsNewHarvestYearBecomeCurrent");
                                parcelsGenerationSettings.IsSIEKept = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSIEKept");
                                parcelsGenerationSettings.IsRetakeRealizedActions = SqlQueryService.GetBoolFromDataReader(reader, "IsRetakeRealizedActions");

                                // The thirdId argument is reused to hold each row's ThirdId; the
                                // caller's value is no longer needed once the parameters are
                                // bound.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                                // Domain-level rows leave ThirdId at the default of a new
                                // ParcelsGenerationSettings, which lets callers tell them apart
                                // from third rows.
                                if (thirdId != null && thirdId != Guid.Empty)
                                    parcelsGenerationSettings.ThirdId = thirdId.Value;

                                parcelsGenerationSettingsCollection.Add(parcelsGenerationSettings);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        scope.Complete();

                    // Reached with an empty collection when no rows match, so empty means no
                    // settings while null means a SqlException.
                    return parcelsGenerationSettingsCollection;
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Writes every non-null item of settingsBases, either all as updates or all as inserts
        /// depending on the current sync action.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            
            #region Check Parameters 

            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            #endregion 
            businessResult = new BusinessResult();
            
            Connect connectLocal = null;

            // Only Update and Insert lead to writes; for any other action neither branch runs and
            // the scope completes with nothing written.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
           
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    if (syncAction == SyncAction.Update)
                    {
                        // The foreach casts each element to ParcelsGenerationSettings, so an
                        // element of another type throws InvalidCastException; null elements are
                        // skipped by the check below.
                        foreach (ParcelsGenerationSettings parcelsGenerationSettings in settingsBases)
                        {
                            if (parcelsGenerationSettings != null)
                            {
                                // Each item has its own try, so one failing row is recorded and
                                // the loop goes on to the rest.
                                try
                                {
                                    string updateQuery = @" UPDATE PV.ParcelsGenerationSettings
                                                                        SET
                                                                            ThirdId = @ThirdId,
                                                                            ParcelsGenerationSourceId = @ParcelsGenerationSourceId,
                                                                            DomainId = @DomainId,
                                                                            IsCropsKept = @IsCropsKept,
                                                                            IsNewHarvestYearBecomeCurrent = @IsNewHarvestYearBecomeCurrent,
                                                                            IsSIEKept = @IsSIEKept,
                                                                            IsRetakeRealizedActions = @IsRetakeRealizedActions
                                                                        WHERE
                                                                            DomainId = @DomainId ";

                                    // The item's own ThirdId picks the row: empty or null targets
                                    // the domain-level row, otherwise that third's row.
                                    if (!GuidHelper.IsNullOrEmpty(parcelsGenerationSettings.ThirdId))
                                        updateQuery += " AND ThirdId = @ThirdId ; ";
                                    else
                                        updateQuery += " AND ThirdId IS NULL ; ";

                                    using (SqlCommand comUpdate = connectLocal.CreateSqlCommand(updateQuery))
                                    {
                                        comUpdate.Parameters.Clear();
                                        // The domain comes from CreateDomainIdParameter, not from
                                        // the item, so every item is written in the same domain.
                                        comUpdate.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@ParcelsGenerationSourceId", Convert.ToInt16(parcelsGenerationSettings.Source.StringValueOf(), CultureInfo.InvariantCulture)));
                                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCropsKept", (int)parcelsGenerationSettings.IsCropsKept));
                                        comUpdate.Parameters.Add(SqlQueryService.CreateIntParameter("@IsNewHarvestYearBecomeCurrent", (int)parcelsGenerationSettings.IsNewHarvestYearBecomeCurrent));
                                        comUpdate.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSIEKept", parcelsGenerationSettings.IsSIEKept));
                                        comUpdate.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRetakeRealizedActions", parcelsGenerationSettings.IsRetakeRealizedActions));

                                        // @ThirdId is added in both cases because the SET clause
                                        // needs it even when the filter is IS NULL.
                                        if (!GuidHelper.IsNullOrEmpty(parcelsGenerationSettings.ThirdId))
                                            comUpdate.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", parcelsGenerationSettings.ThirdId));
                                        else
                                            comUpdate.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                                        // Called after all parameters are in place and just before
                                        // execution, with this class's SyncConcept.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, comUpdate);
                                        // The affected row count is ignored: an item with no
                                        // matching row is neither inserted nor reported.
                                        comUpdate.ExecuteNonQuery();
                                    }

                                }
                                catch (SqlException sqlEx)
                                {
                                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                                }
                            }
                        }
                    }

                    // There is no update fallback here; an item whose SettingsId already exists
                    // fails with a SqlException that is recorded for that item only.
                    if (syncAction == SyncAction.Insert)
                    {
                        foreach (ParcelsGenerationSettings parcelsGenerationSettings in settingsBases)
                        {
                            if (parcelsGenerationSettings != null)
                            {
                                try
                                {

                                    #region InsertQuery

                                    string insertQuery = @" INSERT INTO PV.ParcelsGenerationSettings 
                                                                                        (Id,
                                                                                        ThirdId,
                                                                                        ParcelsGenerationSourceId,
                                                                                        DomainId,
                                                                                        IsCropsKept,
                                                                                        IsNewHarvestYearBecomeCurrent,
                                                                                        IsSIEKept,
                                                                                        IsRetakeRealizedActions)
                                                                            VALUES (@Id,
                                                                                    @ThirdId,
                                                                                    @ParcelsGenerationSourceId,
                                                                                    @DomainId,
                                                                                    @IsCropsKept,
                                                                                    @IsNewHarvestYearBecomeCurrent,
                                                                                    @IsSIEKept,
                                                                                    @IsRetakeRealizedActions);";
                                    #endregion

                                    using (SqlCommand comInsert = connectLocal.CreateSqlCommand(insertQuery))
                                    {
                                        comInsert.Parameters.Clear();
                                        comInsert.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        // The stored Id is the item's SettingsId, so sync inserts
                                        // keep the keys produced by the source side.
                                        comInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", parcelsGenerationSettings.SettingsId));
                                        comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@ParcelsGenerationSourceId", Convert.ToInt16(parcelsGenerationSettings.Source.StringValueOf(), CultureInfo.InvariantCulture)));
                                        comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCropsKept", (int)parcelsGenerationSettings.IsCropsKept));
                                        comInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@IsNewHarvestYearBecomeCurrent", (int)parcelsGenerationSettings.IsNewHarvestYearBecomeCurrent));
                                        comInsert.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSIEKept", parcelsGenerationSettings.IsSIEKept));
                                        comInsert.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRetakeRealizedActions", parcelsGenerationSettings.IsRetakeRealizedActions));
                                        if (!GuidHelper.IsNullOrEmpty(parcelsGenerationSettings.ThirdId))
                                            comInsert.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", parcelsGenerationSettings.ThirdId));
                                        else
                                            comInsert.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        // Tags the insert with the sync context in the same way as
                                        // the update branch, after the parameters are bound.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, comInsert);
                                        comInsert.ExecuteNonQuery();
                                    }

                                }
                                catch (SqlException sqlEx)
                                {
                                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                                }
                            }
                        }
                    }
                    // A violation from any single item keeps the scope from completing, so under
                    // System.Transactions the whole batch is rolled back even though later items
                    // ran.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    // Catches SqlExceptions raised outside the per-item try blocks, for example
                    // while opening the local connection.
                    new SqlDataExceptionHandlerParcelsGenerationSettings().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    // Runs on every path; as in the other methods, DalHelper receives both
                    // connections to decide what to release.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion
    }
}
