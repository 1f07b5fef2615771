using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Economic.Price
{
    /// <summary>
    /// Stores the supply prices computed by the price loader (PV.SupplyPrice): the weighted average price, the price
    /// of the ending stock and whether the price is up to date, per farm, harvest year and supply.
    /// </summary>
    public class PriceSaver : IDisposable
    {
        private readonly BusinessResult _businessResult;
        private readonly ConnectBase _connect;

        public PriceSaver(BusinessResult businessResult, ConnectBase connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>Writes the prices that need saving; a price with no row yet gets one. Nothing to save, no query.</summary>
        public void Save(HarvestYearsPrice prices)
        {
            var metaData = SupplyPriceDataRecord.CreateMetaData();
            var records = SupplyPriceDataRecord.CreateSqlDataRecord();
            foreach (var price in prices.HarvestYearsPrices.SelectMany(item => item.Prices).Where(item => item.NeedSave))
            {
                SupplyPriceDataRecord.Insert(records, metaData, price);
            }

            if (records.Count == 0)
            {
                return;
            }

            const string sql = @"
MERGE INTO PV.SupplyPrice WITH (ROWLOCK) Dst
USING @SupplyPrices Src
ON Dst.DomainId = Src.DomainId AND Dst.HarvestYearId = Src.HarvestYearId AND Dst.SupplyId = Src.SupplyId AND Dst.FarmId = Src.FarmId
WHEN MATCHED THEN UPDATE SET WeightedAveragePrice = Src.WeightedAveragePrice, EndingStockPrice = Src.EndingStockPrice, IsUpdated = Src.IsUpdated
WHEN NOT MATCHED THEN INSERT (Id, DomainId, HarvestYearId, SupplyId, FarmId, WeightedAveragePrice, EndingStockPrice, IsUpdated)
    VALUES (NEWID(), Src.DomainId, Src.HarvestYearId, Src.SupplyId, Src.FarmId, Src.WeightedAveragePrice, Src.EndingStockPrice, Src.IsUpdated)
;";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateSqlDataRecordParameter("@SupplyPrices", "PV.SupplyPriceTableType", records));
                command.ExecuteNonQuery();
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>Each save opens and closes its own session: nothing is held between saves.</summary>
        public void Dispose()
        {
        }
    }
}
