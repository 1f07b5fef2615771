/*
 * Reads and writes harvest prices in PV.HarvestPrice, where each row is keyed by domain, harvest,
 * farm and harvest year. Write methods open a TransactionScope, obtain a local connection through
 * DalHelper.GetConnectLocal and release it with DisposeConnectLocal in a finally block. A
 * SqlException is analysed into the caller's BusinessResult rather than rethrown, and the scope is
 * completed only while that result reports success. Saving prices first invalidates economic data
 * for each affected farm and harvest year inside the same scope.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public static class StockPriceHarvestDalService
    {
        /// <summary>
        /// Delegates the whole load to StockLoader, which receives the caller's BusinessResult and
        /// connection.
        /// </summary>
        public static StockPriceHarvestCollection Load(StockPriceHarvestFilter filter, Connect connect, BusinessResult businessResult)
        {
            StockLoader loader = new StockLoader(businessResult, connect);
            return loader.Load(filter);
        }

        /// <summary>
        /// Unlike the other methods, this builds its own BusinessResult, collects any SQL error
        /// into it and returns it instead of throwing.
        /// </summary>
        internal static BusinessResult<StockPriceHarvest> LoadDetail(StockPriceHarvest stock, Connect connect)
        {
            DetailStockLoader loader = new DetailStockLoader();
            loader.BusinessResult = new BusinessResult<StockPriceHarvest>();
            Connect newConnect = null;
            try
            {
                newConnect = DalHelper.GetConnectLocal(connect);
                loader.Connect = newConnect;
                loader.Execute(stock);
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<StockPriceHarvest>().Analyze(ex, loader.BusinessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(newConnect, connect);
            }
            return loader.BusinessResult;
        }

        public static void UpdatePriceHarvests(StockPriceHarvestCollection stockPriceHarvests, Connect connect, BusinessResult businessResult)
        {
            Connect newConnect = null;

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    newConnect = DalHelper.GetConnectLocal(connect);

                    // Invalidation runs before any price is written, inside the same transaction
                    // scope, so it is left uncommitted with the prices whenever the scope is not
                    // completed.
                    InvalidateEconomic(stockPriceHarvests, newConnect, businessResult);

                    // One update command is reused for every item, because SetParam clears and
                    // rebuilds its parameters on each pass.
                    using (SqlCommand command = newConnect.CreateSqlCommand(StockPriceHarvestDalService.QueryForUpdating))
                    {
                        foreach (var item in stockPriceHarvests)
                        {
                            StockPriceHarvestDalService.SetParam(command, item);
                            // This acts as an upsert. For example, a price of 12.5 with no
                            // matching row updates 0 rows, so it is inserted under a new Guid. A
                            // null price with no matching row inserts nothing.
                            if (command.ExecuteNonQuery() == 0 && item.Price != null) //si la valeurderecolte n'existe pas en base alors on la cree
                            {
                                using (SqlCommand insertStatement = newConnect.CreateSqlCommand(StockPriceHarvestDalService.QueryForInserting))
                                {
                                    StockPriceHarvestDalService.SetParam(insertStatement, item);

                                    // The @Id parameter is added after SetParam, because SetParam
                                    // clears the parameter list first.
                                    insertStatement.Parameters.Add(SqlQueryService.CreateNewGuidParameter("@Id"));
                                    _ = insertStatement.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<StockPriceHarvest>().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(newConnect, connect);
                }
            }
        }

        /// <summary>
        /// Clears before adding so the same command can be reused across items. It binds only the
        /// key columns and the price shared by both the update and insert queries.
        /// </summary>
        private static void SetParam(SqlCommand command, StockPriceHarvest stockPriceHarvest)
        {
            command.Parameters.Clear();

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", stockPriceHarvest.HarvestId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", stockPriceHarvest.FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", stockPriceHarvest.HarvestYearId));

            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Price", stockPriceHarvest.Price));
        }

        /// <summary>
        /// Creates its own BusinessResult, so success here depends only on whether a SqlException
        /// was analysed.
        /// </summary>
        public static BusinessResult DeletePriceHarvests(List<Guid> harvestPriceIds, Connect connect = null)
        {
            BusinessResult businessResult = new BusinessResult();
            Connect newConnect = null;

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    newConnect = DalHelper.GetConnectLocal(connect);

                    string queryForDeleting = @"DELETE FROM PV.HarvestPrice 
                                                    WHERE PV.HarvestPrice.Id IN (SELECT Id FROM @HarvestPriceIds) 
                                                    AND PV.HarvestPrice.DomainId = @DomainId";

                    using (SqlCommand command = newConnect.CreateSqlCommand(queryForDeleting))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The ids travel as one table-valued parameter that the query reads with
                        // SELECT Id.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestPriceIds", harvestPriceIds));

                        command.ExecuteNonQuery();
                    }

                    if (businessResult.IsSuccess)
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<StockPriceHarvest>().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(newConnect, connect);
                }
            }
            return businessResult;
        }
        /// <summary>
        /// Matches on the full four-part key, so at most the row for that exact domain, harvest,
        /// farm and year is changed.
        /// </summary>
        private static string QueryForUpdating =>
            @"UPDATE PV.HarvestPrice 
                        SET PV.HarvestPrice.Price = @Price
                        WHERE PV.HarvestPrice.DomainId = @DomainId
                            AND PV.HarvestPrice.HarvestId = @HarvestId
                            AND PV.HarvestPrice.FarmId = @FarmId 
                            AND PV.HarvestPrice.HarvestYearId = @HarvestYearId";
        private static string QueryForInserting =>
            @"INSERT INTO PV.HarvestPrice(Id, DomainId, HarvestId, FarmId, HarvestYearId, Price) 
                        VALUES (@Id, @DomainId, @HarvestId, @FarmId, @HarvestYearId, @Price)";

        /// <summary>
        /// Reduces the prices to distinct (FarmId, HarvestYearId) pairs, since invalidation is per
        /// farm and year rather than per harvest. For example, two harvests priced for the same
        /// farm and year yield one pair. Tuple.Create gives value equality, which lets Distinct
        /// collapse them.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<StockPriceHarvest> stockPriceHarvests, ConnectBase conn, BusinessResult br)
        {
            //On recupere les valeurs via un select car on ne peut pas déclarer une variable je échéance (SQL invalide)
            string queryVariableDeclaration = @"
SELECT Ids.Value1 AS FarmId, Ids.Value2 AS HarvestYearId
FROM @FarmHarvestYearIds Ids
";
            // The pairs become one list parameter whose rows expose Value1 and Value2, which the
            // query above renames.
            List<SqlParameter> parkeys = new List<SqlParameter>
            {
                SqlQueryService.CreateNListParameter("@FarmHarvestYearIds", stockPriceHarvests.Select(item => Tuple.Create(item.FarmId, item.HarvestYearId)).Distinct().ToList()),
            };

            EconomicDalService.InvalidateEconomicFarms(queryVariableDeclaration, true, parkeys, conn, br);
        }

        /// <summary>
        /// Uses only the first farm id and the first harvest id from the filter, so a filter with
        /// an empty list fails at the indexing.
        /// </summary>
        internal static decimal? GetPrice(StockPriceHarvestFilter filter, ConnectBase connect, BusinessResult businessResult)
        {
            string query = @"
SELECT Price
FROM PV.HarvestPrice
WHERE
    DomainId = @DomainId
    AND HarvestYearId = @HarvestYearId
    AND FarmId = @FarmId
    AND HarvestId = @HarvestId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    try
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.DefaultFilterSettings.FarmIds[0]));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", filter.HarvestIds[0]));

                        return cmd.ExecuteScalar().CommandResultAsDecimal;
                    }
                    finally
                    {
                        // Runs even when the scalar read throws, and completes the session only if
                        // the result still reports success.
                        if (businessResult.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }
    }
}
