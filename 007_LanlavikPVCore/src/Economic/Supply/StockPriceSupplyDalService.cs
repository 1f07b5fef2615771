/*
 * Reads, writes and deletes supply prices and stock supplies in the PV SQL tables, always scoped
 * to the current domain id. Loading goes through loader objects whose Execute fills a
 * BusinessResult, and Load also times that run and reports it as a metric. Price writes update a
 * matching row or insert one, then invalidate economic data for the farm groups touched, all on
 * one DataAccessSession that is completed only when the result is successful.
 * InitializePriceSupplies and RetrieveSupplyPrices each choose which items still lack a price and
 * hand only those to UpdatePriceSupplies. The delete methods run one DELETE against a table-valued
 * id list inside a TransactionScope, catching SqlException and handing it to an analyzer with the
 * result instead of rethrowing.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Price;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Trace = Lanlavik.Diagnostics.Trace;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public static class StockPriceSupplyDalService
    {
        /// <summary>
        /// Builds a StockDalLoader with a fresh result and the caller's filter, runs it, and
        /// returns whatever Execute left in loader.BusinessResult. Exceptions from Execute are not
        /// caught here.
        /// </summary>
        public static BusinessResult<StockPriceSupplyCollection> Load(StockPriceSupplyFilter filter)
        {
            var loader = new StockDalLoader
            {
                BusinessResult = new BusinessResult<StockPriceSupplyCollection>(),
                Filter = filter
            };

            // The stopwatch spans only Execute, so the metric measures the load itself and not the
            // loader's construction.
            var chrono = Stopwatch.StartNew();

            loader.Execute();

            chrono.Stop();

            // Reports elapsed time in seconds, for example 1.5 for a 1500 ms load.
            SendDiagnostic(chrono);

            return loader.BusinessResult;
        }

        private static void SendDiagnostic(Stopwatch chrono)
        {
            // The parameters object is left empty, so only the metric name and its value are sent.
            var parameters = new TraceMetricParameters();
            Trace.TrackMetric("PV_LoadStockPriceSupplyDal", chrono.Elapsed.TotalSeconds, parameters);
        }

        /// <summary>
        /// Runs a DetailStockLoader for one stock on a local connect derived from the caller's
        /// connect. A SqlException is analyzed into loader.BusinessResult, so the caller sees SQL
        /// failures in the returned result. Other exceptions propagate after the finally block has
        /// run.
        /// </summary>
        internal static BusinessResult<StockPriceSupply> LoadDetail(StockPriceSupply stock, Connect connect)
        {
            var loader = new DetailStockLoader()
            {
                BusinessResult = new BusinessResult<StockPriceSupply>()
            };
            // Declared before the try so the finally block can always pass it on, still null if
            // GetConnectLocal throws.
            Connect localConnect = null;
            try
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                loader.Connect = localConnect;
                loader.Execute(stock);
            }
            catch (SqlException ex)
            {
                var exceptionHandler = new SqlDataExceptionHandler<StockPriceSupply>();
                exceptionHandler.Analyze(ex, loader.BusinessResult);
            }
            finally
            {
                // Takes both the local and the caller's connect, pairing with GetConnectLocal
                // above.
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }
            return loader.BusinessResult;
        }

        /// <summary>
        /// Writes each stock's price for its farm, supply and harvest year in the current domain,
        /// then invalidates the affected economic data. Everything runs in one session over the
        /// caller's connect, and errors are recorded in the caller's businessResult.
        /// </summary>
        public static void UpdatePriceSupplies(StockPriceSupplyCollection stocks, ConnectBase connect, BusinessResult businessResult)
        {
            // An empty collection returns before any session is opened, so nothing is written and
            // nothing is invalidated.
            if (stocks.Any() == false)
                return;

            // The UPDATE matches on farm, domain, supply and harvest year; when it touches no row,
            // a new row is inserted with IsUpdated 0. An existing row keeps its IsUpdated value,
            // and a null Price is stored as null in either branch.
            const string query = @"UPDATE PV.SupplyPrice
SET PV.SupplyPrice.Price = @Price
WHERE PV.SupplyPrice.FarmId = @FarmId
	AND PV.SupplyPrice.DomainId = @DomainId
    AND PV.SupplyPrice.SupplyId = @SupplyId
    AND PV.SupplyPrice.HarvestYearId = @HarvestYearId;

IF @@ROWCOUNT = 0
INSERT INTO PV.SupplyPrice (Id, Price, HarvestYearId, DomainId, FarmId, SupplyId, IsUpdated)
						                        VALUES (@Id, @Price, @HarvestYearId, @DomainId, @FarmId, @SupplyId, 0);";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<StockPriceSupply>>(connect, businessResult))
            {
                // One command serves every stock; parameters are cleared at each pass so each
                // execution carries only the current stock's six values.
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    foreach (var stock in stocks)
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", stock.SupplyId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", stock.FarmId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", stock.HarvestYearId));
                        // A new Guid is generated per stock, but it is stored only when the INSERT
                        // branch runs.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNewGuidParameter("@Id"));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Price", stock.Price));
                        sqlCommand.ExecuteNonQuery();
                    }

                    // Invalidation runs on the session's own connection after all writes, so it
                    // belongs to the same session as the price changes.
                    InvalidateEconomic(stocks, dataAccessSession.Connection, businessResult);
                }

                // If any write or the invalidation left the result unsuccessful, Complete is
                // skipped and the session ends without it.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Invalidates economic data per farm group and harvest year for the given prices. The
        /// items are reduced to distinct (FarmId, HarvestYearId) pairs, and the query maps each
        /// farm to its FarmGroupId within the current domain. For example, prices on farms A and B
        /// of group G for one harvest year H give pairs (A,H) and (B,H), which collapse to the
        /// single row (G,H). Farms outside the current domain drop out through the inner join.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<StockPriceSupply> stockPriceSupplies,
                                              ConnectBase conn,
                                              BusinessResult br)
        {
            var query = @"
SELECT DISTINCT PV.Farm.FarmGroupId, Ids.Value2 AS HarvestYearId
FROM @FarmHarvestYearIds Ids
    INNER JOIN PV.Farm ON Ids.Value1 = PV.Farm.FarmId AND PV.Farm.DomainId = @DomainId
";
            var additionalParameters = new List<SqlParameter>();
            additionalParameters.Add(
                SqlQueryService.CreateNListParameter(
                    "@FarmHarvestYearIds",
                    stockPriceSupplies
                        .Select(item => Tuple.Create(item.FarmId, item.HarvestYearId))
                        .Distinct()
                        .ToList()));

            // The query and the list parameter are handed to the economic service, which does the
            // actual invalidation on the given connection and result.
            EconomicDalService.InvalidateEconomicFarmGroups(query, true, additionalParameters, conn, br);
        }

        /// <summary>
        /// Deletes every PV.StockSupply row of the listed farms in the current domain. An empty
        /// list matches no rows.
        /// </summary>
        public static BusinessResult DeleteStockSuppliesFromFarm(Connect connect, List<Guid> farmIds)
        {
            // A null list is checked here, before any transaction or connection is created.
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            var businessResult = new BusinessResult();
            const string query =
                           @"   DELETE FROM PV.StockSupply
									WHERE PV.StockSupply.FarmId IN (SELECT Id FROM @FarmIds) 
									AND PV.StockSupply.DomainId = @DomainId;";

            // The scope option is derived from the caller's connect. Disposing the scope without
            // Complete rolls back the delete.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // This call sits before the try, so if it fails there is nothing for the finally
                // block to release.
                var localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (var command = localConnect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                        command.ExecuteNonQuery();
                    }

                    // Nothing in the try adds violations, so the scope completes whenever
                    // ExecuteNonQuery returns; a SqlException skips this line and the delete is
                    // rolled back.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    // The exception is not rethrown; the caller learns of it only through the
                    // returned result.
                    SqlExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Same pattern as the farm-based delete, but it removes the stock supply rows of the
        /// listed supplies.
        /// </summary>
        public static BusinessResult DeleteStockSuppliesFromSupply(Connect connect, List<Guid> supplyIds)
        {
            ParameterHelper.CheckNullParameter(supplyIds, "supplyIds");
            var businessResult = new BusinessResult();
            const string query =
                           @"   DELETE FROM PV.StockSupply
									WHERE PV.StockSupply.SupplyId IN (SELECT Id FROM @SupplyIds) 
									AND PV.StockSupply.DomainId = @DomainId;";

            // Disposing the scope without Complete, which happens after a SqlException, rolls the
            // delete back.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (var command = localConnect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    SqlExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes PV.SupplyPrice rows whose column named by concept holds one of the given ids, in
        /// the current domain. The default null connect is passed on unchanged to the DalHelper
        /// calls.
        /// </summary>
        public static BusinessResult DeleteSupplyPricesFromConcept(List<Guid> conceptIds, string concept, Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(conceptIds, "conceptIds");
            var businessResult = new BusinessResult();
            var query =
            @"	DELETE FROM PV.SupplyPrice
					WHERE PV.SupplyPrice.[{0}] IN (SELECT Id FROM @ConceptIds) 
					AND PV.SupplyPrice.DomainId = @DomainId;";

            // The column name is put inside brackets, and any closing bracket in it is doubled so
            // the name stays one bracketed identifier: "FarmId" gives [FarmId], and "a]b" gives
            // [a]]b].
            query = String.Format(CultureInfo.InvariantCulture, query, concept?.Replace("]", "]]"));

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (var command = localConnect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ConceptIds", conceptIds));
                        command.ExecuteNonQuery();
                    }

                    // As in the other deletes, the scope completes unless ExecuteNonQuery threw.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    SqlExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return businessResult;
        }

        public static BusinessResult DeleteStockSuppliesFromHarvest(Connect connect, List<Guid> harvestYearIds)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
            var businessResult = new BusinessResult();
            const string query =
                           @"   DELETE FROM PV.StockSupply
									WHERE PV.StockSupply.HarvestYearId IN (SELECT Id FROM @harvestYearIds) 
									AND PV.StockSupply.DomainId = @DomainId;";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (var command = localConnect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestYearIds", harvestYearIds));
                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    SqlExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Writes prices only for stocks that have no usable stored price and returns the same
        /// businessResult it was given. For example, with stock A stored at 12.5, stock B stored
        /// with a null price and stock C with no row, only B and C are passed on and written with
        /// their own Price values, so A's stored price is left as it is.
        /// </summary>
        public static BusinessResult InitializePriceSupplies(StockPriceSupplyCollection stocks, ConnectBase connect, BusinessResult businessResult)
        {
            var suppliesWithoutPrice = new StockPriceSupplyCollection();

            using (var dataAccessSession =
                    new DataAccessSession<SqlDataExceptionHandler<StockPriceSupply>>(connect, businessResult))
            {
                const string query = @"SELECT PV.SupplyPrice.Price FROM PV.SupplyPrice 
WHERE PV.SupplyPrice.SupplyId = @SupplyId 
AND PV.SupplyPrice.DomainId = @DomainId 
AND PV.SupplyPrice.HarvestYearId = @HarvestYearId 
AND PV.SupplyPrice.FarmId = @FarmId;";

                // Each stock gets its own command and reader, so each one costs a separate round
                // trip.
                foreach (var stock in stocks)
                {

                    var hasNoPrice = true;
                    using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
                    {
                        sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        sqlCommand.SetParam("@SupplyId", stock.SupplyId);
                        sqlCommand.SetParam("@HarvestYearId", stock.HarvestYearId);
                        sqlCommand.SetParam("@FarmId", stock.FarmId);

                        using (var reader = sqlCommand.ExecuteReader())
                        {
                            // All matching rows are read, and a single non-null Price is enough to
                            // treat the stock as already priced.
                            while (reader.Read())
                            {
                                if (reader.GetNullableValue<decimal>("Price").HasValue)
                                    hasNoPrice = false;
                            }
                        }
                    }

                    // A stock stays in the list both when no row matched and when every matched
                    // row had a null price.
                    if (hasNoPrice)
                        suppliesWithoutPrice.Add(stock);
                }

                // Enregistrement des prix de référence
                UpdatePriceSupplies(suppliesWithoutPrice, dataAccessSession.Connection, businessResult);

                // UpdatePriceSupplies opens its own session on this session's connection; this
                // outer session is completed only when the whole result is still successful.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Runs a PriceLoader for one supply, farm and harvest year, with updated prices loaded,
        /// and turns that supply's outputs into display lines. Each output, taken in date order,
        /// becomes one line per origin input, and the output's own figures appear only on its first
        /// line.
        /// </summary>
        public static BusinessResult<DisplayComputeSupplyPrice> LoadDisplayComputeSupplyPrice(Guid supplyId, Guid farmId, Guid harvestYearId, ConnectBase connect)
        {
            var result = new BusinessResult<DisplayComputeSupplyPrice>();
            var loader = new PriceLoader(result, connect);

            loader.FarmId = farmId;
            loader.SupplyIds = new HashSet<Guid> { supplyId };
            loader.HarvestYearId = harvestYearId;
            loader.LoadUpdatedPrice = true;
            loader.Execute();

            var displayComputeSupplyPrice = new DisplayComputeSupplyPrice();
            result.Value = displayComputeSupplyPrice;
            displayComputeSupplyPrice.Movements = new ItemDisplayComputeSupplyPriceCollection();
            // Starts as true and is overwritten by every output in the loop, so at the end it
            // reflects only the last output in date order; with no outputs it stays true.
            displayComputeSupplyPrice.HasEnoughtEntriesToCompute = true;
            displayComputeSupplyPrice.HasEntry = loader.SuppliesInputs.HasInput;

            var supply = loader.Supplies.Get(supplyId);
            var supplyOutputs = loader.SuppliesOutputs.Get(supply);

            var harvestYear = loader.HarvestYears.Get(harvestYearId);

            // When the supply has no outputs, or none for this harvest year, the result is
            // returned with an empty movement list.
            var outputs = supplyOutputs?.Get(harvestYear);
            if (outputs == null)
                return result;

            foreach (var output in outputs.OrderBy(item => item.Date))
            {
                // Latches: once any output is a return, later outputs cannot reset it to false.
                if (!displayComputeSupplyPrice.HasRecoveries)
                    displayComputeSupplyPrice.HasRecoveries = output.IsReturn;

                // True only when the whole output quantity is assigned to inputs: an output of 100
                // with 80 assigned gives false.
                displayComputeSupplyPrice.HasEnoughtEntriesToCompute = output.GetAffectedQuantity() == output.Quantity;
                var isFirstLine = true;
                // Each origin pairs an input (the key) with the quantity drawn from it (the
                // value). An output with no origins adds no line but still updates both flags.
                foreach (var origin in output.Origins)
                {
                    var input = origin.Key;

                    var price = input.Price;
                    // For a return, the shown price is the input price minus the return's own
                    // price: an input at 10 and a return at 4 shows 6. Output.Price.Value throws
                    // if that price is null.
                    if (output.IsReturn)
                        price = price - output.Price.Value;

                    var supplyDisplayPrice = new ItemDisplayComputeSupplyPrice
                    {
                        InputDate = input.Date,
                        InputHarvestYearName = input.HarvestYear.YearId.ToString(CultureInfo.InvariantCulture),
                        InputKind = input.ItemKind,
                        InputPrice = price,
                        InputQuantity = origin.Value,
                        Conversion = input.Supply.Unit.Conversion
                    };

                    // Only the first origin line of each output carries the output's date, kind
                    // and assigned quantity; the following lines of the same output leave them
                    // unset.
                    if (isFirstLine)
                    {
                        supplyDisplayPrice.OutputDate = output.Date;
                        supplyDisplayPrice.OutputKind = output.ItemKind;
                        supplyDisplayPrice.OutputQuantity = output.GetAffectedQuantity();
                    }

                    isFirstLine = false;

                    displayComputeSupplyPrice.Movements.Add(supplyDisplayPrice);
                }

            }

            return result;
        }
        /// <summary>
        /// Carries prices from the previous harvest year into the filter's harvest year for the
        /// listed supplies on farms of the filter's farm groups. It returns an empty result at once
        /// when the settings are null or the supply list is null or empty.
        /// </summary>
        public static BusinessResult RetrieveSupplyPrices(List<Guid> supplyIdsToLoad, DefaultFilterSettings defaultFilterSettings, Guid previousHarvestYearId, ConnectBase connect)
        {
            var businessResult = new BusinessResult();
            if (defaultFilterSettings == null || supplyIdsToLoad.IsNullOrEmpty())
                return businessResult;

            StockPriceSupplyCollection stocks;
            // This read session is opened without the caller's connect, and it is closed before
            // the write below, which runs on connect in its own session.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The left join on the target year keeps only previous-year prices whose target
                // year has no row or a null price. For supply S on farm F priced 20 last year:
                // with no target row, 20 is inserted; with a null target price, it is updated to
                // 20; with a target price of 18, S is skipped.
                const string query = @"SELECT   SupplyPrice.SupplyId AS SupplyId
	                                                  , SupplyPrice.FarmId AS FarmId
	                                                  , SupplyPrice.Price AS Price
                                               FROM PV.SupplyPrice AS SupplyPrice
                                               INNER JOIN PV.Farm AS Farm ON (Farm.DomainId = SupplyPrice.DomainId
							                                                  AND Farm.FarmId = SupplyPrice.FarmId)
                                               LEFT OUTER JOIN PV.SupplyPrice AS NextSupplyPrice ON (NextSupplyPrice.DomainId = SupplyPrice.DomainId
							                                                                                 AND NextSupplyPrice.SupplyId = SupplyPrice.SupplyId
							                                                                                 AND NextSupplyPrice.FarmId = SupplyPrice.FarmId
							                                                                                 AND NextSupplyPrice.HarvestYearId = @HarvestYearId)
                                               WHERE SupplyPrice.HarvestYearId = @PreviousHarvestYearId
                                               AND SupplyPrice.DomainId = @DomainId
                                               AND Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                               AND SupplyPrice.SupplyId IN (SELECT Id FROM @SupplyIdsToLoad)
                                               AND NextSupplyPrice.Price IS NULL
                                               AND SupplyPrice.Price IS NOT NULL
                                       ;";


                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.SetParam("@HarvestYearId", defaultFilterSettings.HarvestYearId);
                    command.SetParam("@PreviousHarvestYearId", previousHarvestYearId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", defaultFilterSettings.FarmGroupIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIdsToLoad", supplyIdsToLoad));
                    using (var dataAccessReaderResult = command.ExecuteReader())
                    {
                        stocks = new StockPriceSupplyCollection();
                        while (dataAccessReaderResult.Read())
                        {
                            var stock = new StockPriceSupply();

                            // Stamping the target harvest year instead of the previous one is what
                            // makes the later upsert write into the new year.
                            stock.HarvestYearId = defaultFilterSettings.HarvestYearId;
                            stock.FarmId = dataAccessReaderResult.GetGuidValue("FarmId");
                            stock.SupplyId = dataAccessReaderResult.GetGuidValue("SupplyId");
                            // The WHERE clause already excludes null prices, so every item read
                            // here has a value.
                            stock.Price = dataAccessReaderResult.GetNullableValue<decimal>("Price");

                            stocks.Add(stock);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
            // The upsert runs whether or not the read succeeded; an empty collection returns
            // inside UpdatePriceSupplies before any session opens.
            UpdatePriceSupplies(stocks, connect, businessResult);
            return businessResult;
        }
    }
}
