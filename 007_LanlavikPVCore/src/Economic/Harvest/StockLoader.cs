/*
 * Builds one stock-and-price line per farm and harvest for the filter's harvest year. Load first
 * caches farms, harvests and harvest years, and resolves the harvest ids from either an explicit
 * list or a domain and botanical-species query. It then runs one SQL command per farm, rebinding
 * its parameters each time. For each returned row, Read fills names and units from the cached
 * farms and harvests, and stock and price computers fill in quantities from that farm's movements.
 * A row threshold can stop the run with an error and a null result, and the elapsed time is
 * reported as a metric.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Engine.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    using Harvest = Lanlavik.PV.Engine.Economic.Utility.Harvest;
    public class StockLoader
    {
        /// <summary>
        /// If the constructor received null, Load replaces this with the session's connection, and
        /// the later loaders and GetHarvestIds reuse it.
        /// </summary>
        Connect _connect;
        BusinessResult _br;
        /// <summary>
        /// Filled by Load and read by Read, so Read must only run after Load has set it.
        /// </summary>
        Farms _farms;
        /// <summary>
        /// Filled by Load and read by Read and SendDiagnostic.
        /// </summary>
        Harvests _harvests;

        /// <summary>
        /// br collects the errors from this class and from every loader it creates.
        /// </summary>
        public StockLoader(BusinessResult br, Connect connect)
        {
            _connect = connect;
            _br = br;
        }

        public StockPriceHarvestCollection Load(StockPriceHarvestFilter filter)
        {
            StockPriceHarvestCollection stocksPrice = new StockPriceHarvestCollection();

            // The session is committed only when Complete is reached, which happens only if no
            // error was recorded.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _br))
            {
                if (_connect == null)
                    _connect = (Connect)dataAccessSession.Connection;
                //Chargement des exploitations
                _farms = new FarmLoader(_br, _connect).GetFarms(filter.DefaultFilterSettings.FarmIds);
                //Récupération des ids des récoltes
                HashSet<Guid> harvestIds = GetHarvestIds(filter);
                //Chargement des récoltes
                _harvests = new HarvestLoader(_br, _connect).GetHarvests(GetHarvestIds(filter));
                //Chargement des années de récoltes
                HarvestYears harvestYears = new HarvestYearLoader(_br, _connect).GetHarvestYears();
                Guid harvestYearId = filter.DefaultFilterSettings.HarvestYearId;
                // This year supplies the previous-year ids for the movement load and is also used
                // in the harvest-used check.
                HarvestYear currentHarvestYear = harvestYears.Get(harvestYearId);

                // Maximum number of lines allowed; it is enforced only when
                // filter.RespectThreshold is set.
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.MaxNumberOfLinesInExtract, _connect, _br);

                // The command is built once and reused for every farm; SetParam clears and rebinds
                // its parameters on each pass.
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(BuildQuery()))
                {
                    //Compute execution time
                    Stopwatch chrono = Stopwatch.StartNew();

                    foreach (Guid currentFarmId in filter.DefaultFilterSettings.FarmIds)
                    {
                        // A fresh movement loader runs for each farm, sharing the cached harvests
                        // and years.
                        MovementLoader movementLoader = new MovementLoader(_br, _connect);
                        movementLoader.Harvests = _harvests;
                        movementLoader.HarvestYears = harvestYears;

                        List<Guid> previousHarvestYearIds = currentHarvestYear.PreviousHarvestYearIds().ToList();
                        // The movements cover the previous harvest years and the resolved harvest
                        // ids for this farm only, and they feed both computers.
                        Movements movements = movementLoader.Load(previousHarvestYearIds, harvestIds, currentFarmId);

                        HarvestStockComputer stockComputer = new HarvestStockComputer();
                        stockComputer.Movements = movements;

                        HarvestPriceComputer priceComputer = new HarvestPriceComputer();
                        priceComputer.Movements = movements;

                        // Binds this farm's id and harvest list to the reused command before it
                        // executes.
                        SetParam(filter, currentFarmId, harvestIds, movements, cmd);

                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The check runs before each row is added. With a threshold of
                                // 100, rows are accepted while the count is at most 100, so the
                                // row read when the count is 101 triggers the error.
                                if (!filter.RespectThreshold || stocksPrice.Count <= threshold)
                                {
                                    StockPriceHarvest stockPrice = Read(currentFarmId, harvestYearId, reader);
                                    Harvest currentHarvest = _harvests.Get(stockPrice.HarvestId);

                                    HarvestStockResult stockResult = stockComputer.Compute(currentHarvest, harvestYears.Get(harvestYearId));
                                    stockPrice.BeginStock = stockResult.BeginStock;
                                    stockPrice.EndingStock = stockResult.EndingStock;
                                    stockPrice.Delivered = stockResult.DeliveredAction;

                                    // UnStocked takes the computer's StockedInvoice figure.
                                    stockPrice.UnStocked = stockResult.StockedInvoice;

                                    // Picked and auto-consumed quantities are reported together as
                                    // one sum.
                                    stockPrice.PickedAndAutoconsumed = stockResult.PickedInvoice + stockResult.AutoConsumedInvoice;
                                    stockPrice.Production = stockResult.Production;
                                    //La récolte est l'une de celles utilisés par l'exploitation courante
                                    stockPrice.IsHarvestUsed = stockComputer.Movements.Get(currentHarvest, currentHarvestYear) != null;
                                    // When only used harvests are wanted, an unused line is
                                    // dropped here after its stock figures have been computed.
                                    if (!filter.StockPriceHarvestFilterSettings.IsOnlyHarvestUsed || stockPrice.IsHarvestUsed)
                                    {
                                        stocksPrice.Add(stockPrice);
                                    }

                                    HarvestPrice price = priceComputer.Compute(currentHarvest, currentFarmId, harvestYears.Get(harvestYearId));
                                    stockPrice.AveragePrice = price.AveragePrice;
                                }
                                else
                                {
                                    //Seuil atteint
                                    _br.AddError(BusinessErrorKindsPV.Rule.HasTooManyItems);
                                    // Returning here leaves the session without Complete and skips
                                    // the timing metric.
                                    return null;
                                }
                            }
                        }
                    }
                    chrono.Stop();
                    // The metric records the farm count and the number of loaded harvests
                    // alongside the elapsed seconds.
                    SendDiagnostic(chrono, filter.DefaultFilterSettings.FarmIds.Count);
                }

                if (_br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return stocksPrice;
        }

        private void SendDiagnostic(Stopwatch chrono, int farmCount)
        {
            TraceMetricParameters parameters = new TraceMetricParameters();
            // Invariant culture keeps the counts formatted the same way on every locale.
            parameters.SetProperty("FarmCount", farmCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("HarvestCount", _harvests.HarvestIds.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Lanlavik.Diagnostics.Trace.TrackMetric("StockLoader.Load", chrono.Elapsed.TotalSeconds, parameters);

        }

        /// <summary>
        /// An explicit id list in the filter takes precedence; otherwise every harvest in the
        /// current domain is selected, narrowed to the chosen botanical species if any are given.
        /// </summary>
        private HashSet<Guid> GetHarvestIds(StockPriceHarvestFilter filter)
        {
            //Liste explicite de récoltes 
            if (!filter.HarvestIds.IsNullOrEmpty())
            {
                return new HashSet<Guid>(filter.HarvestIds);
            }

            //Sinon on applique las critère
            string query = @"SELECT PV.Harvest.Id as HarvestId FROM PV.Harvest
WHERE PV.Harvest.DomainId = @DomainId
";

            // The species clause and its table parameter are added under the same condition, so
            // the query never names a parameter that has not been bound.
            if (filter.StockPriceHarvestFilterSettings != null && filter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds != null && filter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds.Count > 0)
            {
                query += " AND PV.Harvest.BotanicalSpeciesId IN (SELECT Id FROM @BotanicalSpeciesIds) ";
            }

            HashSet<Guid> harvestIds = new HashSet<Guid>();

            // A separate session is opened on the same connection just for this lookup.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    if (filter.StockPriceHarvestFilterSettings != null && filter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds != null && filter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds.Any())
                    {
                        // Species ids are passed as an integer table-valued parameter.
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", filter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds));
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The HashSet absorbs any duplicate ids.
                            harvestIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "HarvestId"));
                        }
                    }
                }

                if (_br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return harvestIds;
        }
        private static string BuildQuery()
        {
            // The left join keeps every harvest in @HarvestIds even when the farm has no non-null
            // price for the year; Price is then null for that row.
            return @"SELECT PV.Harvest.Id as HarvestId,
    PV.HarvestPrice.Price as Price
FROM PV.Harvest 
 LEFT OUTER JOIN PV.HarvestPrice ON (PV.HarvestPrice.HarvestId = PV.Harvest.Id 
                                        AND PV.HarvestPrice.DomainId = PV.Harvest.DomainId 
                                        AND PV.HarvestPrice.FarmId = @FarmId 
                                        AND PV.HarvestPrice.HarvestYearId = @HarvestYearId
                                        AND PV.HarvestPrice.Price IS NOT NULL)
WHERE PV.Harvest.DomainId = @DomainId
AND PV.Harvest.Id IN (SELECT Id FROM @HarvestIds) ";
        }

        /// <summary>
        /// Parameters are cleared first because the same command is executed once per farm.
        /// </summary>
        private static void SetParam(StockPriceHarvestFilter filter, Guid currentFarmId, HashSet<Guid> harvestIds, Movements movements, DataAccessCommand cmd)
        {
            cmd.ClearParams();
            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
            cmd.SetParam("@FarmId", currentFarmId);
            cmd.SetParam("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId);

            // In used-only mode, the harvest list comes from this farm's movements rather than
            // from the resolved ids, so each farm queries only its own harvests.
            if (filter.StockPriceHarvestFilterSettings.IsOnlyHarvestUsed)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", movements.Harvests().Select(harvest => harvest.Id)));
            }
            else
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
            }
        }

        /// <summary>
        /// Only the id and price come from the row; names, units and species are taken from the
        /// cached farm and harvest.
        /// </summary>
        private StockPriceHarvest Read(Guid farmId, Guid harvestYearId, DataAccessReaderResult reader)
        {
            StockPriceHarvest read = new StockPriceHarvest();
            read.HarvestId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestId");
            read.FarmId = farmId;

            Farm currentFarm = _farms.Get(farmId);
            Harvest currentHarvest = _harvests.Get(read.HarvestId);

            read.FarmName = currentFarm.Name;
            read.HarvestName = currentHarvest.Name;
            read.UnitHarvest = currentHarvest.Unit.Symbol;

            read.HarvestYearId = harvestYearId;
            read.VegetalProductId = currentHarvest.VegetalProductId;

            // Null when the left join found no price row.
            read.Price = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Price");
            read.UnitId = currentHarvest.Unit.Id;
            read.Conversion = currentHarvest.Unit.Conversion;
            read.BotanicalSpeciesName = currentHarvest.BotanicalSpeciesName;
            return read;
        }
    }
}
