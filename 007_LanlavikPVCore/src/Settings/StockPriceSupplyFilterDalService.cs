/*
 * Reads, saves and deletes the stock price supply filter settings kept in PV.StockSupplySettings:
 * one header row per domain and optional third, plus one PV.StockSupplySettings_SupplyKind row per
 * chosen supply kind. Each method runs inside a TransactionScope and completes it only when
 * businessResult holds no violations, so any recorded error rolls the work back. Load and Save get
 * a local connection through DalHelper from connect and hand it back in finally, while Delete uses
 * connect directly. SqlExceptions are passed to Analyze with businessResult instead of being
 * rethrown.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Common.Resources;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// DAL Service pour le stockage des paramètres applicatifs de l'application.
    /// </summary>
    internal class StockPriceSupplyFilterDalService : SettingsBaseDalService
    {
        #region DataBaseSettings

        /// <summary>
        /// Lit les paramètres applicatifs de la base de données en fonction du niveau.
        /// </summary>
        /// <param name="level">Niveau de paramètrage.</param>
        /// <param name="thirdId">Tiers en paramètre.</param>
        /// <param name="domainId">Domaine.</param>
        /// <param name="connect">Connexion.</param>
        /// <param name="businessResult">Retour métier éventuel.</param>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // As an out parameter, businessResult starts empty on every call and carries only this
            // read's errors.
            businessResult = new BusinessResult();
            StockPriceSupplyFilterSettings res = null;
            Connect connectLocal = null;
            // The LEFT OUTER JOIN repeats the header columns on every row, once per linked supply
            // kind. first marks the first row so the settings object is built only once.
            bool first = true;
            using (TransactionScope trs = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    String cmdText = @"SELECT	PV.StockSupplySettings.Id as Id,
                                                        PV.StockSupplySettings.IsOnlySupplyUsed as IsOnlySupplyUsed,
			                                            PV.StockSupplySettings_SupplyKind.SupplyKindId as SupplyKindId
                                                FROM PV.StockSupplySettings
                                                LEFT OUTER JOIN PV.StockSupplySettings_SupplyKind ON PV.StockSupplySettings_SupplyKind.StockSupplySettingsId = PV.StockSupplySettings.Id
				                                WHERE PV.StockSupplySettings.DomainId = @DomainId";
                    // Only ClientLevel with a thirdId filters on that third. Every other level,
                    // and ClientLevel without a thirdId, reads the domain-wide row whose ThirdId
                    // is NULL.
                    if (level == PVContextLevel.ClientLevel && thirdId != null)
                    {
                        cmdText += " AND PV.StockSupplySettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        cmdText += " AND PV.StockSupplySettings.ThirdId IS NULL;";
                    }
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(cmdText))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is always sent, even when the text uses ThirdId IS NULL and
                        // does not refer to it.
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            // Example: a header with supply kinds 3 and 5 gives two rows and
                            // SupplyKinds [3, 5]. A header with no kinds gives one row with a NULL
                            // SupplyKindId and an empty list. No header gives no rows, and res
                            // stays null.
                            while (dtr.Read())
                            {
                                if (first)
                                {
                                    res = new StockPriceSupplyFilterSettings();
                                    res.SettingsId = SqlQueryService.GetGuidFromDataReader(dtr, "Id");
                                    // The flag is stored as a smallint; any nonzero value reads as
                                    // true.
                                    res.IsOnlySupplyUsed = SqlQueryService.GetSmallIntFromDataReader(dtr, "IsOnlySupplyUsed") != 0;
                                    res.SupplyKinds = new List<int>();
                                    first = false;
                                }
                                
                                int? SupplyKindId = SqlQueryService.GetNullableIntFromDataReader(dtr, "SupplyKindId");
                                // A NULL SupplyKindId comes from the outer join when the header
                                // has no linked kinds, so it is skipped.
                                if (SupplyKindId.HasValue)
                                {
                                    res.SupplyKinds.Add(SupplyKindId.Value);
                                }
                            }
                        }
                    }
                    if (!businessResult.HasViolations())
                    {
                        trs.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // The scope is not completed here, so it rolls back on dispose. The returned
                    // null looks the same as "no header found", and only businessResult tells the
                    // two cases apart.
                    SqlExceptionHandler.Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    // finally runs on both the return-null path and the normal path, so the local
                    // connection is handed back in either case.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return res;
        }


        /// <summary>
        /// Sauvegarde un critère de filtre des prix sur les appros.
        /// </summary>
        /// <param name="level">Niveau de paramètrage.</param>
        /// <param name="thirdId">Tiers en paramètre.</param>
        /// <param name="domainId">Domaine du niveau.</param>
        /// <param name="settings">paramètres à sauvegarder.</param>
        /// <param name="connect">Connexion.</param>
        /// <param name="businessResult">Retour métier éventuel.</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // A settings object of another type makes this cast throw InvalidCastException. A null
            // settings passes the cast and fails at the first property read below.
            StockPriceSupplyFilterSettings stockPriceSupplyFilterSettings = (StockPriceSupplyFilterSettings)settings;
            Connect connectLocal = null;
            
            using (TransactionScope trs = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Saving is an upsert: update the header matched by Id, domain and third, and
                    // insert it when no row was updated.
                    String cmdText = @"   UPDATE PV.StockSupplySettings
                                                    SET 
                                                        PV.StockSupplySettings.IsOnlySupplyUsed = @IsOnlySupplyUsed
                                                    WHERE Id = @Id AND DomainId = @DomainId";
                    // A NULL ThirdId needs IS NULL, because under default ANSI_NULLS the
                    // comparison ThirdId = @ThirdId is never true when either side is NULL.
                    if (thirdId == null)
                    {
                        cmdText += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        cmdText += " AND ThirdId = @ThirdId;";
                    }
                    // rowPasteCount holds the number of updated rows. It stays 0 if the update
                    // throws, so the insert below is then tried as well.
                    int rowPasteCount = 0;
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(cmdText))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", stockPriceSupplyFilterSettings.SettingsId));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // true is stored as 1 and false as 0, matching the nonzero test used when
                        // loading.
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsOnlySupplyUsed", stockPriceSupplyFilterSettings.IsOnlySupplyUsed ? (short)1 : (short)0));

                        try
                        {
                            rowPasteCount = cmd.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            // The error is analysed into businessResult and execution goes on. Any
                            // violation recorded keeps the transaction from being completed at the
                            // end.
                            new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(ex, businessResult);
                        }
                    }

                    // Zero rows updated means no header exists yet for this Id, domain and third,
                    // so one is inserted with the same four values.
                    if (rowPasteCount == 0)
                    {
                        cmdText = @"INSERT INTO PV.StockSupplySettings(Id, ThirdId, DomainId, IsOnlySupplyUsed)
                                        			VALUES(@Id, @ThirdId, @DomainId, @IsOnlySupplyUsed);";

                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(cmdText))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", stockPriceSupplyFilterSettings.SettingsId));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsOnlySupplyUsed", stockPriceSupplyFilterSettings.IsOnlySupplyUsed ? (short)1 : (short)0));

                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(ex, businessResult);
                            }
                        }
                    }
                    // Supply kinds are replaced rather than merged: every link row of this header
                    // in the domain is deleted, then the current list is inserted.
                    cmdText = @"DELETE FROM PV.StockSupplySettings_SupplyKind
                                            WHERE PV.StockSupplySettings_SupplyKind.StockSupplySettingsId = @SettingsId
                                            AND PV.StockSupplySettings_SupplyKind.DomainId = @DomainId;";

                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(cmdText))
                    {
                        cmd.Parameters.Clear();
                        // This @DomainId comes from the domainId argument, so the link rows
                        // follow the same domain as the header.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", stockPriceSupplyFilterSettings.SettingsId));
                        // This delete and the link inserts have no inner catch. A SqlException
                        // from them skips the remaining steps and reaches the outer catch.
                        cmd.ExecuteNonQuery();
                    }
                    // A null or empty SupplyKinds leaves the header with no linked kinds after the
                    // delete above.
                    if (stockPriceSupplyFilterSettings.SupplyKinds != null && stockPriceSupplyFilterSettings.SupplyKinds.Any())
                    {
                        cmdText = @"INSERT INTO PV.StockSupplySettings_SupplyKind(StockSupplySettingsId, DomainId, SupplyKindId)
                                                VALUES (@SettingsId, @DomainId, @SupplyKindId);";
                        // One command is reused for every kind, with its parameters cleared and
                        // added again on each pass. For example, kinds [2, 7] run two inserts.
                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(cmdText))
                        {
                            foreach (int supply in stockPriceSupplyFilterSettings.SupplyKinds)
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", supply));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", stockPriceSupplyFilterSettings.SettingsId));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // Violations gathered by the inner catches mean the header update or insert
                    // failed. In that case nothing is committed, including the link changes.
                    if (!businessResult.HasViolations())
                    {
                        trs.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Supprime une liste de paramètres de prix stock à partir l'id du tiers
        /// </summary>
        /// <param name="thirdIds">Id des tiers à supprimer</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Retour métier</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            // RequiresNew runs the deletes in a transaction of their own, separate from any
            // transaction open in the caller.
            using (TransactionScope trs = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    // Sup les liens vers type d'activités (apiculture, cunicole ...)
                    String deleteLinkSupplyKind = @" DELETE PV.StockSupplySettings_SupplyKind
                                  WHERE PV.StockSupplySettings_SupplyKind.DomainId = @DomainId
                                  AND PV.StockSupplySettings_SupplyKind.StockSupplySettingsId IN (Select id FROM PV.StockSupplySettings
                                                                                            WHERE PV.StockSupplySettings.ThirdId IN (Select id from @thirdIds));";
                    // Links are deleted before headers because they are found through a subquery
                    // on StockSupplySettings by ThirdId. If the headers were deleted first, that
                    // subquery would match nothing and the links would remain.
                    using (SqlCommand cmdDeleteLinkSupplyKind = connect.CreateSqlCommand(deleteLinkSupplyKind))
                    {
                        cmdDeleteLinkSupplyKind.Parameters.Clear();
                        // Both deletes take @DomainId from CreateDomainIdParameter rather than
                        // from an argument of this method.
                        cmdDeleteLinkSupplyKind.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // thirdIds is sent as a table-valued parameter and read with SELECT id
                        // FROM @thirdIds. An empty list matches no rows and deletes nothing.
                        cmdDeleteLinkSupplyKind.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        cmdDeleteLinkSupplyKind.ExecuteNonQuery();
                    }

                    String deletePriceSettings = @" DELETE PV.StockSupplySettings 
                                                  WHERE PV.StockSupplySettings.DomainId = @DomainId
                                                  AND PV.StockSupplySettings.ThirdId IN (Select id FROM @thirdIds);";

                    using (SqlCommand cmdDeletePriceSettings = connect.CreateSqlCommand(deletePriceSettings))
                    {
                        cmdDeletePriceSettings.Parameters.Clear();
                        cmdDeletePriceSettings.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdDeletePriceSettings.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        cmdDeletePriceSettings.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                    {
                        trs.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // The exception is analysed into businessResult and not rethrown. The scope is
                    // left uncompleted, so both deletes roll back together.
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(ex, businessResult);
                }
            }
        }

        #endregion
    }
}
