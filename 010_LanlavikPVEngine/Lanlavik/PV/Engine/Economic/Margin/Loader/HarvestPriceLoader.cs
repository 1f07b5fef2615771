/*
 * Builds one HarvestPrices set for the given harvests, harvest years and farms in two passes that
 * fill the same result object. The first pass reads recorded prices from PV.HarvestPrice with a
 * single query filtered by domain and three Guid table parameters. The second pass calls
 * HarvestPriceEngine once per year and farm and writes WeightedAveragePrice, adding an entry where
 * no price was recorded. The second pass is skipped when onlyPurchasePrice is set or the first
 * pass left the BusinessResult failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    /// <summary>
    /// Reads the harvest prices the margin values the harvests at: the recorded prices (PV.HarvestPrice) and, unless
    /// only those are asked for, the weighted average of each farm's invoiced movements in the year.
    /// </summary>
    public class HarvestPriceLoader
    {
        /// <summary>
        /// Also passed to the loaders and the engine created below, so a failure in any of them
        /// shows here and gates the later steps.
        /// </summary>
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;

        public HarvestPriceLoader(BusinessResult businessResult, Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>One price per harvest, farm and year found; with onlyPurchasePrice the weighted averages are not computed.</summary>
        public HarvestPrices Load(IList<Guid> harvestIds, IList<Guid> harvestYearIds, IList<Guid> farmIds, bool onlyPurchasePrice)
        {
            var result = new HarvestPrices();
            // If any list is empty no row can match, so an empty result comes back without a
            // database call.
            if (harvestIds.Count == 0 || harvestYearIds.Count == 0 || farmIds.Count == 0)
            {
                return result;
            }

            LoadRecordedPrices(result, harvestIds, harvestYearIds, farmIds);
            // Read after the first pass: if the read failed, the partial result is returned
            // without the averages being attempted.
            if (!onlyPurchasePrice && _businessResult.IsSuccess)
            {
                LoadWeightedAveragePrices(result, harvestIds, harvestYearIds, farmIds);
            }

            return result;
        }

        private void LoadRecordedPrices(HarvestPrices result, IList<Guid> harvestIds, IList<Guid> harvestYearIds, IList<Guid> farmIds)
        {
            const string sql = @"
SELECT PV.HarvestPrice.HarvestId, PV.HarvestPrice.FarmId, PV.HarvestPrice.HarvestYearId, PV.HarvestPrice.Price
FROM PV.HarvestPrice
WHERE
    PV.HarvestPrice.DomainId = @DomainId
    AND PV.HarvestPrice.HarvestId IN (SELECT Id FROM @HarvestIds)
    AND PV.HarvestPrice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
    AND PV.HarvestPrice.FarmId IN (SELECT Id FROM @FarmIds)
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Each Guid list goes in as a table parameter, so each IN clause takes any number
                // of ids in one query.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Price falls back to 0m when the reader has no value, so a missing price
                        // and a recorded zero give the same entry.
                        result.Add(new HarvestPrice
                        {
                            HarvestId = reader.GetGuidValue("HarvestId"),
                            FarmId = reader.GetGuidValue("FarmId"),
                            HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                            Price = reader.GetValue("Price", 0m),
                        });
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private void LoadWeightedAveragePrices(HarvestPrices result, IList<Guid> harvestIds, IList<Guid> harvestYearIds, IList<Guid> farmIds)
        {
            // Harvests and all harvest years are loaded once, outside the loops, and reused for
            // every farm and year pair.
            var harvests = new HarvestLoader(_businessResult, _connect).GetHarvests(harvestIds);
            var harvestYears = new HarvestYearLoader(_businessResult, _connect).GetHarvestYears();
            var engine = new HarvestPriceEngine(_connect, _businessResult);
            foreach (var harvestYearId in harvestYearIds)
            {
                foreach (var farmId in farmIds)
                {
                    // One engine call per year and farm pair; with 3 years and 4 farms that makes
                    // 12 calls.
                    var averages = engine.Execute(harvests, farmId, harvestYears.Get(harvestYearId));
                    // Harvests with no computed average are skipped, which leaves the
                    // WeightedAveragePrice of any recorded entry for them untouched.
                    foreach (var average in averages.Content.Where(item => item.AveragePrice.HasValue))
                    {
                        // Finds the entry read in the first pass for this farm, year and harvest,
                        // so both prices end up on a single HarvestPrice.
                        var price = result.Get(farmId, harvestYearId, average.Harvest.Id);
                        // With no recorded price a new entry is added that carries only the
                        // weighted average, its Price left at the default.
                        if (price == null)
                        {
                            price = new HarvestPrice { HarvestId = average.Harvest.Id, FarmId = farmId, HarvestYearId = harvestYearId };
                            result.Add(price);
                        }

                        price.WeightedAveragePrice = average.AveragePrice.Value;
                    }
                }
            }
        }
    }
}
