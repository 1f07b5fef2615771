/*
 * Builds stock and price rows for supplies, per farm, for one harvest year, and collects them in
 * BusinessResult.Value. Execute first loads the filtered farms, the supply ids available to each
 * farm group, the details of those supplies and the supply kind names. It then works through the
 * farms one by one: it refreshes stock through StockEngine, finds the used supplies, optionally
 * recomputes prices, creates one StockPriceSupply per supply, fills in stock figures and stored
 * prices from SQL, and appends the rows. _usedSupplyIds and _stocksBySupplyId are replaced for
 * each farm and shared by those steps, so LoadStocks must run before LoadSupplyPrices and
 * CompleteBR.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using System;

namespace Lanlavik.PV.Core.Economic.Supply
{
    using Supply = Lanlavik.PV.Engine.Economic.Utility.Supply;
    public class StockDalLoader
    {
        private Supplies _supplies;
        /// <summary>
        /// Maps a farm group id to the supply ids the category queries returned for it; rows keyed
        /// by Guid.Empty are offered to every farm by GetSupplyIds.
        /// </summary>
        private Dictionary<Guid, HashSet<Guid>> _supplyByFarmGroup;
        private Farms _farms;
        private HashSet<Guid> _usedSupplyIds;
        private Dictionary<Guid, StockPriceSupply> _stocksBySupplyId;
        private Dictionary<int, string> _dicSupplyKind;
        /// <summary>
        /// -1 marks the threshold as not fetched yet; after the first read the value is reused for
        /// every later farm.
        /// </summary>
        private int _thresholdValue = -1;

        /// <summary>
        /// Joins the supply id table parameter to PV.SupplyPrice for one domain, farm and harvest
        /// year; supplies with no price row return nothing and keep the values set by
        /// InitStockSupply.
        /// </summary>
        private const string LoadSupplyPricesQuery = @"
SELECT SP.SupplyId,
SP.Price,
SP.WeightedAveragePrice,
SP.EndingStockPrice
FROM @SupplyIds SIds
INNER JOIN PV.SupplyPrice SP ON SIds.Id = SP.SupplyId AND SP.HarvestYearId = @HarvestYearId AND SP.FarmId = @FarmId AND SP.DomainId = @DomainId;";

        /// <summary>
        /// Picked sums the destination quantities of harvest invoice lines for the same domain,
        /// year, farm and supply; it is NULL when there are none, and LoadStocks then reads it as
        /// 0.
        /// </summary>
        private const string LoadStocksQuery = @"
SELECT 
    PV.StockSupply.SupplyId,
    PV.StockSupply.EndingStock,
    PV.StockSupply.TotalConsumption,
    PV.StockSupply.TotalInvoice,
    PV.StockSupply.GapInventory,
    PV.StockSupply.PreviousStock,
    (
        SELECT SUM(HILD.Quantity)
        FROM PV.HarvestInvoice HI
            INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
                INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
        WHERE HI.DomainId = PV.StockSupply.DomainId
            AND HI.HarvestYearId = PV.StockSupply.HarvestYearId
            AND HI.FarmId = PV.StockSupply.FarmId
            AND HILD.SupplyId = PV.StockSupply.SupplyId
    ) AS Picked

FROM PV.StockSupply
WHERE 
    PV.StockSupply.DomainId = @DomainId 
    AND PV.StockSupply.FarmId = @FarmId 
    AND PV.StockSupply.HarvestYearId = @HarvestYearId 
    AND PV.StockSupply.SupplyId IN (SELECT Id FROM @SupplyIds) 
";
        public BusinessResult<StockPriceSupplyCollection> BusinessResult { get; set; }
        public StockPriceSupplyFilter Filter { get; set; }

        public void Execute()
        {
            // The collection is created before any early return, so callers get an empty
            // collection rather than a null when no farm is filtered.
            BusinessResult.Value = new StockPriceSupplyCollection();

            if (Filter.DefaultFilterSettings.FarmIds.IsNullOrEmpty())
            {
                return;
            }

            InitFarmInformations();
            InitSupplyByFarmGroup();
            InitSupplies();
            InitSupplyKinds();

            foreach (var farmId in Filter.DefaultFilterSettings.FarmIds)
            {
                var farm = _farms.Get(farmId);
                if (farm == null)
                {
                    continue;
                }

                // Farms with a PurchaseFarm are skipped unless the filter asks for managed farms.
                if (!Filter.LoadManagedFarm && farm.PurchaseFarm != null)
                {
                    continue;
                }

                var supplyIds = GetSupplyIds(farm.FarmGroupId);

                // Stock is updated before it is read so that the StockSupply rows queried later
                // reflect current data; a violation here ends the whole run.
                StockEngine.UpdateHarvestYearStock(null, Filter.DefaultFilterSettings.HarvestYearId, farm.Id, BusinessResult);

                if (BusinessResult.HasViolations())
                {
                    return;
                }

                var usedSupplyComputer = new UsedSupplyComputer
                {
                    HarvestYearId = Filter.DefaultFilterSettings.HarvestYearId,
                    Supplies = _supplies,
                    BusinessResult = BusinessResult
                };
                // InitStockSupply reads this set to fill IsSupplyUsed, so it must be assigned
                // before LoadStocks for the same farm.
                _usedSupplyIds = usedSupplyComputer.UsedSupplyIds(farm.Id, supplyIds);

                if (!_usedSupplyIds.Any() && Filter.StockPriceSupplyFilterSettings.IsOnlySupplyUsed)
                {
                    continue;
                }

                // Example: with 40 supplies for the farm group and 12 of them used,
                // IsOnlySupplyUsed processes 12 rows; otherwise all 40 are processed and 12 are
                // flagged as used.
                var supplyToProcess = Filter.StockPriceSupplyFilterSettings.IsOnlySupplyUsed ? _usedSupplyIds : supplyIds;

                // Prices are computed before LoadSupplyPrices so that the SupplyPrice rows it
                // reads include this computation.
                ComputeSupplyPrices(supplyToProcess, farm);

                LoadStocks(supplyToProcess, farm);

                LoadSupplyPrices(farm.Id);

                // Rows already appended for earlier farms stay in the result when a later farm
                // adds a violation and the loop returns.
                CompleteBR();

                if (BusinessResult.HasViolations())
                {
                    return;
                }
            }
        }

        private void InitFarmInformations()
        {
            var farmLoader = new FarmLoader(BusinessResult, null);
            _farms = farmLoader.GetFarms(Filter.DefaultFilterSettings.FarmIds);
        }

        private void InitSupplyByFarmGroup()
        {
            _supplyByFarmGroup = new Dictionary<Guid, HashSet<Guid>>();
            // Only distinct, non-empty farm group ids are queried; when no farm has a group the
            // dictionary stays empty and every farm gets no supplies.
            var farmGroupIds =
                _farms.Content.Where(item => !item.FarmGroupId.IsNullOrEmpty()).Select(item => item.FarmGroupId)
                    .Distinct().ToList();
            if (farmGroupIds.IsNullOrEmpty())
            {
                return;
            }
            using (var dce = new DataAccessSession<SqlDataExceptionHandler<object>>(null, TransactionScopeOption.RequiresNew, BusinessResult))
            {
                // One generated query runs per category, and all results merge into the same sets,
                // so a supply returned by several categories appears once.
                foreach (Category category in Filter.Categories)
                {
                    string query = LoadStockQueryGenerator.GetQuery(Filter, category);
                    using (var command = dce.CreateSqlCommand(query))
                    {
                        command.ClearParams();
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds",
                                                                                            farmGroupIds));
                        // The supply kind and supply id table parameters are added only when the
                        // filter holds values for them.
                        if (!Filter.StockPriceSupplyFilterSettings.SupplyKinds.IsNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKinds",
                                                                                                Filter.
                                                                                                    StockPriceSupplyFilterSettings
                                                                                                    .SupplyKinds));
                        }
                        if (!Filter.SupplyIds.IsNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds",
                                                                                                Filter.SupplyIds));
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid farmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                Guid supplyId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                if (_supplyByFarmGroup.ContainsKey(farmGroupId))
                                {
                                    _supplyByFarmGroup[farmGroupId].Add(supplyId);
                                }
                                else
                                {
                                    _supplyByFarmGroup[farmGroupId] = new HashSet<Guid> {supplyId};
                                }
                            }
                        }
                    }
                }

                // The session is completed only when no error was recorded, so a failure leaves
                // its transaction uncompleted.
                if (BusinessResult.IsSuccess)
                {
                    dce.Complete();
                }
            }
        }

        private void InitSupplies()
        {
            var supplyLoader = new SupplyLoader(BusinessResult, null);
            var allSupplyIds = new HashSet<Guid>();
            // Supplies of all groups are merged so their details load in a single call, shared by
            // every farm.
            foreach (var kvp in _supplyByFarmGroup)
            {
                allSupplyIds.UnionWith(kvp.Value);
            }

            _supplies = supplyLoader.GetSupplies(allSupplyIds.ToList());
        }

        private void InitSupplyKinds()
        {
            _dicSupplyKind = new Dictionary<int, string>();
            // The Name column is built from SqlQueryService.GetResourceString for the supply kind
            // name resource, and the kinds are read for the Lanlavik domain, not the current one.
            string query = "SELECT Id, " + SqlQueryService.GetResourceString("PV_System.SupplyKind.NameResourceId") +
                           " as Name FROM PV_System.SupplyKind WHERE DomainId=@LanlavikDomainId";
            using (var dce = new DataAccessSession<SqlDataExceptionHandler<object>>(null, TransactionScopeOption.RequiresNew, BusinessResult))
            {
                using (var command = dce.CreateSqlCommand(query))
                {
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string texte = reader.GetStringValue("Name");
                            int id = reader.GetValue<int>("Id");
                            // Dictionary.Add throws if the query returns the same Id twice.
                            _dicSupplyKind.Add(id, texte);
                        }
                    }

                    if (BusinessResult.IsSuccess)
                    {
                        dce.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Example: a farm in group G, where G maps to {a, b} and Guid.Empty maps to {b, c}, gets
        /// {a, b, c}; a group with no entry gets only the Guid.Empty supplies.
        /// </summary>
        private HashSet<Guid> GetSupplyIds(Guid farmGroupId)
        {
            var supplyIds = new HashSet<Guid>();
            if (_supplyByFarmGroup.ContainsKey(farmGroupId))
            {
                supplyIds.UnionWith(_supplyByFarmGroup[farmGroupId]);
            }

            if (_supplyByFarmGroup.ContainsKey(Guid.Empty))
            {
                supplyIds.UnionWith(_supplyByFarmGroup[Guid.Empty]);
            }

            return supplyIds;
        }

        private void LoadSupplyPrices(Guid farmId)
        {
            // Nothing is queried after an earlier failure or when LoadStocks produced no rows.
            if (!BusinessResult.IsSuccess || _stocksBySupplyId.Count == 0)
            {
                return;
            }

            using (var dce = new DataAccessSession<SqlDataExceptionHandler<object>>(null, TransactionScopeOption.RequiresNew, BusinessResult))
            {
                using (var command = dce.CreateSqlCommand(LoadSupplyPricesQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId",
                                                                                    Filter.DefaultFilterSettings.
                                                                                        HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds",
                                                                                        _stocksBySupplyId.Keys));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid supplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId");
                            // The dictionary indexer would throw for an unknown id, but the query
                            // is limited to the dictionary's own keys.
                            StockPriceSupply stockPrice = _stocksBySupplyId[supplyId];
                            stockPrice.Price = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Price");
                            stockPrice.WeightedAveragePrice =
                                SqlQueryService.GetNullableDecimalFromDataReader(reader, "WeightedAveragePrice");
                            // Price and WeightedAveragePrice stay null when missing, while
                            // EndingStockPrice falls back to 0, the same value InitStockSupply
                            // sets.
                            stockPrice.EndingStockPrice =
                                SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "EndingStockPrice", 0);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    dce.Complete();
                }
            }
        }

        private void LoadStocks(IEnumerable<Guid> supplyIds, Farm farm)
        {
            // Replaced for each farm so that rows of an earlier farm are not added again by
            // CompleteBR.
            _stocksBySupplyId = new Dictionary<Guid, StockPriceSupply>();

            int thresholdValue = GetThresholdValue();

            foreach (Guid supplyId in supplyIds)
            {
                _stocksBySupplyId.Add(supplyId, InitStockSupply(farm, supplyId));

                // Example: with RespectThreshold and a threshold of 500, adding the 501st supply
                // records HasTooManyItems and returns before the stock query; Execute then stops
                // on the violation.
                if (Filter.RespectThreshold && _stocksBySupplyId.Count > thresholdValue)
                {
                    BusinessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error);
                    return;
                }
            }

            using (var dce = new DataAccessSession<SqlDataExceptionHandler<object>>(null, TransactionScopeOption.RequiresNew, BusinessResult))
            {
                using (var command = dce.CreateSqlCommand(LoadStocksQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farm.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId",
                                                                                    Filter.DefaultFilterSettings.
                                                                                        HarvestYearId));
                    // The same supply ids that created the rows are sent, so every SupplyId the
                    // query returns has an entry in _stocksBySupplyId.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid supplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId");
                            StockPriceSupply stockPrice = _stocksBySupplyId[supplyId];
                            stockPrice.EndingStock = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader,
                                                                                                           "EndingStock", 0);
                            stockPrice.TotalConsumption =
                                SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "TotalConsumption", 0);
                            stockPrice.TotalInvoice = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader,
                                                                                                            "TotalInvoice",
                                                                                                            0);
                            stockPrice.TotalGapInventory =
                                SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "GapInventory", 0);
                            stockPrice.EndingStockPrevious =
                                SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "PreviousStock", 0);
                            stockPrice.TotalPicked =
                                SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Picked", 0);
                            // TotalInvoice is stored net of picked quantities; for example, 120
                            // invoiced and 20 picked gives 100.
                            stockPrice.TotalInvoice -= stockPrice.TotalPicked;
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    dce.Complete();
                }
            }
        }

        private void CompleteBR()
        {
            // Rows are added only when the farm's steps succeeded and produced something.
            if (!BusinessResult.IsSuccess || _stocksBySupplyId.Count == 0)
            {
                return;
            }

            BusinessResult.Value.AddRange(_stocksBySupplyId.Values);
        }

        private void ComputeSupplyPrices(ICollection<Guid> supplyIds, Farm farm)
        {
            if (!Filter.NeedPrice)
            {
                return;
            }
            // Supply ids go to the price engine in batches of at most 1000.
            const int guidCountByBatch = 1000;
            var supplyIdsList = supplyIds.ToList();
            var engine = new VelreTo();
            for (int i = 0; i < supplyIdsList.Count; i += guidCountByBatch)
            {
                // Example: 2500 ids give ranges starting at 0, 1000 and 2000 with counts 1000,
                // 1000 and min(1000, 2500 - 2000) = 500.
                engine.ComputeSupplyPrices(
                    supplyIdsList.GetRange(i, Math.Min(guidCountByBatch, supplyIds.Count - i)), farm.Id,
                    Filter.DefaultFilterSettings.HarvestYearId, null,
                    BusinessResult);
            }
        }

        private int GetThresholdValue()
        {
            // A cached value from an earlier farm is returned without calling ThresholdService
            // again.
            if (_thresholdValue != -1)
            {
                return _thresholdValue;
            }

            _thresholdValue = 0;
            // The threshold lookup records into its own result, which is then merged into the main
            // BusinessResult so its violations are not lost.
            var thresholdBr = new BusinessResult();
            _thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.NombreMaximumDeTiersLiesParEcran,
                                                                   null, thresholdBr);
            BusinessResult.Merge(thresholdBr);

            return _thresholdValue;
        }

        private StockPriceSupply InitStockSupply(Farm farm, Guid supplyId)
        {
            var stockPrice = new StockPriceSupply();
            stockPrice.SupplyId = supplyId;
            stockPrice.FarmId = farm.Id;
            stockPrice.HarvestYearId = Filter.DefaultFilterSettings.HarvestYearId;
            // Reads _usedSupplyIds as set by Execute for the current farm.
            stockPrice.IsSupplyUsed = _usedSupplyIds.Contains(stockPrice.SupplyId);
            stockPrice.FarmName = farm.Name;

            Supply supply = _supplies.Get(stockPrice.SupplyId);

            // The kind name must exist in _dicSupplyKind, or the indexer throws; supply is used
            // without a null check.
            stockPrice.SupplyKindName = _dicSupplyKind[supply.SupplyKindId];
            stockPrice.SupplyName = supply.Name;
            stockPrice.UnitSupply = supply.Unit.Symbol;
            stockPrice.Conversion = supply.Unit.Conversion;
            stockPrice.BotanicalSpeciesName = supply.BotanicalSpeciesName;
            stockPrice.LastDateForUse = supply.LastDateForUse;
            // Starts at zero; LoadSupplyPrices replaces it when a price row exists.
            stockPrice.EndingStockPrice = 0;

            return stockPrice;
        }
    }
}
