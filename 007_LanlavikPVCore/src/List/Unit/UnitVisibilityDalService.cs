/*
 * Reads, updates and copies rows of PV.UnitVisibility, where each row holds four integer usage
 * flags for one unit id within one domain. Loading builds SQL text from the filter and the current
 * sync action, lets SqlQueryService complete it with paging, and maps each row into a
 * UnitVisibility, returning null rather than an empty collection. Updating runs one parameterized
 * UPDATE per entity inside a new transaction that commits only if no violation was recorded.
 * Duplication copies the Lanlavik domain's rows into the current domain with a single
 * INSERT…SELECT. SQL errors caught in updating and duplication become violations in the
 * BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Linq;
using System.Text;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// A couche Acces à données: Visibilité des unités
    /// </summary>
    public class UnitVisibilityDalService
    {
        #region Load

        /// <summary>
        /// Permet de charger des visibilités d'unités
        /// </summary>
        /// <param name="filter">Filtre utilisé pour la sélection des visibilités d'unités</param>
        /// <param name="br">Business Result</param>
        /// <returns>UnitVisibilityCollection</returns>
        public UnitVisibilityCollection LoadUnitVisibilities(UnitVisibilityFilter filter, BusinessResult br)
        {
            var visibilities = new UnitVisibilityCollection();

            // The session reports errors into br, and its work is completed only if br is still
            // successful at the end of the block.
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<UnitVisibility>>(br))
            {
                // The sync action is read once and reused for the query text, the parameters and
                // the row mapping, so the three stay consistent.
                var syncAction = SyncSqlQueryService.GetSyncAction();
                var query = BuildLoadUnitVisibilitiesQuery(filter, syncAction);

                using (var con = scope.CreateSqlCommand(query))
                {
                    // The DomainId parameter is added in every case, including the sync Delete
                    // query, whose text has no WHERE clause.
                    con.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // These conditions match the ones that add the IN (SELECT Id FROM @UnitIds)
                    // clause in BuildLoadUnitVisibilitiesQuery; if they differ, the query and its
                    // parameters no longer line up.
                    if (filter.FilterInfoLevels == FilterInfoLevels.Synchronization && syncAction != SyncAction.Delete
                        && filter.SyncFilter != null && filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
                    {
                        con.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", filter.SyncFilter.IdsToLoad));
                    }

                    //Ajout du paging
                    SqlQueryService.CompleteMultiKeyQuery(con, "PV.UnitVisibility", new[] { "UnitId", "DomainId" }, null);

                    using (var reader = con.ExecuteReader())
                    {
                        UnitVisibility visibility = null;
                        while (reader.Read())
                        {
                            visibility = LoadUnitVisibilitiesRead(syncAction, reader);
                            visibilities.Add(visibility);
                        }
                    }
                }

                if (br.IsSuccess)
                    scope.Complete();
            }

            // Callers receive null when no row matched, not an empty collection.
            if (visibilities.IsNotNullOrEmpty())
                return visibilities;
            else
                return null;
        }

        /// <summary>
        /// Permet de charger une ou plusieurs UnitVisibility depuis un DataReader
        /// </summary>
        /// <param name="syncAction">Filtre lié à la synchronisation</param>
        /// <param name="reader">Jeu de résultat de la requête</param>
        /// <returns>UnitVisibility</returns>
        static private UnitVisibility LoadUnitVisibilitiesRead(SyncAction syncAction, DataAccessReaderResult reader)
        {
            var visibility = new UnitVisibility();
            // The id is read through SyncSqlQueryService, as in every sync mode; it is the only
            // value filled when the action is Delete.
            visibility.UnitId = SyncSqlQueryService.GetEntityId<Guid>(reader, "UnitId");

            if (syncAction != SyncAction.Delete)
            {
                // Each flag falls back to 0 when the column is NULL: a NULL IsSupplyUsed becomes
                // 0, while a stored 1 stays 1.
                int? isSupplyUsed = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsSupplyUsed");

                visibility.IsSupplyUsed = 0;
                if (isSupplyUsed.HasValue)
                    visibility.IsSupplyUsed = isSupplyUsed.Value;

                int? isHarvestUsed = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsHarvestUsed");

                visibility.IsHarvestUsed = 0;
                if (isHarvestUsed.HasValue)
                    visibility.IsHarvestUsed = isHarvestUsed.Value;

                int? isEquipmentUsed = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsEquipmentUsed");

                visibility.IsEquipmentUsed = 0;
                if (isEquipmentUsed.HasValue)
                    visibility.IsEquipmentUsed = isEquipmentUsed.Value;

                int? isPlotUsed = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsPlotUsed");

                visibility.IsPlotUsed = 0;
                if (isPlotUsed.HasValue)
                    visibility.IsPlotUsed = isPlotUsed.Value;
            }

            return visibility;
        }

        /// <summary>
        /// Methode permettant de construire le query pour LoadUnitVisibilities 
        /// </summary>
        /// <param name="filter">Filtre utilisé pour la sélection des visibilités d'unités</param>
        /// <param name="syncAction">Filtre lié à la synchronisation</param>
        /// <returns>requête SQL</returns>
        static private string BuildLoadUnitVisibilitiesQuery(UnitVisibilityFilter filter, SyncAction syncAction)
        {
            var sql = new StringBuilder();
            // The @ before SELECT, FROM and WHERE is part of the text that CompleteMultiKeyQuery
            // later receives through the command.
            sql.Append(@"  @SELECT  PV.UnitVisibility.UnitId, 
                                PV.UnitVisibility.IsHarvestUsed, 
                                PV.UnitVisibility.IsSupplyUsed, 
                                PV.UnitVisibility.IsEquipmentUsed,
                                PV.UnitVisibility.IsPlotUsed 
                        @FROM    
                                PV.UnitVisibility ");

            // There are three cases. Outside synchronization, rows are filtered by domain. During
            // synchronization other than Delete, they are filtered by domain and, if ids are
            // given, by unit id. For a sync Delete, no WHERE clause is appended.
            if (filter.FilterInfoLevels != FilterInfoLevels.Synchronization)
            {
                sql.Append(@"
                        @WHERE   
                                PV.UnitVisibility.DomainId = @DomainId ");
            }
            else
            {
                if (syncAction != SyncAction.Delete)
                {
                    sql.Append(@"
                             @WHERE   
                                PV.UnitVisibility.DomainId = @DomainId ");

                    if (filter.SyncFilter != null && filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
                    {
                        // Restricts the rows to the unit ids passed in the @UnitIds table
                        // parameter that LoadUnitVisibilities adds.
                        sql.Append(@" AND PV.UnitVisibility.UnitId IN (SELECT Id FROM @UnitIds) ");
                    }
                }
            }
            sql.Append(";");

            return sql.ToString();
        }

        #endregion

        #region Update

        /// <summary>
        /// Permet de mettre à jour une ou plusieurs visibilités d'unités
        /// </summary>
        /// <param name="unitVisibilities">visibilités d'unités à mettre à jour</param>
        /// <param name="unitVisibilityFilter">Le filtre des visibilités d'unités</param>
        /// <param name="businessResult">Object de retour</param>
        public void UpdateUnitVisibilities(UnitVisibilityCollection unitVisibilities, UnitVisibilityFilter unitVisibilityFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(unitVisibilities, "unitVisibilities");
            ParameterHelper.CheckNullParameter(unitVisibilityFilter, "unitVisibilityFilter");
            // Rejects a filter whose info level is Synchronization, through SyncSqlQueryService's
            // own check.
            SyncSqlQueryService.CheckSyncNullParameter(unitVisibilityFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            SqlCommand sqlCommand;
            // RequiresNew gives this update its own transaction, separate from any ambient one, so
            // its commit or rollback covers only these rows.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var con = new Connect())
                {
                    con.Open();

                    // The command is built once and reused for every entity; only its parameters
                    // change between rows.
                    sqlCommand = con.CreateSqlCommand(@" UPDATE PV.UnitVisibility SET IsHarvestUsed = @IsHarvestUsed, IsSupplyUsed = @IsSupplyUsed, IsEquipmentUsed = @IsEquipmentUsed, IsPlotUsed = @IsPlotUsed  
                            WHERE (UnitId = @UnitId AND DomainId = @DomainId);");

                    foreach (UnitVisibility unitVisibility in unitVisibilities)
                    {
                        // Null entries in the collection are skipped without a violation.
                        if (unitVisibility != null)
                        {
                            try
                            {
                                // Clearing first is needed because the command is reused;
                                // otherwise the previous row's six parameters would still be
                                // attached.
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", unitVisibility.UnitId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestUsed", unitVisibility.IsHarvestUsed));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSupplyUsed", unitVisibility.IsSupplyUsed));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsEquipmentUsed", unitVisibility.IsEquipmentUsed));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlotUsed", unitVisibility.IsPlotUsed));

                                try
                                {
                                    sqlCommand.ExecuteNonQuery();
                                }
                                catch (SqlException sqlEx)
                                {
                                    // A failed UPDATE is recorded as a NobodyUpdated error on that
                                    // entity, with its unit id and the SQL message, and the loop
                                    // goes on to the next entity.
                                    string[] parameterError = { unitVisibility.UnitId.ToString(), sqlEx.Message };
                                    businessResult.EntitiesRef[unitVisibility].Violations.Add(BusinessErrorKindsPV.SQL.NobodyUpdated, BusinessViolationLevel.Error, "Core.List.Unit.Message.UnitNotUpdated", parameterError);
                                }
                            }
                            catch (SqlException ex)
                            {
                                // A SqlException raised outside the execute call is analyzed
                                // against the current entity, and the remaining entities are not
                                // processed.
                                new SqlDataExceptionHandler<UnitVisibility>().Analyze(ex, unitVisibility, businessResult);
                                break;
                            }
                        }
                    }

                    // Any violation, including ones already in a result passed in, leaves the
                    // scope uncompleted, so every row updated in this call is rolled back
                    // together.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
            }
        }

        /// <summary>
        /// Methode permettant de mettre à jour le UnitVisibility pour le cas où un duplicate est fait
        /// </summary>
        /// <param name="connect">connection pour tests unitaires</param>
        /// <param name="businessResult">Business Result</param>
        public void DuplicateUnitVisibility(Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The transaction option and the connection both depend on whether a connection was
            // passed in, so a supplied connection and a null one are handled by the same code
            // path.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect conGestPV = null;
                try
                {
                    conGestPV = DalHelper.GetConnectLocal(connect);

                    #region DuplicateUnitVisibility
                    // Copies every visibility row of the Lanlavik domain into the current domain,
                    // keeping the same unit ids and flags. Rows that already exist in the current
                    // domain are not checked first.
                    const string sql = @"INSERT INTO PV.UnitVisibility 
				                                        (
					                                        UnitId, 
					                                        IsEquipmentUsed, 
					                                        IsHarvestUsed, 
					                                        IsPlotUsed, 
					                                        IsSupplyUsed, 
					                                        DomainId
				                                        )
                                                    SELECT 
                                                            PV.UnitVisibility.UnitId,
                                                            PV.UnitVisibility.IsEquipmentUsed,
                                                            PV.UnitVisibility.IsHarvestUsed,
                                                            PV.UnitVisibility.IsPlotUsed,
                                                            PV.UnitVisibility.IsSupplyUsed,
                                                            @DomainId
                                                    FROM PV.UnitVisibility
                                                    WHERE PV.UnitVisibility.DomainId = @LanlavikDomainId";

                    using (var con8 = conGestPV.CreateSqlCommand(sql))
                    {
                        // The current domain id is the target of the copy and the Lanlavik domain
                        // id is its source; swapping the two parameters would reverse the copy.
                        con8.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        con8.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        con8.ExecuteNonQuery();
                    }
                    #endregion

                    // Reached only after the INSERT succeeded, so a failure leaves the transaction
                    // uncompleted and nothing is copied.
                    scope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    // The error is recorded in businessResult instead of being rethrown, so the
                    // caller must inspect the result to learn the copy failed.
                    new SqlDataExceptionHandler<Common.List.Unit.Unit>().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    // Runs whether or not the insert succeeded, and receives the caller's
                    // connection as well as the one in use.
                    DalHelper.DisposeConnectLocal(conGestPV, connect);
                }
            }
        }

        #endregion 
    }
}
