/*
 * Reads supply prices from PV.SupplyPrice, calling VelreTo.ComputeSupplyPrices for a farm and
 * harvest year before reading that farm and year's rows. One Load takes an explicit set of
 * farm-year pairs, each with its own supply set, and runs a separate read and session per pair.
 * The other Load takes three independent sets, computes every farm-year combination, then reads
 * all rows in one query. Both fill a SupplyPrices container keyed by farm, year and supply. Each
 * completes a session only while the shared BusinessResult reports success.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;


namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class SupplyPriceLoader
    {
        private readonly ConnectBase _connect;
        private readonly BusinessResult _businessResult;

        public SupplyPriceLoader(BusinessResult businessResult, ConnectBase connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>
        /// Each pair is computed and then read before the next pair starts, so each read follows
        /// its own compute call. An empty dictionary returns an empty container without touching
        /// the database.
        /// </summary>
        internal SupplyPrices Load(Dictionary<FarmYear, HashSet<Guid>> loadParams)
        {
            SupplyPrices container = new SupplyPrices();
            Lanlavik.PV.Engine.Economic.VelreTo engine = new VelreTo();
            foreach (KeyValuePair<FarmYear, HashSet<Guid>> item in loadParams)
            {
                engine.ComputeSupplyPrices(item.Value, item.Key.FarmId, item.Key.HarvestYearId, _connect, _businessResult);
                ReadPrice(container, item.Value, item.Key.FarmId, item.Key.HarvestYearId);
            }
            return container;
            
        }

        /// <summary>
        /// Reads prices for one farm and harvest year only, opening a fresh session per call. A row
        /// for the same farm, year and supply as an earlier one replaces it in the container.
        /// </summary>
        private void ReadPrice(SupplyPrices container, HashSet<Guid> supplyIds, Guid farmId, Guid harvestYearId)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                string sqlCommand = @"SELECT 
    PV.SupplyPrice.SupplyId, 
    PV.SupplyPrice.Price, 
    PV.SupplyPrice.WeightedAveragePrice,
    PV.SupplyPrice.HarvestYearId,
    PV.SupplyPrice.FarmId
FROM PV.SupplyPrice
WHERE PV.SupplyPrice.SupplyId IN (SELECT Id FROM @SupplyIds)
    AND PV.SupplyPrice.HarvestYearId = @HarvestYearId
    AND PV.SupplyPrice.FarmId = @FarmId
    AND PV.SupplyPrice.DomainId = @DomainId";
                using (var command = session.CreateSqlCommand(sqlCommand))
                {

                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@HarvestYearId", harvestYearId);
                    command.SetParam("@FarmId", farmId);
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SupplyPrice element = new SupplyPrice();
                            // ComputedPrice comes from the WeightedAveragePrice column, while
                            // Price keeps the Price column.
                            element.ComputedPrice = reader.GetValue("WeightedAveragePrice", 0m);
                            element.Price = reader.GetValue("Price", 0m);
                            element.SupplyId = reader.GetGuidValue("SupplyId");
                            element.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                            element.FarmId = reader.GetGuidValue("FarmId");
                            container.Add(element);
                        }                        
                    }
                }
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
        /// <summary>
        /// Returns an empty container, without computing or querying, when supplyIds is null or
        /// empty. The farmIds and harvestYearIds sets are enumerated directly, so they must not be
        /// null.
        /// </summary>
        public SupplyPrices Load(HashSet<Guid> supplyIds, HashSet<Guid> farmIds, HashSet<Guid> harvestYearIds)
        {
            SupplyPrices container = new SupplyPrices();
            if (supplyIds == null || supplyIds.IsEmpty())
            {
                return container;
            }
            VelreTo engine = new VelreTo();
            // Computes for the full cross product: 2 farms and 3 harvest years give 6
            // ComputeSupplyPrices calls. Each call gets the whole supply set, and all of them run
            // before the single read below.
            foreach (Guid farmId in farmIds)
            {
                foreach (Guid harvestYearId in harvestYearIds)
                {
                    engine.ComputeSupplyPrices(supplyIds, farmId, harvestYearId, _connect, _businessResult);
                }
            }
            // The compute calls above are not made through this session; the read opens its own.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                string sqlCommand = @"SELECT 
    PV.SupplyPrice.SupplyId, 
    PV.SupplyPrice.Price, 
    PV.SupplyPrice.WeightedAveragePrice,
    PV.SupplyPrice.HarvestYearId,
    PV.SupplyPrice.FarmId
FROM PV.SupplyPrice
WHERE PV.SupplyPrice.SupplyId IN (SELECT Id FROM @SupplyIds)
    AND PV.SupplyPrice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
    AND PV.SupplyPrice.FarmId IN (SELECT Id FROM @FarmIds)
    AND PV.SupplyPrice.DomainId = @DomainId";
                using (var command = session.CreateSqlCommand(sqlCommand))
                {

                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SupplyPrice element = new SupplyPrice();
                            element.ComputedPrice = reader.GetValue("WeightedAveragePrice", 0m);
                            element.Price = reader.GetValue("Price", 0m);
                            element.SupplyId = reader.GetGuidValue("SupplyId");
                            element.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                            element.FarmId = reader.GetGuidValue("FarmId");
                            container.Add(element);
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return container;
        }

        /// <summary>
        /// Value key for the per-pair Load. Two FarmYear values with the same farm and harvest year
        /// ids are equal and hash alike, so they collapse into one dictionary entry.
        /// </summary>
        public struct FarmYear
        {
            private readonly Guid _farmId;
            private readonly Guid _harvestYearId;

            public Guid FarmId
            {
                get
                {
                    return _farmId;
                }
            }

            public Guid HarvestYearId
            {
                get
                {
                    return _harvestYearId;
                }
            }

            public FarmYear(Guid farmId, Guid harvestYearId)
            {
                _farmId = farmId;
                _harvestYearId = harvestYearId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(_farmId, _harvestYearId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is FarmYear && _farmId.Equals(((FarmYear)obj)._farmId) && _harvestYearId.Equals(((FarmYear)obj)._harvestYearId);
            }
        }
    }
}
