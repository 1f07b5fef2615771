/*
 * Loads operation prices for given operations, harvest years and farm groups from the current
 * domain, and indexes them by those three ids. Load passes each id set as a table parameter to a
 * single query. It reads every row into an OperationPrice, resolving its economic item through the
 * shared hierarchy, and adds it to an OperationPrices collection. That collection holds at most
 * one price per combination of farm group, harvest year and operation. Its Get returns null for a
 * combination with no price.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class OperationPriceLoader
    {
        private readonly Lanlavik.Progiciel.Data.Connect _connect;
        private readonly BusinessResult _businessResult;
        private readonly EconomicItemHierarchy _economicItemHierarchy;

        public OperationPriceLoader(BusinessResult businessResult, Lanlavik.Progiciel.Data.Connect connect, EconomicItemHierarchy hierarchy)
        {
            this._businessResult = businessResult;
            this._connect = connect;
            this._economicItemHierarchy = hierarchy;
        }

        /// <summary>
        /// Only operationIds is checked: a null or empty set returns an empty collection without
        /// opening a session. A price row is read only when its farm group, harvest year and
        /// operation are each among the requested ids, because the query ANDs all three table
        /// filters.
        /// </summary>
        public OperationPrices Load(HashSet<Guid> operationIds, HashSet<Guid> harvestYearIds, HashSet<Guid> farmGroupIds)
        {
            var results = new OperationPrices();

            if (operationIds == null || operationIds.IsEmpty())
            {
                return results;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(this._connect, this._businessResult))
            {
                // A single literal with embedded line breaks; besides the three id filters,
                // DomainId restricts rows to the current domain.
                var sql = " SELECT PV.OperationPrice.OperationId,\r\n    PV.OperationPrice.SurfacePrice,\r\n    PV.OperationPrice.HourlyPrice,\r\n    PV.OperationPrice.HarvestYearId,\r\n    PV.OperationPrice.FarmGroupId,\r\n    PV.OperationPrice.PieceWorkPayement,\r\n    PV.OperationPrice.PieceWorkPrice,\r\n    PV.OperationPrice.EconomicItemId\r\nFROM PV.OperationPrice \r\nWHERE PV.OperationPrice.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)\r\n    AND PV.OperationPrice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)\r\n    AND PV.OperationPrice.OperationId IN (SELECT Id FROM @OperationIds)\r\n    AND PV.OperationPrice.DomainId = @DomainId;";
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operationIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            OperationPrice op = new OperationPrice();
                            op.OperationId = reader.GetGuidValue("OperationId");
                            op.EconomicItem = this._economicItemHierarchy.Get(reader.GetGuidValue("EconomicItemId"));
                            // The price columns are read with zero, and the piece-work flag with
                            // false, as the supplied defaults.
                            op.SurfacePrice = reader.GetValue<decimal>("SurfacePrice", decimal.Zero);
                            op.HourlyPrice = reader.GetValue<decimal>("HourlyPrice", decimal.Zero);
                            op.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                            op.FarmGroupId = reader.GetGuidValue("FarmGroupId");
                            op.PieceWorkPayement = reader.GetValue<bool>("PieceWorkPayement", false);
                            op.PieceWorkPrice = reader.GetValue<decimal>("PieceWorkPrice", decimal.Zero);

                            // If two rows share farm group, harvest year and operation, the row
                            // read later is the one kept.
                            results.Add(op);
                        }
                    }
                }
                if (this._businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return results;
        }
    }

    internal class OperationPrices
    {
        private readonly Dictionary<FarmGroupHarvestYearOperationKey, OperationPrice> _indexFarmGroupHarvestYearOperation;

        public OperationPrices()
        {
            this._indexFarmGroupHarvestYearOperation = new Dictionary<FarmGroupHarvestYearOperationKey, OperationPrice>();
        }

        /// <summary>
        /// Uses the indexer rather than Dictionary.Add, so a repeated key overwrites the stored
        /// price instead of throwing an ArgumentException.
        /// </summary>
        internal void Add(OperationPrice toAdd)
        {
            FarmGroupHarvestYearOperationKey key = new FarmGroupHarvestYearOperationKey(toAdd.FarmGroupId, toAdd.HarvestYearId, toAdd.OperationId);

            this._indexFarmGroupHarvestYearOperation[key] = toAdd;
        }

        /// <summary>
        /// Arguments arrive as operation, harvest year, farm group and are reordered into the key's
        /// farm group, harvest year, operation order. Since all three are Guids, passing them in
        /// the wrong order compiles and simply finds nothing.
        /// </summary>
        public OperationPrice Get(Guid operationId, Guid harvestYearId, Guid farmGroupId)
        {
            OperationPrice result;
            FarmGroupHarvestYearOperationKey key = new FarmGroupHarvestYearOperationKey(farmGroupId, harvestYearId, operationId);

            this._indexFarmGroupHarvestYearOperation.TryGetValue(key, out result);

            return result;
        }

        /// <summary>
        /// Equals compares all three ids and the hash is taken from a tuple of them, so a key built
        /// in Get matches one built in Add for the same ids.
        /// </summary>
        private struct FarmGroupHarvestYearOperationKey
        {
            private readonly Guid _farmGroupId;
            private readonly Guid _harvestYearId;
            private readonly Guid _operationId;

            public FarmGroupHarvestYearOperationKey(Guid farmGroupId, Guid harvestYearId, Guid operationId)
            {
                this._farmGroupId = farmGroupId;
                this._harvestYearId = harvestYearId;
                this._operationId = operationId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(this._farmGroupId, this._harvestYearId, this._operationId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is FarmGroupHarvestYearOperationKey &&
                    this._farmGroupId.Equals(((FarmGroupHarvestYearOperationKey)obj)._farmGroupId) &&
                    this._harvestYearId.Equals(((FarmGroupHarvestYearOperationKey)obj)._harvestYearId) &&
                    this._operationId.Equals(((FarmGroupHarvestYearOperationKey)obj)._operationId);
            }
        }
    }

    internal class OperationPrice
    {
        public Guid FarmGroupId { get; set; }
        public Guid HarvestYearId { get; set; }
        public Guid OperationId { get; set; }
        public EconomicItem EconomicItem { get; set; }
        public decimal SurfacePrice { get; set; }
        public decimal HourlyPrice { get; set; }
        /// <summary>
        /// The piece-work fields can only be assigned from inside this assembly, as the loader does
        /// when reading rows.
        /// </summary>
        public bool PieceWorkPayement { get; internal set; }
        public decimal PieceWorkPrice { get; internal set; }
    }
}
