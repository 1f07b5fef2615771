/*
 * Loads and saves the per-domain action settings row in PV.ActionDomainSettings on SQL Server, as
 * an override of SettingsBaseDalService. The single-domain pair works by domainId: load maps the
 * row into an ActionDomainSettings, and save runs an UPDATE and then an INSERT when no row was
 * updated. The client-level pair serves sync: load builds a marked query that SqlQueryService
 * finishes, and save chooses UPDATE or INSERT from the current sync action. Every method opens a
 * local connection through DalHelper, releases it in finally, and records SqlException details in
 * the BusinessResult. The two saves commit their TransactionScope only when that result holds no
 * violations.
 */
#region Usings

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Transactions;

#endregion Usings

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Every query here maps EndingDateInput through a small integer: 0 or 1 is written, and on
    /// read -1 or 0 gives false while any other value gives true.
    /// </summary>
    public class ActionDomainSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Passed to SyncSqlQueryService.UseContextInQuery in SaveAllClientLevelsSettings, so each
        /// synced statement is tagged with the action-domain settings concept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.SettingsActionDomain;
            }
        }

        /// <summary>
        /// Returns at once: no query runs for the given ids and businessResult is left as the
        /// caller passed it.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            return;
        }

        /// <summary>
        /// LoadDataBase
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Created before the try so the catch block has a result to record violations in;
            // callers always get a non-null result object.
            businessResult = new BusinessResult();
            // Stays null when the domain has no row, so a caller must treat null as "no settings
            // stored" and check businessResult to tell it apart from a SQL error.
            ActionDomainSettings result = null;
            Connect connectLocal = null;

            try
            {
                var query = @"
SELECT 
    ADS.Id, 
    ADS.EndingDateInput, 
    ADS.IsSupplyYieldKept, 
    ADS.IsHarvestYieldKept, 
    ADS.IsInputByPlotActivated,
    ADS.PlotCountThreshold,
    ADS.ProdFactorCountThreshold,
    ADS.TotalSizeThreshold,
    ADS.IsNegativeStockAlertActivated,
    ADS.CompleteRealizedWithPlanned
FROM PV.ActionDomainSettings ADS
WHERE ADS.DomainId = @DomainId;";

                // The local connection is paired with DisposeConnectLocal in finally, which also
                // gets the caller's connect, so the helper can decide which connection to release.
                connectLocal = DalHelper.GetConnectLocal(connect);
                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Several rows with the same DomainId are not rejected: each pass
                        // overwrites the same object, so the last row read wins.
                        while (reader.Read())
                        {
                            // Builds the object only on the first row; with no rows the loop body
                            // never runs and result stays null.
                            result ??= new ActionDomainSettings();
                            result.Id = SqlQueryService.GetGuidFromDataReader(reader, nameof(ActionDomainSettings.Id));
                            short endingDateInput = SqlQueryService.GetSmallIntFromDataReader(reader, nameof(ActionDomainSettings.EndingDateInput));
                            // Example: a stored 0 or -1 gives false, while 1 (or any other value
                            // such as 2) gives true; saves always write back 0 or 1.
                            if (endingDateInput == -1 || endingDateInput == 0) // Pour être compatible SQLite, on conserve l'ancien comportement juste pour cette propriété.
                            {
                                result.EndingDateInput = false;
                            }
                            else
                            {
                                result.EndingDateInput = true;
                            }
                            // These three flags are read as small integers, not as bools, and must
                            // stay in step with the CreateSmallIntParameter calls used when
                            // saving.
                            result.IsSupplyYieldKept = SqlQueryService.GetSmallIntFromDataReader(reader, nameof(ActionDomainSettings.IsSupplyYieldKept));
                            result.IsHarvestYieldKept = SqlQueryService.GetSmallIntFromDataReader(reader, nameof(ActionDomainSettings.IsHarvestYieldKept));
                            result.IsInputByPlotActivated = SqlQueryService.GetSmallIntFromDataReader(reader, nameof(ActionDomainSettings.IsInputByPlotActivated));
                            result.PlotCountThreshold = SqlQueryService.GetIntFromDataReader(reader, nameof(ActionDomainSettings.PlotCountThreshold));
                            result.ProdFactorCountThreshold = SqlQueryService.GetIntFromDataReader(reader, nameof(ActionDomainSettings.ProdFactorCountThreshold));
                            result.TotalSizeThreshold = SqlQueryService.GetIntFromDataReader(reader, nameof(ActionDomainSettings.TotalSizeThreshold));
                            // The last two settings are real bit values, read and written as
                            // bools, unlike EndingDateInput.
                            result.IsNegativeStockAlertActivated = SqlQueryService.GetBoolFromDataReader(reader, nameof(ActionDomainSettings.IsNegativeStockAlertActivated));
                            result.CompleteRealizedWithPlanned = SqlQueryService.GetBoolFromDataReader(reader, nameof(ActionDomainSettings.CompleteRealizedWithPlanned));
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // The handler turns the SQL error into violations on businessResult; result is
                // reset so a partly filled object is never returned.
                new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                result = null;
            }
            finally
            {
                // Runs on success and on failure, so the local connection is released even when
                // the reader throws.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return result;
        }

        /// <summary>
        /// SaveDataBase
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Assigned first so every path, including early return from the outer catch, leaves
            // the out parameter set.
            businessResult = new BusinessResult();
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            string query;
            Connect connectLocal = null;
            // Stays 0 when the UPDATE matches no row or when it throws, and either case leads to
            // the INSERT below.
            int nbUpdate = 0;
            // The cast throws InvalidCastException for any other SettingsBase type, so callers
            // must pass an ActionDomainSettings.
            ActionDomainSettings actionDomainSettings = (ActionDomainSettings)settings;

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Targets the row by DomainId only, so the Id carried in settings is not used to
                // find the row.
                query = @"
UPDATE PV.ActionDomainSettings
SET 
    EndingDateInput = @EndingDateInput,
    IsSupplyYieldKept = @IsSupplyYieldKept,
    IsHarvestYieldKept = @IsHarvestYieldKept,
    IsInputByPlotActivated = @IsInputByPlotActivated,
    PlotCountThreshold = @PlotCountThreshold,
    ProdFactorCountThreshold = @ProdFactorCountThreshold,
    TotalSizeThreshold = @TotalSizeThreshold,
    IsNegativeStockAlertActivated = @IsNegativeStockAlertActivated,
    CompleteRealizedWithPlanned = @CompleteRealizedWithPlanned
WHERE PV.ActionDomainSettings.DomainId = @DomainId;";

                using (SqlCommand csSqlCommand = connectLocal.CreateSqlCommand(query))
                {
                    csSqlCommand.Parameters.Clear();
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionDomainSettings.Id));
                    // Written as an integer 0 or 1 rather than a bool, matching the read mapping
                    // in the load methods.
                    if (!actionDomainSettings.EndingDateInput) // Pour être compatible SQLite, on conserve l'ancien comportement juste pour cette propriété.
                    {
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 0));
                    }
                    else
                    {
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 1));
                    }
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyYieldKept", actionDomainSettings.IsSupplyYieldKept));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsHarvestYieldKept", actionDomainSettings.IsHarvestYieldKept));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsInputByPlotActivated", actionDomainSettings.IsInputByPlotActivated));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountThreshold", actionDomainSettings.PlotCountThreshold));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ProdFactorCountThreshold", actionDomainSettings.ProdFactorCountThreshold));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@TotalSizeThreshold", actionDomainSettings.TotalSizeThreshold));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsNegativeStockAlertActivated", actionDomainSettings.IsNegativeStockAlertActivated));
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@CompleteRealizedWithPlanned", actionDomainSettings.CompleteRealizedWithPlanned));

                    // The inner catch records the error without leaving the method, so a failed
                    // UPDATE still leaves nbUpdate at 0 and an INSERT is tried.
                    try
                    {
                        nbUpdate = csSqlCommand.ExecuteNonQuery();
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                    }
                }

                // Example: a first save for domain 12 updates 0 rows, so a new row is inserted
                // with the Id from settings; a later save updates 1 row and skips this block.
                if (nbUpdate == 0)
                {
                    query = @"
INSERT INTO PV.ActionDomainSettings (
    Id,
    DomainId,
    EndingDateInput,
    IsSupplyYieldKept,
    IsHarvestYieldKept,
    IsInputByPlotActivated,
    PlotCountThreshold,
    ProdFactorCountThreshold,
    TotalSizeThreshold,
    IsNegativeStockAlertActivated,
    CompleteRealizedWithPlanned)
VALUES (
    @Id,
    @DomainId,
    @EndingDateInput,
    @IsSupplyYieldKept,
    @IsHarvestYieldKept,
    @IsInputByPlotActivated,
    @PlotCountThreshold,
    @ProdFactorCountThreshold,
    @TotalSizeThreshold,
    @IsNegativeStockAlertActivated,
    @CompleteRealizedWithPlanned)
;";

                    // Parameters are built the same way as for the UPDATE, so any new column must
                    // be added to both commands and both queries.
                    using (SqlCommand csSqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        csSqlCommand.Parameters.Clear();
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionDomainSettings.Id));
                        if (!actionDomainSettings.EndingDateInput) // Pour être compatible SQLite, on conserve l'ancien comportement juste pour cette propriété.
                        {
                            csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 0));
                        }
                        else
                        {
                            csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 1));
                        }
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyYieldKept", actionDomainSettings.IsSupplyYieldKept));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsHarvestYieldKept", actionDomainSettings.IsHarvestYieldKept));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsInputByPlotActivated", actionDomainSettings.IsInputByPlotActivated));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountThreshold", actionDomainSettings.PlotCountThreshold));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ProdFactorCountThreshold", actionDomainSettings.ProdFactorCountThreshold));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@TotalSizeThreshold", actionDomainSettings.TotalSizeThreshold));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsNegativeStockAlertActivated", actionDomainSettings.IsNegativeStockAlertActivated));
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@CompleteRealizedWithPlanned", actionDomainSettings.CompleteRealizedWithPlanned));

                        // A failed INSERT, for example a duplicate key, is recorded as a violation
                        // and blocks the commit below.
                        try
                        {
                            csSqlCommand.ExecuteNonQuery();
                        }
                        catch (SqlException sqlException)
                        {
                            new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // Errors reaching here come from outside the inner blocks, such as opening the
                // connection; returning skips Complete so the scope rolls back.
                new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                return;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Example: if the UPDATE failed and the INSERT then succeeded, businessResult still
            // holds the first violation, so neither change is committed.
            if (!businessResult.HasViolations())
            {
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Load All Client Levels.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // filterBase is required; its FilterInfoLevels and SyncFilter decide both the query
            // shape and the sync context updates.
            ParameterHelper.CheckNullParameter(filterBase, nameof(filterBase));
            // Passes whether the filter is a full sync filter; the check itself is done by
            // SyncSqlQueryService.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.FullFilter);

            businessResult = new BusinessResult();
            ActionDomainSettings actionDomainSettings = null;
            Connect connectLocal = null;
            string query = string.Empty;
            SettingsBaseCollection resultList = null;
            // The domain comes from the ambient ServiceContext, not from thirdId or any argument,
            // so callers must set the current domain first.
            int logicalAccountId = ServiceContext.Current.DomainId;
            // Read once before the query so the same action drives the context reset below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // For a full device sync the marked query below becomes the test of an IF EXISTS,
                // giving IF EXISTS(...) SELECT ... ELSE SELECT ....
                if (filterBase.FilterInfoLevels == FilterInfoLevels.FullFilter && filterBase.SyncFilter is DeviceSyncFilter)
                {
                    query += "IF EXISTS( ";
                }

                // The @SELECT, @FROM and @WHERE markers are not valid SQL as written;
                // SqlQueryService must process them before the command runs.
                query += @"
@SELECT
    ADS.Id,
    ADS.EndingDateInput,
    ADS.IsSupplyYieldKept,
    ADS.IsHarvestYieldKept,
    ADS.IsInputByPlotActivated,
    ADS.PlotCountThreshold,
    ADS.ProdFactorCountThreshold,
    ADS.TotalSizeThreshold,
    ADS.IsNegativeStockAlertActivated,
    ADS.CompleteRealizedWithPlanned
@FROM PV.ActionDomainSettings ADS
@WHERE ADS.DomainId = @DomainId  ";

                // Adds two branches: when the current domain has a row it is selected, otherwise
                // the row of @LanlavikDomainId is returned. Example: domain 12 with no row of its
                // own gets the settings stored under that domain instead.
                if (filterBase.FilterInfoLevels == FilterInfoLevels.FullFilter && filterBase.SyncFilter is DeviceSyncFilter)
                {
                    query += ") " +
"    SELECT\r\n" +
"        ADS.Id,\r\n" +
"        ADS.EndingDateInput,\r\n" +
"        ADS.IsSupplyYieldKept,\r\n" +
"        ADS.IsHarvestYieldKept,\r\n" +
"        ADS.IsInputByPlotActivated,\r\n" +
"        ADS.PlotCountThreshold,\r\n" +
"        ADS.ProdFactorCountThreshold,\r\n" +
"        ADS.TotalSizeThreshold,\r\n" +
"        ADS.IsNegativeStockAlertActivated,\r\n" +
"        ADS.CompleteRealizedWithPlanned\r\n" +
"    FROM PV.ActionDomainSettings ADS\r\n" +
"    WHERE ADS.DomainId = @DomainId\r\n" +
"ELSE\r\n" +
"    SELECT\r\n" +
"        ADS.Id,\r\n" +
"        ADS.EndingDateInput,\r\n" +
"        ADS.IsSupplyYieldKept,\r\n" +
"        ADS.IsHarvestYieldKept,\r\n" +
"        ADS.IsInputByPlotActivated,\r\n" +
"        ADS.PlotCountThreshold,\r\n" +
"        ADS.ProdFactorCountThreshold,\r\n" +
"        ADS.TotalSizeThreshold,\r\n" +
"        ADS.IsNegativeStockAlertActivated,\r\n" +
"        ADS.CompleteRealizedWithPlanned\r\n" +
"    FROM    PV.ActionDomainSettings ADS\r\n" +
"    WHERE ADS.DomainId = @LanlavikDomainId ";
                }

                // Ends the statement in both shapes, after the ELSE branch or after the marked
                // WHERE clause.
                query += " ; ";

                using (SqlCommand csSqlCommand = connectLocal.CreateSqlCommand(query))
                {
                    csSqlCommand.Parameters.Clear();
                    // @DomainId carries the domain from ServiceContext, used by the marked query
                    // and by the first branch of the device query.
                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", logicalAccountId));

                    if (filterBase.FilterInfoLevels == FilterInfoLevels.FullFilter && filterBase.SyncFilter is DeviceSyncFilter)
                    {
                        // Only the device query refers to @LanlavikDomainId, so the parameter is
                        // added only in that shape.
                        csSqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    }

                    // On a full filter the sync context's last added or last updated entity id is
                    // reset to the text of Guid.Empty, depending on the sync action read earlier.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.FullFilter)
                    {
                        if (syncAction == Common.Sync.SyncAction.Add)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }
                        if (syncAction == Common.Sync.SyncAction.Edit)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                    }

                    // The device query only has its markers handled by UnmarkMainSqlWord; the
                    // other shapes go to CompleteQuery with the table name and the ADS alias.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.FullFilter && filterBase.SyncFilter is DeviceSyncFilter)
                    {
                        SqlQueryService.UnmarkMainSqlWord(csSqlCommand);
                    }
                    else
                    {
                        SqlQueryService.CompleteQuery(csSqlCommand, "PV.ActionDomainSettings", "ADS");
                    }

                    using (SqlDataReader reader = csSqlCommand.ExecuteReader())
                    {
                        // Created before reading, so no rows gives an empty collection, while a
                        // SQL error gives null.
                        resultList = new SettingsBaseCollection();
                        while (reader.Read())
                        {
                            actionDomainSettings = new ActionDomainSettings();
                            // The Id goes through SyncSqlQueryService.GetEntityId instead of the
                            // plain Guid reader used by LoadDataBaseSettings.
                            actionDomainSettings.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, nameof(ActionDomainSettings.Id));
                            short endingDateInput = SqlQueryService.GetSmallIntFromDataReader(reader, nameof(ActionDomainSettings.EndingDateInput));
                            if (endingDateInput == -1 || endingDateInput == 0) // Pour être compatible SQLite, on conserve l'ancien comportement juste pour cette propriété.
                            {
                                actionDomainSettings.EndingDateInput = false;
                            }
                            else
                            {
                                actionDomainSettings.EndingDateInput = true;
                            }
                            // Column names here are string literals rather than nameof, so they
                            // must be kept equal to the column names in the query by hand.
                            actionDomainSettings.IsSupplyYieldKept = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSupplyYieldKept");
                            actionDomainSettings.IsHarvestYieldKept = SqlQueryService.GetSmallIntFromDataReader(reader, "IsHarvestYieldKept");
                            actionDomainSettings.IsInputByPlotActivated = SqlQueryService.GetSmallIntFromDataReader(reader, "IsInputByPlotActivated");
                            actionDomainSettings.PlotCountThreshold = SqlQueryService.GetIntFromDataReader(reader, "PlotCountThreshold");
                            actionDomainSettings.ProdFactorCountThreshold = SqlQueryService.GetIntFromDataReader(reader, "ProdFactorCountThreshold");
                            actionDomainSettings.TotalSizeThreshold = SqlQueryService.GetIntFromDataReader(reader, "TotalSizeThreshold");
                            actionDomainSettings.IsNegativeStockAlertActivated = SqlQueryService.GetBoolFromDataReader(reader, "IsNegativeStockAlertActivated");
                            actionDomainSettings.CompleteRealizedWithPlanned = SqlQueryService.GetBoolFromDataReader(reader, "CompleteRealizedWithPlanned");

                            // One settings object is added per row returned, so the device query
                            // yields at most the rows of one domain.
                            resultList.Add(actionDomainSettings);
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // The collection is dropped on error so a caller never gets a partial list; the
                // violations explain why.
                new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                resultList = null;
            }
            finally
            {
                // Releases the local connection on every path, as in the other methods.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return resultList;
        }

        /// <summary>
        /// Save All Client Levels.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // Only the collection is checked; null items inside it are skipped by the loops below.
            ParameterHelper.CheckNullParameter(settingsBases, nameof(settingsBases));

            businessResult = new BusinessResult();
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            string query;
            Connect connectLocal = null;
            // Only Edit and Add run a statement; with any other sync action nothing is written and
            // the scope still completes when there are no violations.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                if (syncAction == Common.Sync.SyncAction.Edit)
                {
                    // Updates by DomainId through the ADS alias; the Id parameter added below does
                    // not pick the row.
                    query = @"
UPDATE ADS
SET 
    ADS.EndingDateInput = @EndingDateInput,
    ADS.IsSupplyYieldKept = @IsSupplyYieldKept,
    ADS.IsHarvestYieldKept = @IsHarvestYieldKept,
    ADS.IsInputByPlotActivated = @IsInputByPlotActivated,
    ADS.PlotCountThreshold = @PlotCountThreshold,
    ADS.ProdFactorCountThreshold = @ProdFactorCountThreshold,
    ADS.TotalSizeThreshold = @TotalSizeThreshold,
    ADS.IsNegativeStockAlertActivated = @IsNegativeStockAlertActivated,
    ADS.CompleteRealizedWithPlanned = @CompleteRealizedWithPlanned
FROM PV.ActionDomainSettings ADS
WHERE ADS.DomainId = @DomainId;";

                    // Each item is cast to ActionDomainSettings as it is enumerated, so a
                    // SettingsBase of another type throws InvalidCastException.
                    foreach (ActionDomainSettings actionDomainSettings in settingsBases)
                    {
                        if (actionDomainSettings == null)
                        {
                            continue;
                        }
                        // The per-item try lets the remaining items run after a failure, but any
                        // recorded violation still stops the commit at the end.
                        try
                        {
                            using (SqlCommand csSqlCommand = connectLocal.CreateSqlCommand(query))
                            {
                                csSqlCommand.Parameters.Clear();
                                // DomainId comes from CreateDomainIdParameter and not from the
                                // item, so items are written against the domain that helper
                                // supplies.
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionDomainSettings.Id));
                                if (!actionDomainSettings.EndingDateInput) // Pour être compatible SQLite, on conserve l'ancien comportement juste pour cette propriété.
                                {
                                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 0));
                                }
                                else
                                {
                                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 1));
                                }
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyYieldKept", actionDomainSettings.IsSupplyYieldKept));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsHarvestYieldKept", actionDomainSettings.IsHarvestYieldKept));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsInputByPlotActivated", actionDomainSettings.IsInputByPlotActivated));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountThreshold", actionDomainSettings.PlotCountThreshold));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ProdFactorCountThreshold", actionDomainSettings.ProdFactorCountThreshold));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@TotalSizeThreshold", actionDomainSettings.TotalSizeThreshold));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsNegativeStockAlertActivated", actionDomainSettings.IsNegativeStockAlertActivated));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@CompleteRealizedWithPlanned", actionDomainSettings.CompleteRealizedWithPlanned));

                                // Must run after all parameters are added and before execution, so
                                // the command carries the sync context for SyncConcept.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, csSqlCommand);
                                csSqlCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                        }
                    }
                }

                // A separate if rather than an else; one action value cannot match both Edit and
                // Add, so only one branch runs.
                if (syncAction == Common.Sync.SyncAction.Add)
                {
                    query = @"
INSERT INTO PV.ActionDomainSettings (
    Id,
    DomainId,
    EndingDateInput,
    IsSupplyYieldKept,
    IsHarvestYieldKept,
    IsInputByPlotActivated,
    PlotCountThreshold,
    ProdFactorCountThreshold,
    TotalSizeThreshold,
    IsNegativeStockAlertActivated,
    CompleteRealizedWithPlanned)
VALUES (
    @Id,
    @DomainId,
    @EndingDateInput,
    @IsSupplyYieldKept,
    @IsHarvestYieldKept,
    @IsInputByPlotActivated,
    @PlotCountThreshold,
    @ProdFactorCountThreshold,
    @TotalSizeThreshold,
    @IsNegativeStockAlertActivated,
    @CompleteRealizedWithPlanned)
;";

                    // Null items are skipped here too; each other item gives one INSERT with its
                    // own Id.
                    foreach (ActionDomainSettings actionDomainSettings in settingsBases)
                    {
                        if (actionDomainSettings == null)
                        {
                            continue;
                        }
                        try
                        {
                            using (SqlCommand csSqlCommand = connectLocal.CreateSqlCommand(query))
                            {
                                csSqlCommand.Parameters.Clear();
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionDomainSettings.Id));
                                if (!actionDomainSettings.EndingDateInput) // Pour être compatible SQLite, on conserve l'ancien comportement juste pour cette propriété.
                                {
                                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 0));
                                }
                                else
                                {
                                    csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingDateInput", 1));
                                }
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyYieldKept", actionDomainSettings.IsSupplyYieldKept));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsHarvestYieldKept", actionDomainSettings.IsHarvestYieldKept));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsInputByPlotActivated", actionDomainSettings.IsInputByPlotActivated));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountThreshold", actionDomainSettings.PlotCountThreshold));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ProdFactorCountThreshold", actionDomainSettings.ProdFactorCountThreshold));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@TotalSizeThreshold", actionDomainSettings.TotalSizeThreshold));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsNegativeStockAlertActivated", actionDomainSettings.IsNegativeStockAlertActivated));
                                csSqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@CompleteRealizedWithPlanned", actionDomainSettings.CompleteRealizedWithPlanned));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, csSqlCommand);
                                csSqlCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // An error such as a duplicate Id is recorded and the loop goes on to
                            // the next item.
                            new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // Catches errors outside the per-item blocks, such as opening the connection;
                // returning skips Complete so nothing is committed.
                new SqlDataExceptionHandlerActionDomainSettings().Analyze(sqlException, businessResult);
                return;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Example: three items where the second INSERT fails still leave one violation, so the
            // first and third inserts are rolled back with it.
            if (!businessResult.HasViolations())
            {
                transactionScope.Complete();
            }
        }
    }
}
