/*
 * Tracks whether each farm's supply stock for a harvest year is up to date, and computes stock
 * levels from supply movements. The freshness state is the IsUpdated flag on
 * PV.StockSupplyValidation rows, plus the IsUpdatedStock flag on PV.ItemSupplyEntry rows. The
 * invalidation routines clear these flags. UpdateHarvestYearStock checks the flag, recomputes with
 * StockUpdater when it is cleared, then sets it again through ValidateStocks. Every write runs in
 * a DataAccessSession that is completed only when the BusinessResult still reports success.
 * GetStock and GetDateStock load movements with MovementLoader over a farm's managed farms, and
 * WriteDateStock copies GetDateStock's figures into a #ComputeStock temporary table on the
 * caller's connection.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.PV.Engine.Economic.Action;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    /// <summary>
    /// The instance methods InvalidateStocks and GetStock create and return their own
    /// BusinessResult. The static methods take a connection and write their outcome into the
    /// BusinessResult passed by the caller.
    /// </summary>
    public class StockEngine : ServiceBase, IStockEngine
    {
        /// <summary>
        /// Recomputes stock for one farm and harvest year only when that pair counts as invalid,
        /// meaning its validation row is missing or has IsUpdated = 0. When the pair is already
        /// valid, it only completes the session.
        /// </summary>
        public static void UpdateHarvestYearStock(ConnectBase connect, Guid harvestYearId, Guid farmId, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The single pair comes back only if it is invalid, so a count above zero means a
                // recompute is needed.
                List<HarvestYearIdFarmId> harvestYearIdFarmIds = GetStockInvalidHarvestYearFarmIds(new HarvestYearIdFarmId(harvestYearId, farmId).Yield(), dataAccessSession.Connection, businessResult);

                if (harvestYearIdFarmIds.Count > 0)
                {
                    Farm farm = new FarmLoader(businessResult, dataAccessSession.Connection).GetFarm(farmId);

                    using (StockUpdater stockUpdater = new StockUpdater(businessResult, (Connect)dataAccessSession.Connection))
                    {
                        stockUpdater.Farm = farm;
                        stockUpdater.HarvestYearId = harvestYearId;
                        stockUpdater.Execute();
                    }

                    // Returning here skips Complete on the session, so a failed StockUpdater run
                    // is not followed by marking the pair valid.
                    if (!businessResult.IsSuccess)
                        return;

                    // Marking the pair valid only after a successful update means a failed run
                    // leaves the flag cleared, and the next call tries again.
                    ValidateStocks(harvestYearId, farmId.Yield().ToList(), dataAccessSession.Connection, businessResult);
                }

                // This also completes the session in the case where nothing needed recomputing.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Applies no date or supply filter, so every kind-3 entry of the listed farms and their
        /// purchase farms is flagged. It also clears the validation rows for the given harvest year
        /// and every later one. An empty list changes nothing, while null removes the farm filter.
        /// </summary>
        public BusinessResult InvalidateStocks(List<Guid> farmIds, Guid harvestYearId)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                InvalidateStock(harvestYearId, farmIds, null, null, dataAccessSession.Connection, businessResult);
                if (!businessResult.HasViolations())
                    dataAccessSession.Complete();
            }
            return businessResult;
        }

        /// <summary>
        /// Met à jour les stocks sur les entrées. Permet de faire en sorte que le calcul du stock soit correct dans les entrées de type "évolution inventaire" pour les périodes futures.
        /// L'invalidation se fait à plusieurs niveaux :
        ///     Niveau du stock : dans PV.StockSupplyValidation on met les valeurs du stock courant à "Invalider" avec les informations du stock précédent.
        ///     Niveau des entrées : dans PV.ItemSupplyEntry on met les informations du stock à "Non modifié". On ne peut pas initialiser le stock à 0.
        ///     Paramètres optionnels :
        ///         supplyIds : ne met à jour que les items correspondants à un intrant dans la liste. Pas pris en compte dans PV.StockSupplyValidation. Passé en référence.
        ///         date : ne prend en compte que les entrées avec une date supérieure ou égale à date.
        /// </summary>
        /// <param name="harvestYearId"></param>
        /// <param name="farmIds"></param>
        /// <param name="supplyIds"></param>
        /// <param name="date"></param>
        /// <param name="conn"></param>
        /// <param name="br"></param>
        public static void InvalidateStock(Guid? harvestYearId, IReadOnlyCollection<Guid> farmIds, IReadOnlyCollection<Guid> supplyIds, DateTime? date, ConnectBase conn, BusinessResult br)
        {
            // An empty collection means there is nothing to invalidate, so the method returns at
            // once. Null means no filter on that dimension. For example, supplyIds = [] returns
            // here, but supplyIds = null touches entries for every supply.
            if (farmIds != null && farmIds.Count == 0
                || supplyIds != null && supplyIds.Count == 0)
                return;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                // Both steps run inside this session and it is completed only if both succeeded.
                // supplyIds and date affect only the entry step, not the validation rows.
                InvalidateStockSupply(harvestYearId, farmIds, dataAccessSession.Connection, br);
                InvalidateInventory(farmIds, supplyIds, date, dataAccessSession.Connection, br);
                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Builds the set of (FarmId, HarvestYearId) pairs whose validation rows must be cleared.
        /// When both filters are given, the two id sets are cross-joined. For example, two farms
        /// sharing one distinct purchase farm give 3 farm ids, and with 3 harvest years from the
        /// given one onward that makes 9 pairs.
        /// </summary>
        private static void InvalidateStockSupply(Guid? harvestYearId, IReadOnlyCollection<Guid> farmIds, ConnectBase conn, BusinessResult br)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Both builders append to the same parameter list. Their names (@FarmId or @FarmIds,
            // and @HarvestYearId) do not overlap, so the combined query can take all of them.
            string farmsAndPurchaseFarmsIdsQuery = GetFarmsAndPurchaseFarmsIdsQuery(farmIds, parameters);
            string laterHarvestYearIds = GetLaterHarvestYearIds(harvestYearId, parameters);


            string query;
            if (farmsAndPurchaseFarmsIdsQuery != null && laterHarvestYearIds != null)
            {
                query =
    $@"
SELECT F.Id AS FarmId, HY.Id AS HarvestYearId
FROM (
{farmsAndPurchaseFarmsIdsQuery}
    ) F(Id)
    CROSS JOIN (
{laterHarvestYearIds}
    ) HY(Id)
";
            }
            else
            {
                // The result is either whichever query exists or null. A null query is ignored by
                // the next overload because both column flags are then false.
                query = farmsAndPurchaseFarmsIdsQuery ?? laterHarvestYearIds;
            }

            // The two flags tell the update which columns the query yields, and therefore which
            // join conditions it can use.
            InvalidateStockSupply(query, laterHarvestYearIds != null, farmsAndPurchaseFarmsIdsQuery != null, parameters, conn, br);
        }

        /// <summary>
        /// Clears IsUpdated on the validation rows that match the pairs produced by the query,
        /// always limited to the current domain.
        /// </summary>
        private static void InvalidateStockSupply(string query, bool haveHarvestYearIdColumn, bool haveFarmIdColumn, IReadOnlyCollection<SqlParameter> queryParameters, ConnectBase conn, BusinessResult br)
        {
            // On met à jour sur PV.StockSupplyValidation le champ IsUpdated
            List<string> whereItems = new List<string>();

            if (haveHarvestYearIdColumn)
                whereItems.Add("PV.StockSupplyValidation.HarvestYearId = T.HarvestYearId");

            if (haveFarmIdColumn)
                whereItems.Add("PV.StockSupplyValidation.FarmId = T.FarmId");

            string sqlCommand;
            // With neither a farm nor a harvest-year filter, every validation row of the domain is
            // cleared.
            if (whereItems.Count == 0)
            {
                sqlCommand =
@"
UPDATE PV.StockSupplyValidation
SET IsUpdated=0
FROM PV.StockSupplyValidation
WHERE 
    PV.StockSupplyValidation.DomainId = @DomainId
";
            }
            else
            {
                // The join uses only the columns the query provides. For example, a query built
                // only from harvest years clears those years for every farm.
                var where = string.Join(" AND ", whereItems);

                sqlCommand =
$@"
WITH T AS (
{query}
)
UPDATE PV.StockSupplyValidation
SET IsUpdated=0
FROM PV.StockSupplyValidation
    INNER JOIN T ON {where}
WHERE 
    PV.StockSupplyValidation.DomainId = @DomainId
";
            }

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(sqlCommand))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // These parameters belong to the embedded query. @DomainId, added just above, is
                // also referenced inside that query text.
                foreach (var parameter in queryParameters)
                {
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();

                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Clears IsUpdatedStock on item rows of supply entries whose SupplyEntryKindId is 3,
        /// narrowed by the optional filters. An empty farm or supply list never reaches here,
        /// because InvalidateStock returns first.
        /// </summary>
        private static void InvalidateInventory(IReadOnlyCollection<Guid> farmIds, IEnumerable<Guid> supplyIds, DateTime? date, ConnectBase conn, BusinessResult br)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                var sqlParameters = new List<SqlParameter>();

                var sqlUpdate = new StringBuilder();
                sqlUpdate.Append(
@"
UPDATE PV.ItemSupplyEntry 
    SET IsUpdatedStock = 0
FROM PV.ItemSupplyEntry 
    INNER JOIN PV.SupplyEntry ON PV.ItemSupplyEntry.SupplyEntryId = PV.SupplyEntry.Id AND PV.ItemSupplyEntry.DomainId = PV.SupplyEntry.DomainId
WHERE 
	PV.SupplyEntry.SupplyEntryKindId = 3
    AND PV.SupplyEntry.DomainId = @DomainId
    AND PV.ItemSupplyEntry.DomainId = @DomainId"
                );

                // A null farm list adds no farm condition, so every farm of the domain is covered.
                if (farmIds != null)
                {
                    var farmsAndPurchaseFarmsIdsQuery = GetFarmsAndPurchaseFarmsIdsQuery(farmIds, sqlParameters);
                    sqlUpdate.AppendFormat(
@"
    AND PV.SupplyEntry.FarmId IN (
{0}
)",
                        farmsAndPurchaseFarmsIdsQuery
                    );
                }

                // The date bound is inclusive, so entries dated exactly on date are flagged too.
                if (date.HasValue)
                {
                    sqlParameters.Add(SqlQueryService.CreateDateParameter("@Date", date));
                    // Each condition is appended on its own line after AND, extending the base
                    // WHERE clause.
                    sqlUpdate.Append("\r\n    AND PV.SupplyEntry.EntryDate >= @Date");
                }

                if (supplyIds != null)
                {
                    // Met à jour que les entrées qui comportent l'item supplyId.
                    sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    // This filters item rows rather than entries, so other items of the same entry
                    // keep their IsUpdatedStock value.
                    sqlUpdate.Append("\r\n    AND PV.ItemSupplyEntry.SupplyId IN (SELECT Id FROM @SupplyIds)");
                }

                using (var command = dataAccessSession.CreateSqlCommand(sqlUpdate.ToString()))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    foreach (var parameter in sqlParameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        private static string GetFarmsAndPurchaseFarmsIdsQuery(IReadOnlyCollection<Guid> farmIds, List<SqlParameter> parameters)
        {
            if (farmIds == null)
                return null;
            
            if (farmIds.Count == 1)
            {
                parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmIds.First()));
                return
$@"
SELECT @FarmId AS FarmId
UNION
SELECT PurchaseFarmId AS FarmId FROM PV.Farm WHERE DomainId = @DomainId AND FarmId = @FarmId AND PurchaseFarmId IS NOT NULL";
            }
            else
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                return
@"
SELECT Id AS FarmId FROM @FarmIds
UNION
SELECT PurchaseFarmId AS FarmId FROM PV.Farm F INNER JOIN @FarmIds Ids ON F.DomainId = @DomainId AND F.FarmId = Ids.id WHERE PurchaseFarmId IS NOT NULL";
            }
        }

        /// <summary>
        /// Returns SQL that yields the given harvest year and every harvest year of the domain with
        /// an equal or greater YearId. For example, YearId 5 yields years 5, 6, 7 and so on. An
        /// unknown id yields no rows, and null returns null.
        /// </summary>
        private static string GetLaterHarvestYearIds(Guid? harvestYearId, List<SqlParameter> parameters)
        {
            if (!harvestYearId.HasValue)
                return null;

            parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));

            return
@"
SELECT HY2.Id AS HarvestYearId
FROM PV.HarvestYear HY
    INNER JOIN PV.HarvestYear HY2 ON HY2.DomainId = HY.DomainId AND HY2.YearId >= HY.YearId
WHERE HY.DomainId = @DomainId AND HY.Id = @HarvestYearId";
        }

        /// <summary>
        /// Upserts one validation row per farm for the harvest year with IsUpdated = 1. Missing
        /// rows are inserted so that later checks find them valid instead of treating the absence
        /// as invalid.
        /// </summary>
        private static void ValidateStocks(Guid harvestYearId, IReadOnlyCollection<Guid> farmIds, ConnectBase conn, BusinessResult br)
        {
            if (farmIds.Count == 0)
                return;

            const string sqlUpdate =
@"
MERGE INTO PV.StockSupplyValidation Dst
USING (
    SELECT
        @DomainId AS DomainId,
        @HarvestYearId AS HarvestYearId,
        FarmIds.Id AS FarmId
    FROM @FarmIds FarmIds
    ) Src
ON Dst.DomainId = Src.DomainId AND Dst.HarvestYearId = Src.HarvestYearId AND Dst.FarmId = Src.FarmId
WHEN NOT MATCHED THEN INSERT (DomainId, HarvestYearId, FarmId, IsUpdated) VALUES (Src.DomainId, Src.HarvestYearId, Src.FarmId, 1)
WHEN MATCHED THEN UPDATE SET IsUpdated=1
;";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (var command = dataAccessSession.CreateSqlCommand(sqlUpdate))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                command.ExecuteNonQuery();

                if (br.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Returns the input pairs that are not valid. The LEFT JOIN with ISNULL(..., 0) makes a
        /// pair with no validation row count as invalid, the same as one with IsUpdated = 0. The
        /// pairs are passed as a tuple list and read back as Value1 (harvest year) and Value2
        /// (farm).
        /// </summary>
        private static List<HarvestYearIdFarmId> GetStockInvalidHarvestYearFarmIds(
            IEnumerable<HarvestYearIdFarmId> harvestYearFarmIds, ConnectBase conn, BusinessResult br)
        {
            const string sqlUpdate =
@"
SELECT
    Ids.Value1 AS HarvestYearId,
    Ids.Value2 AS FarmId
FROM @Ids Ids
    LEFT OUTER JOIN PV.StockSupplyValidation ON PV.StockSupplyValidation.DomainId = @DomainId 
        AND PV.StockSupplyValidation.HarvestYearId = Ids.Value1 
        AND PV.StockSupplyValidation.FarmId = Ids.Value2
WHERE ISNULL(PV.StockSupplyValidation.IsUpdated, 0) = 0
;";

            var result = new List<HarvestYearIdFarmId>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> ssn = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (DataAccessCommand command = ssn.CreateSqlCommand(sqlUpdate))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNListParameter(
                    "@Ids", harvestYearFarmIds.Select(item => Tuple.Create(item.HarvestYearId, item.FarmId)).ToList()));
                // The reader is disposed before Complete is called on the session.
                using (var dar = command.ExecuteReader())
                    while (dar.Read())
                        result.Add(new HarvestYearIdFarmId(dar.GetGuid(0), dar.GetGuid(1)));
                if (br.IsSuccess)
                    ssn.Complete();
            }
            return result;
        }

        /// <summary>
        /// Removes the validation rows of the given farms across all harvest years. Those pairs
        /// then read as invalid in GetStockInvalidHarvestYearFarmIds until they are validated
        /// again.
        /// </summary>
        public static void DeleteStockSupplyValidationFromFarms(IEnumerable<Guid> farmIds, ConnectBase conn, BusinessResult br)
        {
            const string sqlDelete =
@"
DELETE FROM PV.StockSupplyValidation 
WHERE 
    PV.StockSupplyValidation.DomainId = @DomainId
    AND PV.StockSupplyValidation.FarmId IN (SELECT Id FROM @Ids)
;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> ssn = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (DataAccessCommand command = ssn.CreateSqlCommand(sqlDelete))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));
                command.ExecuteNonQuery();
                if (br.IsSuccess)
                    ssn.Complete();
            }
        }

        /// <summary>
        /// Does the same as the farm variant, but removes every farm's row for the listed harvest
        /// years.
        /// </summary>
        public static void DeleteStockSupplyValidationFromHarvestYears(IEnumerable<Guid> harvestYearIds, ConnectBase conn, BusinessResult br)
        {
            const string sqlDelete =
@"
DELETE FROM PV.StockSupplyValidation 
WHERE 
    PV.StockSupplyValidation.DomainId = @DomainId
    AND PV.StockSupplyValidation.HarvestYearId IN (SELECT Id FROM @Ids)
;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> ssn = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (DataAccessCommand command = ssn.CreateSqlCommand(sqlDelete))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", harvestYearIds));
                command.ExecuteNonQuery();
                if (br.IsSuccess)
                    ssn.Complete();
            }
        }

        /// <summary>
        /// Runs InventoryUpdater for the farm and then for each of its managed farms. All runs
        /// share one TransactionScope and one local connection. SQL exceptions are caught and
        /// recorded in businessResult rather than thrown to the caller.
        /// </summary>
        public static void UpdateInventoryStock(
            Connect connect, Farm farm, IReadOnlyCollection<Guid> supplyIds, BusinessResult businessResult)
        {
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    new InventoryUpdater(businessResult, connectLocal) { Farm = farm, SupplyIds = supplyIds }
                        .Execute();

                    foreach (Farm farm2 in farm.ManagedFarms)
                    {
                        new InventoryUpdater(businessResult, connectLocal) { Farm = farm2, SupplyIds = supplyIds }
                            .Execute();
                    }

                    if (!businessResult.HasViolations())
                    {
                        // A TransactionScope disposed without Complete rolls back, so any
                        // violation discards every updater's work.
                        ts.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    SqlExceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    // Runs on both the success and the exception path. It receives the original
                    // connect alongside the local one.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Returns the stock of each requested supply as of dateStock, leaving out one supply entry
        /// from the movements. A supply with no movements gets 0.
        /// </summary>
        public BusinessResult<Dictionary<Guid, decimal>> GetStock(Guid farmId, DateTime dateStock, IEnumerable<Guid> supplyIds, Guid supplyEntryIdToExclude, bool isActionStartingDateUsed)
        {
            BusinessResult<Dictionary<Guid, decimal>> result = new BusinessResult<Dictionary<Guid, decimal>>();
            Dictionary<Guid, decimal> stocks = new Dictionary<Guid, decimal>();
            MovementLoader ml = new MovementLoader(result, null);

            Farm farm = new FarmLoader(result, null).GetFarm(farmId);
            ml.FarmIds = farm.ManagedFarmsIds(dateStock);

            // The loader receives a set, while the loop below walks the original sequence, so
            // duplicate ids are looked up more than once.
            ml.SupplyIds = new HashSet<Guid>(supplyIds);
            ml.EndDate = dateStock;
            ml.ExcludedSupplyEntryIds = new List<Guid>() { supplyEntryIdToExclude };
            ml.IsActionStartingDateUsed = isActionStartingDateUsed;

            ml.Execute();

            foreach (Guid supplyId in supplyIds)
            {
                SupplyMovements supplyMovements = ml.Movements.Get(supplyId);
                decimal stock = 0;
                if (supplyMovements != null && supplyMovements.Last != null)
                {
                    // The stored stock is divided by the unit's Conversion. For example, an
                    // after-stock of 500 with Conversion 1000 returns 0.5.
                    stock = supplyMovements.Last.GetAfterStock(farm.ManagedFarmsIds());
                    // Convert
                    stock /= supplyMovements.Last.Supply.Unit.Conversion;
                }

                // The indexer overwrites rather than adds, so a duplicated supply id cannot throw
                // a duplicate-key exception.
                stocks[supplyId] = stock;
            }

            result.Value = stocks;
            return result;
        }

        /// <summary>
        /// Computes the period figures first, then recreates #ComputeStock on connect and inserts
        /// one row per DateStock. A temporary table is visible only to its own SQL session, so the
        /// caller must read it on the same connection. Names and conversion are not stored.
        /// </summary>
        public static void WriteDateStock(Guid farmId, DateTime beginDate, DateTime endDate, IEnumerable<Guid> supplyIds, Connect connect, BusinessResult businessResult)
        {
            var computeStockList = GetDateStock(farmId, beginDate, endDate, supplyIds, connect, businessResult, false);

            // The table is created directly on connect, outside the session that performs the
            // inserts.
            CreateComputeStockTmpTable(connect);

            string sqlRequest = @"INSERT INTO #ComputeStock 
            (SupplyId, BeginStock, EndingStock,EndingConsumption, EndingInvoice, GapStock, EndingStockValue)
    VALUES (@SupplyId, @BeginStock, @EndingStock, @EndingConsumption, @EndingInvoice, @GapStock, @EndingStockValue);";
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlRequest))
                {
                    foreach (var computeStock in computeStockList)
                    {
                        // One command is reused for every row, so its parameters are cleared and
                        // set again on each iteration.
                        dataAccessCommand.ClearParams();
                        dataAccessCommand.SetParam("@SupplyId", computeStock.SupplyId);
                        dataAccessCommand.SetParam("@BeginStock", computeStock.BeginStock);
                        dataAccessCommand.SetParam("@EndingStock", computeStock.EndingStock);
                        dataAccessCommand.SetParam("@EndingConsumption", computeStock.EndingConsumption);
                        dataAccessCommand.SetParam("@EndingInvoice", computeStock.EndingInvoice);
                        dataAccessCommand.SetParam("@GapStock", computeStock.GapStock);
                        dataAccessCommand.SetParam("@EndingStockValue", computeStock.EndingStockValue);
                        dataAccessCommand.ExecuteNonQuery();
                    }
                }
                if (!businessResult.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Any existing #ComputeStock is dropped first so that repeated calls on the same
        /// connection do not fail on CREATE TABLE. Every figure column is decimal(38,7).
        /// </summary>
        private static void CreateComputeStockTmpTable(Connect connect)
        {
            string cretaTable = @"   IF OBJECT_ID('tempdb..#ComputeStock') IS NOT NULL
                                        DROP TABLE #ComputeStock ;

                                    CREATE TABLE #ComputeStock
                                    (
                                        SupplyId uniqueidentifier,
                                        BeginStock decimal(38,7),
                                        EndingStock decimal(38,7),
                                        EndingConsumption decimal(38,7),
                                        EndingInvoice decimal(38,7),
                                        GapStock decimal(38,7),
                                        EndingStockValue decimal(38,7)
                                    ); ";
            using (var sqlCommand = connect.CreateSqlCommand(cretaTable))
            {
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For each supply with movements, builds a DateStock holding the opening stock before
        /// beginDate, the closing stock and its value at endDate, and the consumption and invoice
        /// totals over the period. A null or empty supplyIds gives an empty result.
        /// </summary>
        public static List<DateStock> GetDateStock(Guid farmId, DateTime beginDate, DateTime endDate, IEnumerable<Guid> supplyIds, Connect connect, BusinessResult businessResult, Boolean isActionStartingDateUsed)
        {
            var ml = new MovementLoader(businessResult, connect);

            Farm farm = new FarmLoader(businessResult, connect).GetFarm(farmId);
            ml.EndDate = endDate;
            ml.FarmIds = farm.ManagedFarmsIds(endDate);
            // The loader always receives a set, empty when no supplies are given, never null.
            if (supplyIds.IsNullOrEmpty() == false)
            {
                ml.SupplyIds = new HashSet<Guid>(supplyIds);
            }
            else
            {
                ml.SupplyIds = new HashSet<Guid>();
            }

            ml.IsActionStartingDateUsed = isActionStartingDateUsed;

            ml.Execute();

            var result = new List<DateStock>();
            foreach (Guid supplyId in supplyIds ?? Enumerable.Empty<Guid>())
            {
                var supplyMovements = ml.Movements.Get(supplyId);

                if (supplyMovements != null)
                {
                    DateStock dateStock = new DateStock();
                    dateStock.SupplyId = supplyId;
                    dateStock.SupplyName = ml.GetSupplyName(supplyId);
                    dateStock.SupplyUnitName = ml.GetSupplyUnitName(supplyId);
                    dateStock.FarmName = farm.Name;
                    // The object is added before its figures are filled in, so later assignments
                    // still reach the stored instance. When the movements list is empty, the
                    // figures keep their initial values.
                    result.Add(dateStock);

                    if (supplyMovements.Count > 0)
                    {
                        dateStock.EndingStock = supplyMovements.Last.GetAfterStock(farm.ManagedFarmsIds());
                        dateStock.EndingStockValue = supplyMovements.Last.GetValue(dateStock.EndingStock);

                        // Asks for the last movement as of the day before beginDate, so the
                        // opening stock reflects only movements before the period. When no such
                        // movement exists, the opening stock is 0.
                        var mvt = supplyMovements.GetLastMovement(beginDate.AddDays(-1));
                        if (mvt != null)
                        {
                            dateStock.BeginStock = mvt.GetAfterStock(farm.ManagedFarmsIds());
                        }
                        else
                        {
                            dateStock.BeginStock = 0;
                        }
                        foreach (Movement movement in supplyMovements.Interval(beginDate, endDate))
                        {
                            dateStock.EndingConsumption += movement.GetConsumption();
                            dateStock.EndingInvoice += movement.GetInvoice();
                        }
                        // Worked example: opening 100, closing 115, consumption 30, invoices 50
                        // gives 115 - 100 + 30 - 50 = -5, the part of the change that movements do
                        // not explain.
                        dateStock.GapStock = dateStock.EndingStock - dateStock.BeginStock + dateStock.EndingConsumption - dateStock.EndingInvoice;
                        // Unlike GetStock, these figures are not divided by Conversion here. The
                        // factor is stored for the reader to apply.
                        dateStock.SupplyUnitConversion = supplyMovements.Last.Supply.Unit.Conversion;
                    }

                }
            }

            return result;
        }


    }
}
