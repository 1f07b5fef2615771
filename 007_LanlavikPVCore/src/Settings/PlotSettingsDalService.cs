/*
 * Reads and writes the domain-level row of PV.PlotSettings, which is the row for a domain id with
 * a null ThirdId, and deletes per-third rows. Loading maps that row to a PlotSettings and, only
 * when the row exists, adds the enabled OAD phyto kinds. Saving tries an UPDATE, falls back to an
 * INSERT when no row changed, then activates phyto kinds and stamps the row for sync. Each write
 * runs in a TransactionScope that is completed only when BusinessResult has no violations, and
 * SqlDataExceptionHandlerPlotSettings turns SQL errors into violations instead of rethrowing them.
 * The two Check methods compare stored flags with an in-memory PlotSettings on their own new
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Sync;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// A <see cref="PlotSettingsDalService"/> class is used to communicate with DB to manage <see cref="Lanlavik.PV.Common.Settings.PlotSettings"/>.
    /// </summary>
    public partial class PlotSettingsDalService : SettingsBaseDalService
    {
        #region Properties

        /// <inheritdoc/>
        public static SyncConcept SyncConcept => SyncConcept.PlotSettings;

        #endregion Properties

        #region Public methods

        /// <inheritdoc/>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // A new result is created on every call, so violations from earlier calls never carry
            // over, and callers read problems from this out value rather than from exceptions.
            businessResult = new BusinessResult();
            // Stays null when no domain-level row matches, and that null is what the method then
            // returns.
            PlotSettings plotSettings = null;
            Connect connectLocal = null;
            // DalHelper picks the scope option from connect; disposing the scope without calling
            // Complete means the work inside it is not committed.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Either the caller's connection or a local one; the finally block passes both
                    // to DalHelper.DisposeConnectLocal on every exit path, including the early
                    // return in the catch.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Only the domain-level row is read: ThirdId IS NULL excludes the per-third
                    // rows that Delete removes.
                    var q1 = @"SELECT 
                                                    PV.PlotSettings.Id,
                                                    PV.PlotSettings.IsUndersownCropsManaged,
                                                    PV.PlotSettings.IsSecondaryCropsManaged,
                                                    PV.PlotSettings.IsSPEManaged,
                                                    PV.PlotSettings.IsZNTManaged,
                                                    PV.PlotSettings.IsSPEManureManaged,
                                                    PV.PlotSettings.IsSPELiquidManureManaged,
                                                    PV.PlotSettings.IsSPEOtherManaged,
                                                    PV.PlotSettings.IsDairyCowsGrazingPresManaged,
                                                    PV.PlotSettings.IsSendOnSFTPTracabilityEdition
                                                FROM PV.PlotSettings
                                                WHERE PV.PlotSettings.DomainId = @DomainId
                                                    AND PV.PlotSettings.ThirdId IS NULL;";

                    using (var q1Cmd = connectLocal.CreateSqlCommand(q1))
                    {
                        // Clearing the list leaves @DomainId as the only parameter bound to the
                        // query.
                        q1Cmd.Parameters.Clear();

                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        using (var record = q1Cmd.ExecuteReader())
                        {
                            // If several rows match, each one replaces the previous object, so the
                            // last row read wins; with no row the loop body never runs.
                            while (record.Read())
                            {
                                plotSettings = new PlotSettings();
                                plotSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(record, "Id");
                                // These flags are read as small integers and kept as numbers, not
                                // booleans; CheckSPEManagedIsUnchecked treats 0 as the unchecked
                                // value of three of them.
                                plotSettings.IsUndersownCropsManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsUndersownCropsManaged");
                                plotSettings.IsSecondaryCropsManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSecondaryCropsManaged");
                                plotSettings.IsSPEManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEManaged");
                                plotSettings.IsZNTManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsZNTManaged");
                                plotSettings.IsSPEManureManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEManureManaged");
                                plotSettings.IsSPELiquidManureManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPELiquidManureManaged");
                                plotSettings.IsSPEOtherManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEOtherManaged");
                                // The column is named IsDairyCowsGrazingPresManaged while the
                                // property uses the longer name; the SELECT, UPDATE and INSERT
                                // texts all use the column name.
                                plotSettings.IsDairyCowsGrazingPressureManaged = SqlQueryService.GetBoolFromDataReader(record, "IsDairyCowsGrazingPresManaged");
                                plotSettings.IsSendOnSFTPTracabilityEdition = SqlQueryService.GetBoolFromDataReader(record, "IsSendOnSFTPTracabilityEdition");
                            }
                        }
                    }

                    // Phyto kinds are loaded only for an existing row, so a missing row still
                    // yields null rather than an object holding nothing but phyto data.
                    if (plotSettings != null)
                    {
                        // On charge la liste des phyto
                        var oadPhytos = OADPhytoSettingsDalService.LoadOADPhytos(domainId, businessResult, connectLocal);
                        // On charge la liste des phyto ainsi activés
                        plotSettings.OADPhytoKinds = new List<OADPhytoKind>(oadPhytos.Where(item => item.Value).Select(item => item.Key));
                    }

                    // The phyto load can add violations; the scope is then left uncompleted, yet
                    // the settings object built so far is still returned.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // Returning null after the handler records the error tells the caller nothing
                    // was loaded; the violations are in businessResult.
                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);

                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return plotSettings;
        }

        /// <inheritdoc/>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The cast throws InvalidCastException for any other SettingsBase subtype; a null
            // settings passes the cast and fails later when its properties are read.
            var plotSettings = (PlotSettings)settings;
            Connect connectLocal = null;
            // Stays 0 when the UPDATE finds no row or throws, and that 0 is what triggers the
            // INSERT below.
            var rowsNumberAffected = 0;

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // The UPDATE targets the domain-level row by DomainId, so an existing row
                    // keeps its stored Id and plotSettings.SettingsId matters only when a row has
                    // to be created.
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

                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownCropsManaged", plotSettings.IsUndersownCropsManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryCropsManaged", plotSettings.IsSecondaryCropsManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManaged", plotSettings.IsSPEManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZNTManaged", plotSettings.IsZNTManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManureManaged", plotSettings.IsSPEManureManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPELiquidManureManaged", plotSettings.IsSPELiquidManureManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEOtherManaged", plotSettings.IsSPEOtherManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDairyCowsGrazingPresManaged", plotSettings.IsDairyCowsGrazingPressureManaged));
                        q1Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSendOnSFTPTracabilityEdition", plotSettings.IsSendOnSFTPTracabilityEdition));

                        // An UPDATE error is recorded but not rethrown; rowsNumberAffected stays
                        // 0, so the INSERT is still attempted, and the recorded violation later
                        // keeps the scope from completing.
                        try
                        {
                            rowsNumberAffected = q1Cmd.ExecuteNonQuery();
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                        }
                    }

                    // 0 means no domain-level row existed yet, as on the first save for a domain;
                    // 1 means the existing row was overwritten and no insert is needed.
                    if (rowsNumberAffected == 0)
                    {
                        var q2 = @"INSERT INTO PV.PlotSettings( 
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
                                                @IsSendOnSFTPTracabilityEdition);";

                        using (var q2Cmd = connectLocal.CreateSqlCommand(q2))
                        {
                            q2Cmd.Parameters.Clear();

                            // The new row takes its Id from the in-memory settings, and the sync
                            // stamp below looks the row up by that same Id.
                            q2Cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plotSettings.SettingsId));
                            // ThirdId is always written as null, which makes the new row the
                            // domain-level one that LoadDataBaseSettings reads.
                            q2Cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownCropsManaged", plotSettings.IsUndersownCropsManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryCropsManaged", plotSettings.IsSecondaryCropsManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManaged", plotSettings.IsSPEManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZNTManaged", plotSettings.IsZNTManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEManureManaged", plotSettings.IsSPEManureManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPELiquidManureManaged", plotSettings.IsSPELiquidManureManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSPEOtherManaged", plotSettings.IsSPEOtherManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDairyCowsGrazingPresManaged", plotSettings.IsDairyCowsGrazingPressureManaged));
                            q2Cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSendOnSFTPTracabilityEdition", plotSettings.IsSendOnSFTPTracabilityEdition));

                            try
                            {
                                q2Cmd.ExecuteNonQuery();
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                            }
                        }
                    }

                    // Activation runs whether the row was updated or inserted, and it shares
                    // businessResult and the connection, so its violations also block Complete.
                    OADPhytoSettingsDalService.ActivateOADPhytoKinds(plotSettings.OADPhytoKinds, domainId, businessResult, connectLocal);

                    // Actualise les enregistrements mobilité impactés en ajoutant timestamp et flag d'envoi
                    SyncSqlQueryService.LockRecordWithSyncContext(
                        SyncConcept.PlotSettings,
                        "PV.PlotSettings",
                        new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = plotSettings.SettingsId.ToString() } },
                        connectLocal);

                    // Any violation recorded by the UPDATE, the INSERT or the phyto activation
                    // leaves the scope uncompleted, so none of these writes is committed.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // SQL errors from the calls after the INSERT land here; the method returns
                    // nothing, so callers must inspect businessResult.
                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <inheritdoc />
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Unlike the load and save methods, Delete takes businessResult from the caller
            // instead of creating one, and all three arguments must be non-null.
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            // The scope uses default options rather than one derived from connect, and connect is
            // used directly, so Delete never creates or disposes a connection itself.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope())
            {
                try
                {
                    // Removes per-third rows only: a NULL ThirdId never matches the IN list, so
                    // the domain-level row survives, and an empty thirdIds list deletes nothing.
                    var q1 =
                        @" DELETE PV.PlotSettings 
                                  WHERE PV.PlotSettings.DomainId = @DomainId
                                  AND PV.PlotSettings.ThirdId IN (Select id FROM @thirdIds);";

                    using (var q1Cmd = connect.CreateSqlCommand(q1))
                    {
                        q1Cmd.Parameters.Clear();

                        // The domain id comes from SqlQueryService, not from a method argument.
                        q1Cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids go as one table-valued parameter that the query reads with
                        // SELECT id, so its row type needs an id column.
                        q1Cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        q1Cmd.ExecuteNonQuery();
                    }

                    // businessResult comes from the caller, so violations it already held before
                    // the call also keep this delete from being completed.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);
                }
            }
        }


        /// <summary>
        /// Vérifie si le zntManaged a été modifié.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public static bool CheckZNTManagedIsChanged(SettingsBase settings, PVContextLevel level, BusinessResult businessResult)
        {
            // The cast runs before the null check; a null settings becomes a null plotSettings and
            // is then rejected by CheckNullParameter.
            var plotSettings = (PlotSettings)settings;
            var q1 = string.Empty;
            SqlCommand q1Cmd;
            SqlDataReader record;
            int domainId;
            short? newZntManaged = null;
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            ParameterHelper.CheckNullParameter(level, nameof(level));

            // A null result is replaced by a local one so SQL errors can still be analyzed; the
            // caller never sees that object.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Job -> domaine Lanlavik
            if (level == PVContextLevel.Job)
            {
                // For the Job level the out argument replaces businessResult, so later SQL
                // violations go to the object GetLanlavikDomain returned and not to the one the
                // caller passed in.
                domainId = PVContextService.GetLanlavikDomain(out businessResult);
            }
            else
            {
                // Any other level uses the domain of the current service context.
                domainId = ServiceContext.Current.DomainId;
            }

            // A new Connect is opened here, independent of any connection the caller holds, and
            // the using declaration disposes it when the method returns.
            using var connectLocal = new Connect();
            connectLocal.Open();

            q1 = @"SELECT 
                                                    PV.PlotSettings.IsZNTManaged
                                              FROM
                                                    PV.PlotSettings
                                              WHERE
                                                    PV.PlotSettings.DomainId = @DomainId
                                                    AND PV.PlotSettings.ThirdId IS NULL;";

            try
            {
                using (q1Cmd = connectLocal.CreateSqlCommand(q1))
                {
                    q1Cmd.Parameters.Clear();

                    q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    using (record = q1Cmd.ExecuteReader())
                    {
                        // With no matching row the value stays null; with several rows the last
                        // one read wins.
                        while (record.Read())
                        {
                            newZntManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsZNTManaged");
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);

                // A failed read counts as a change, so callers act as though the flag was
                // modified.
                return true;
            }

            // En DB on a une valeur et pas celle de l'objet en paramètre : on renvoi true
            if (newZntManaged.HasValue && newZntManaged != plotSettings.IsZNTManaged)
            {
                return true;
            }

            // Equal values or no stored row end here: stored 1 with in-memory 1, or no row at all,
            // returns false, while stored 1 with in-memory 0 returned true above.
            return false;
        }

        /// <summary>
        /// Vérifie si le SPEManaged a été décoché.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public static bool CheckSPEManagedIsUnchecked(SettingsBase settings, PVContextLevel level, BusinessResult businessResult)
        {
            var plotSettings = (PlotSettings)settings;
            var q1 = string.Empty;
            SqlCommand q1Cmd;
            SqlDataReader record;
            int domainId;
            // Each stays null unless a domain-level row is read, and a null value makes its check
            // below fail at HasValue.
            short? newSpeManureManaged = null;
            short? newSpeLiquidManureManaged = null;
            short? newSpeOtherManaged = null;
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            ParameterHelper.CheckNullParameter(level, nameof(level));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Job -> domaine Lanlavik
            if (level == PVContextLevel.Job)
            {
                // As in CheckZNTManagedIsChanged, the Job level uses the Lanlavik domain and
                // replaces businessResult with the object returned here.
                domainId = PVContextService.GetLanlavikDomain(out businessResult);
            }
            else
            {
                domainId = ServiceContext.Current.DomainId;
            }

            using var connectLocal = new Connect();
            connectLocal.Open();

            q1 = @"SELECT 
                                                    PV.PlotSettings.IsSPEManureManaged,
                                                    PV.PlotSettings.IsSPELiquidManureManaged,
                                                    PV.PlotSettings.IsSPEOtherManaged
                                              FROM
                                                    PV.PlotSettings
                                              WHERE
                                                    PV.PlotSettings.DomainId = @DomainId
                                                    AND PV.PlotSettings.ThirdId IS NULL;";

            try
            {
                using (q1Cmd = connectLocal.CreateSqlCommand(q1))
                {
                    q1Cmd.Parameters.Clear();

                    q1Cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    using (record = q1Cmd.ExecuteReader())
                    {
                        while (record.Read())
                        {
                            newSpeManureManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEManureManaged");
                            newSpeLiquidManureManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPELiquidManureManaged");
                            newSpeOtherManaged = SqlQueryService.GetSmallIntFromDataReader(record, "IsSPEOtherManaged");
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandlerPlotSettings().Analyze(e, businessResult);

                // As for ZNT, a read error is reported as though a flag had been unchecked.
                return true;
            }

            // Il y a une valeur en DB
            if (newSpeManureManaged.HasValue &&
                (newSpeManureManaged != plotSettings.IsSPEManureManaged)
                &&
                // Et voici la modification qui a été faite en mémoire 
                plotSettings.IsSPEManureManaged == 0)
            {

                // True only for a move from a different stored value to 0 in memory: stored 1 and
                // memory 0 gives true, stored 0 and memory 0 gives false, and stored 0 and memory
                // 1 gives false because the new value is not 0.
                return true;
            }

            // Same rule for the liquid manure flag; the three checks are independent, so any one
            // flag reaching 0 is enough.
            if (newSpeLiquidManureManaged.HasValue &&
                (newSpeLiquidManureManaged != plotSettings.IsSPELiquidManureManaged)
                &&
                plotSettings.IsSPELiquidManureManaged == 0)
            {
                return true;
            }

            if (newSpeOtherManaged.HasValue &&
                (newSpeOtherManaged != plotSettings.IsSPEOtherManaged)
                &&
                // Et voici la modification qui a été faite en mémoire 
                plotSettings.IsSPEOtherManaged == 0)
            {
                return true;
            }

            // Reached when none of the three flags went to 0, or when no domain-level row exists.
            return false;
        }

        #endregion Public methods
    }
}
