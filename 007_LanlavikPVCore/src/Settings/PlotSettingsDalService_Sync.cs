/*
 * Serves the sync path for plot settings: it loads rows for a sync filter, and it writes incoming
 * settings as updates or inserts depending on the current sync action. LoadAllClientLevelsSettings
 * builds one of two SQL texts, binds parameters through CompleteLoadAllCommandParameters and lets
 * SqlQueryService finish or unmark the command. It then maps every returned row to a PlotSettings
 * that carries the domain's enabled OAD phyto kinds. SaveAllClientLevelsSettings runs one
 * statement per non-null item and tags each command with the class's SyncConcept. Both follow the
 * pattern of the main file: a TransactionScope completed only without violations, and SQL errors
 * recorded in BusinessResult instead of thrown.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.ServiceModel;
using System.Linq;
using System.Data;
using System.Data.Common;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// A <see cref="PlotSettingsDalService"/> class is used to communicate with DB to manage <see cref="Lanlavik.PV.Common.Settings.PlotSettings"/>.
    /// </summary>
    public partial class PlotSettingsDalService
    {
        /// <inheritdoc/>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // filterBase must be non-null; its FilterInfoLevels and SyncFilter decide which query
            // text is built and which parameters are bound.
            ParameterHelper.CheckNullParameter(filterBase, nameof(filterBase));
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Descending);
            businessResult = new BusinessResult();
            var entities = new SettingsBaseCollection();
            PlotSettings plotSettings = null;
            Connect connectLocal = null;
            SqlCommand plotSettingsCommand;
            // The domain comes from the current service context, not from thirdId or the filter.
            int domainId = ServiceContext.Current.DomainId;
            string plotSettingsCommandString = string.Empty;
            // Read once before the query; it decides which of the sync context's last-entity ids
            // is reset below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // The phyto kinds are loaded once, and the same enabled kinds are copied into every
            // returned row.
            var oadPhytos = OADPhytoSettingsDalService.LoadOADPhytos(domainId, businessResult, connectLocal);
            // The scope option follows connect as in the other load and save methods, and the
            // using below disposes the scope on every path.
            var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            using (transactionScope)
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // A device pull in Descending mode returns this domain's own row when one
                    // exists. Otherwise it falls back to every row of the Lanlavik domain, so a
                    // device always gets some settings.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.Descending
                        && filterBase.SyncFilter is DeviceSyncFilter)
                    {
                        // The IF EXISTS probe repeats the column list of the first branch; the
                        // fallback branch has no ThirdId filter, so per-third rows of the Lanlavik
                        // domain come back too, and only this text uses @LanlavikDomainId.
                        plotSettingsCommandString += @" 
                                                    IF EXISTS(
                                                                SELECT 
                                                                    PV.PlotSettings.Id,
                                                                    PV.PlotSettings.IsUndersownCropsManaged,
                                                                    PV.PlotSettings.IsSecondaryCropsManaged,
                                                                    PV.PlotSettings.IsSPEManaged,
                                                                    PV.PlotSettings.IsZNTManaged,
                                                                    PV.PlotSettings.IsSPEManureManaged,
                                                                    PV.PlotSettings.IsSPELiquidManureManaged,
                                                                    PV.PlotSettings.IsSPEOtherManaged,
                                                                    PV.PlotSettings.IsDairyCowsGrazingPresManaged,
                                                                    PV.PlotSettings.IsSendOnSFTPTracabilityEdition,
                                                                    PV.PlotSettings.ThirdId
                                                                FROM
                                                                    PV.PlotSettings
                                                                WHERE
                                                                    PV.PlotSettings.DomainId = @DomainId
                                                                    AND
                                                                    PV.PlotSettings.ThirdId IS NULL
                                                            )
                                                            BEGIN
                                                                    SELECT 
                                                                        PV.PlotSettings.Id,
                                                                        PV.PlotSettings.IsUndersownCropsManaged,
                                                                        PV.PlotSettings.IsSecondaryCropsManaged,
                                                                        PV.PlotSettings.IsSPEManaged,
                                                                        PV.PlotSettings.IsZNTManaged,
                                                                        PV.PlotSettings.IsSPEManureManaged,
                                                                        PV.PlotSettings.IsSPELiquidManureManaged,
                                                                        PV.PlotSettings.IsSPEOtherManaged,
                                                                        PV.PlotSettings.IsDairyCowsGrazingPresManaged,
                                                                        PV.PlotSettings.IsSendOnSFTPTracabilityEdition,
                                                                        PV.PlotSettings.ThirdId
                                                                    FROM
                                                                        PV.PlotSettings
                                                                    WHERE
                                                                        PV.PlotSettings.DomainId = @DomainId
                                                                        AND
                                                                        PV.PlotSettings.ThirdId IS NULL
                                                            END
                                                    ELSE
                                                            BEGIN
                                                                    SELECT 
                                                                        PV.PlotSettings.Id,
                                                                        PV.PlotSettings.IsUndersownCropsManaged,
                                                                        PV.PlotSettings.IsSecondaryCropsManaged,
                                                                        PV.PlotSettings.IsSPEManaged,
                                                                        PV.PlotSettings.IsZNTManaged,
                                                                        PV.PlotSettings.IsSPEManureManaged,
                                                                        PV.PlotSettings.IsSPELiquidManureManaged,
                                                                        PV.PlotSettings.IsSPEOtherManaged,
                                                                        PV.PlotSettings.IsDairyCowsGrazingPresManaged,
                                                                        PV.PlotSettings.IsSendOnSFTPTracabilityEdition,
                                                                        PV.PlotSettings.ThirdId
                                                                    FROM
                                                                        PV.PlotSettings
                                                                    WHERE
                                                                        PV.PlotSettings.DomainId = @LanlavikDomainId 
                                                            END
                                                ";
                    }
                    else
                    {
                        // Other filters select only the current domain's own row; the @-prefixed
                        // SELECT, FROM and WHERE are not valid SQL keywords as written, and this
                        // command goes through SqlQueryService.CompleteQuery before it runs.
                        plotSettingsCommandString +=
                            @"  @SELECT 
                                                        PV.PlotSettings.Id,
                                                        PV.PlotSettings.IsUndersownCropsManaged,
                                                        PV.PlotSettings.IsSecondaryCropsManaged,
                                                        PV.PlotSettings.IsSPEManaged,
                                                        PV.PlotSettings.IsZNTManaged,
                                                        PV.PlotSettings.IsSPEManureManaged,
                                                        PV.PlotSettings.IsSPELiquidManureManaged,
                                                        PV.PlotSettings.IsSPEOtherManaged,
                                                        PV.PlotSettings.IsDairyCowsGrazingPresManaged,
                                                        PV.PlotSettings.IsSendOnSFTPTracabilityEdition,
                                                        PV.PlotSettings.ThirdId
                                                 @FROM
                                                        PV.PlotSettings
                                                 @WHERE
                                                        PV.PlotSettings.DomainId = @DomainId
                                                        AND
                                                        PV.PlotSettings.ThirdId IS NULL ";
                    }
                    // The closing semicolon is appended after either text, so both branches end
                    // the batch the same way.
                    plotSettingsCommandString += " ; ";

                    using (plotSettingsCommand = connectLocal.CreateSqlCommand(plotSettingsCommandString))
                    {
                        // On complète les paramètres de la commande
                        CompleteLoadAllCommandParameters(plotSettingsCommand, filterBase, domainId);

                        // Only the last-entity id matching the current action is reset, to the
                        // string form of Guid.Empty; the other one keeps whatever the sync context
                        // already held.
                        if (syncAction == SyncAction.Create)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }

                        if (syncAction == SyncAction.Update)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        // On complète les éléments de la requête
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.Descending
                            && filterBase.SyncFilter is DeviceSyncFilter)
                        {
                            // The device text gets no CompleteQuery step; the command is only
                            // passed to UnmarkMainSqlWord.
                            SqlQueryService.UnmarkMainSqlWord(plotSettingsCommand);
                        }
                        else
                        {
                            // Other filters hand the command to CompleteQuery with the table name
                            // and its Id key column.
                            SqlQueryService.CompleteQuery(plotSettingsCommand, "PV.PlotSettings", "Id");
                        }


                        using (var record = plotSettingsCommand.ExecuteReader())
                        {
                            // Every row becomes its own PlotSettings, unlike LoadDataBaseSettings;
                            // the fallback branch, for example, can return one domain-level row
                            // plus one row per third.
                            while (record.Read())
                            {
                                plotSettings = new PlotSettings();
                                // The Id is read through SyncSqlQueryService.GetEntityId rather
                                // than the plain Guid reader used in LoadDataBaseSettings.
                                plotSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(record, "Id");
                                plotSettings.IsUndersownCropsManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsUndersownCropsManaged");
                                plotSettings.IsSecondaryCropsManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSecondaryCropsManaged");
                                plotSettings.IsSPEManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEManaged");
                                plotSettings.IsZNTManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsZNTManaged");
                                plotSettings.IsSPEManureManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEManureManaged");
                                plotSettings.IsSPELiquidManureManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPELiquidManureManaged");
                                plotSettings.IsSPEOtherManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEOtherManaged");
                                // A new list is built for each row, so changing one row's kinds
                                // leaves the others alone, though all rows start with the same
                                // enabled kinds.
                                plotSettings.OADPhytoKinds = new List<OADPhytoKind>(oadPhytos.Where(item => item.Value).Select(item => item.Key));
                                plotSettings.IsDairyCowsGrazingPressureManaged = SqlQueryService.GetBoolFromDataReader(record, "IsDairyCowsGrazingPresManaged");
                                plotSettings.IsSendOnSFTPTracabilityEdition = SqlQueryService.GetBoolFromDataReader(record, "IsSendOnSFTPTracabilityEdition");
                                // The thirdId parameter is overwritten with each row's value.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(record, "ThirdId");
                                // Null and Guid.Empty both leave ThirdId at its default, which is
                                // how a domain-level row is told apart from a per-third one.
                                if (thirdId != null && thirdId != Guid.Empty)
                                {
                                    plotSettings.ThirdId = thirdId.Value;
                                }
                                entities.Add(plotSettings);
                            }
                        }
                    }

                    // The phyto load can record violations; the scope is then left uncompleted,
                    // but the collection is still returned.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);

                    // A SQL error yields null rather than an empty collection; an empty collection
                    // means the query ran and found no rows.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return entities;
        }

        private static void CompleteLoadAllCommandParameters(SqlCommand plotSettingsCommand, FilterBase filter, int domainId)
        {
            plotSettingsCommand.Parameters.Clear();
            plotSettingsCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

            if (filter.FilterInfoLevels == FilterInfoLevels.Descending
                && filter.SyncFilter is DeviceSyncFilter)
            {
                plotSettingsCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            }
            // @ThirdId is bound as null for both query texts.
            plotSettingsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
        }

        /// <inheritdoc/>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            Connect connectLocal = null;

            // Create inserts every item and Update overwrites the domain row; any other action
            // writes nothing, yet the scope is still completed.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // Pour l'import, on se base sur le domaine courant du import
            int domainId = SqlQueryService.GetCurrentDomainId();

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    if (syncAction == SyncAction.Update)
                    {
                        // The UPDATE has no Id in its WHERE clause, so every item writes to the
                        // same domain-level row, and with several items the last one's values
                        // remain.
                        foreach (var plotSettings in settingsBases)
                        {
                            // Null entries are skipped without a violation.
                            if (plotSettings != null)
                            {
                                // Errors are caught per item, so a failing statement is recorded
                                // and the loop moves on; any such violation still stops the whole
                                // batch from being committed.
                                try
                                {
                                    // Phyto kinds are activated before the row is written, for the
                                    // domain from GetCurrentDomainId, while the statement binds
                                    // its domain through CreateDomainIdParameter.
                                    OADPhytoSettingsDalService.ActivateOADPhytoKinds(((PlotSettings)plotSettings).OADPhytoKinds, domainId, businessResult, connectLocal);
                                    var q1 = @"UPDATE PV.PlotSettings
                                                            SET PV.PlotSettings.IsUndersownCropsManaged = @IsUndersownCropsManaged,
                                                                PV.PlotSettings.IsSecondaryCropsManaged = @IsSecondaryCropsManaged,
                                                                PV.PlotSettings.IsSPEManaged = @IsSPEManaged,
                                                                PV.PlotSettings.IsZNTManaged = @IsZNTManaged,
                                                                PV.PlotSettings.IsSPEManureManaged = @IsSPEManureManaged,
                                                                PV.PlotSettings.IsSPELiquidManureManaged = @IsSPELiquidManureManaged,
                                                                PV.PlotSettings.IsSPEOtherManaged = @IsSPEOtherManaged,
                                                                PV.PlotSettings.IsDairyCowsGrazingPresManaged = @IsDairyCowsGrazingPresManaged,
                                                                PV.PlotSettings.IsSendOnSFTPTracabilityEdition = @IsSendOnSFTPTracabilityEdition
                                                            WHERE DomainId = @DomainId
                                                                AND ThirdId IS NULL;";

                                    using (var q1Cmd = connectLocal.CreateSqlCommand(q1))
                                    {
                                        q1Cmd.Parameters.Clear();

                                        q1Cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownCropsManaged", ((PlotSettings)plotSettings).IsUndersownCropsManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryCropsManaged", ((PlotSettings)plotSettings).IsSecondaryCropsManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManaged", ((PlotSettings)plotSettings).IsSPEManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZNTManaged", ((PlotSettings)plotSettings).IsZNTManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManureManaged", ((PlotSettings)plotSettings).IsSPEManureManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPELiquidManureManaged", ((PlotSettings)plotSettings).IsSPELiquidManureManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEOtherManaged", ((PlotSettings)plotSettings).IsSPEOtherManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDairyCowsGrazingPresManaged", ((PlotSettings)plotSettings).IsDairyCowsGrazingPressureManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSendOnSFTPTracabilityEdition", ((PlotSettings)plotSettings).IsSendOnSFTPTracabilityEdition));

                                        // Attaches the sync context for this class's SyncConcept
                                        // to the command before it runs.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, q1Cmd);

                                        q1Cmd.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException e)
                                {
                                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                                }
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Create)
                    {
                        // Every non-null item is inserted as a new domain-level row with its own
                        // SettingsId, so two items give two rows for the same domain.
                        foreach (var plotSettings in settingsBases)
                        {
                            if (plotSettings != null)
                            {
                                try
                                {
                                    OADPhytoSettingsDalService.ActivateOADPhytoKinds(((PlotSettings)plotSettings).OADPhytoKinds, domainId, businessResult, connectLocal);
                                    var q1 = @"INSERT INTO PV.PlotSettings( 
                                                                    PV.PlotSettings.Id,
                                                                    PV.PlotSettings.ThirdId,
                                                                    PV.PlotSettings.DomainId,
                                                                    PV.PlotSettings.IsUndersownCropsManaged,
                                                                    PV.PlotSettings.IsSecondaryCropsManaged,
                                                                    PV.PlotSettings.IsSPEManaged,
                                                                    PV.PlotSettings.IsZNTManaged,
                                                                    PV.PlotSettings.IsSPEManureManaged,
                                                                    PV.PlotSettings.IsSPELiquidManureManaged,
                                                                    PV.PlotSettings.IsSPEOtherManaged,
                                                                    PV.PlotSettings.IsDairyCowsGrazingPresManaged,
                                                                    PV.PlotSettings.IsSendOnSFTPTracabilityEdition)
                                                            VALUES( 
                                                                    @Id,
                                                                    @ThirdId,
                                                                    @DomainId,
                                                                    @IsUndersownCropsManaged,
                                                                    @IsSecondaryCropsManaged,
                                                                    @IsSPEManaged,
                                                                    @IsZNTManaged,
                                                                    @IsSPEManureManaged,
                                                                    @IsSPELiquidManureManaged,
                                                                    @IsSPEOtherManaged,
                                                                    @IsDairyCowsGrazingPresManaged,
                                                                    @IsSendOnSFTPTracabilityEdition); ";
                                    using (var q1Cmd = connectLocal.CreateSqlCommand(q1))
                                    {

                                        q1Cmd.Parameters.Clear();

                                        q1Cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        // ThirdId is written as null for every item, as in
                                        // SaveDataBaseSettings.
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", ((PlotSettings)plotSettings).SettingsId));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownCropsManaged", ((PlotSettings)plotSettings).IsUndersownCropsManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryCropsManaged", ((PlotSettings)plotSettings).IsSecondaryCropsManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManaged", ((PlotSettings)plotSettings).IsSPEManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZNTManaged", ((PlotSettings)plotSettings).IsZNTManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManureManaged", ((PlotSettings)plotSettings).IsSPEManureManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPELiquidManureManaged", ((PlotSettings)plotSettings).IsSPELiquidManureManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEOtherManaged", ((PlotSettings)plotSettings).IsSPEOtherManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDairyCowsGrazingPresManaged", ((PlotSettings)plotSettings).IsDairyCowsGrazingPressureManaged));
                                        q1Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSendOnSFTPTracabilityEdition", ((PlotSettings)plotSettings).IsSendOnSFTPTracabilityEdition));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, q1Cmd);

                                        q1Cmd.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException e)
                                {
                                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                                }
                            }
                        }
                    }

                    // Per-item errors and phyto activation violations both end up in
                    // businessResult, so a single one keeps every item of the batch from being
                    // committed.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // Catches SQL errors raised outside the per-item try blocks.
                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                }
                finally
                {
                    // Hands both connections to DalHelper.DisposeConnectLocal on every exit.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
    }
}
