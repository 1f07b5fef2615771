/*
 * Loads harvest movements that match a filter and works out how much of each one has not yet been
 * invoiced. Load first runs the movement query, built by HarvestMovementQueryBuilder with criteria
 * from SetFilter, and then a second query that sums invoice lines per movement id and subtracts
 * the sum from the initial quantity. When ExtendToAllSameFarms is set, an earlier distinct query
 * collects (harvest year, farm) pairs for the filter, and the movement query is then limited to
 * those pairs instead. Every query opens its own DataAccessSession on Connect and reports into Br,
 * so both properties must be set before Load is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using System.Linq;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Action
{
    using PV = global::Lanlavik.PV.Core.Action.PVSchema;

    public class LookupHarvestMovementDalLoader
    {
        #region properties

        /// <summary>
        /// Business result shared by every session; its IsSuccess decides whether the movement and
        /// invoice sessions are completed.
        /// </summary>
        public BusinessResult Br { get; set; }

        public ConnectBase Connect { get; set; }

        #endregion

        #region public methods
        /// <summary>
        /// Returns each movement with RemainingQuantity set to InitialQuantity minus its invoiced
        /// total, e.g. initial 100 with invoice lines of 30 and 20 gives 100 - 50 = 50.
        /// </summary>
        public List<LookupHarvestMovement> Load(LookupHarvestMovementFilter filter)
        {
            var harvestMovements = LoadHarvestMovements(filter);
            // Keyed by movement id; the ISNULL in the invoice query makes an id with no invoice
            // lines map to 0 rather than be left out.
            Dictionary<Guid, decimal> invoicedQuantities = GetInvoicedQuantities(harvestMovements.Select(item => item.Id)).ToDictionary(item => item.Item1, item => item.Item2);

            foreach (var harvestMovement in harvestMovements)
            {
                // A movement missing from the dictionary keeps the RemainingQuantity that
                // LoadHarvestMovements copied from InitialQuantity.
                if (invoicedQuantities.TryGetValue(harvestMovement.Id, out var invoicedQuantity))
                {
                    harvestMovement.RemainingQuantity = harvestMovement.InitialQuantity - invoicedQuantity;
                }
            }

            return harvestMovements;
        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// Clears every criterion to its "no filter" value (null list or Guid.Empty), then sets
        /// only what the filter supplies, each single value wrapped in a one-element list; a null
        /// filter returns before ActionStatusId is set.
        /// </summary>
        private static void SetFilter(HarvestMovementQueryBuilder qb, LookupHarvestMovementFilter filter)
        {
            qb.Ids = null;
            qb.ThirdIds = null;
            qb.FarmIds = null;
            qb.HarvestYearId = Guid.Empty;
            qb.HarvestIds = null;
            qb.BotanicalSpeciesIds = null;
            qb.Destinations = null;

            if (filter == null)
                return;

            if (filter.IdsToLoad != null)
            {
                qb.Ids = filter.IdsToLoad.ToList();
            }

            if (filter.ThirdId.HasValue)
            {
                qb.ThirdIds = new List<Guid> { filter.ThirdId.Value };
            }

            // Guid.Empty, HarvestDestinationKind.None and a species id of 0 all mean "do not
            // filter on this field".
            if (filter.HarvestId != Guid.Empty)
            {
                qb.HarvestIds = new List<Guid> { filter.HarvestId };
            }

            if (filter.FarmIds != null)
            {
                qb.FarmIds = filter.FarmIds;
            }

            if (filter.HarvestDestinationKind != HarvestDestinationKind.None)
            {
                qb.Destinations = new List<HarvestDestinationKind> { filter.HarvestDestinationKind };
            }

            qb.ActionStatusId = 1; //les harvestMovements sont toujours dans des actions cloturées

            if (filter.HarvestYearId != Guid.Empty)
            {
                qb.HarvestYearId = filter.HarvestYearId;
            }

            if (filter.BotanicalSpeciesId != 0)
            {
                qb.BotanicalSpeciesIds = new List<int> { filter.BotanicalSpeciesId };
            }
        }

        private List<LookupHarvestMovement> LoadHarvestMovements(LookupHarvestMovementFilter filter)
        {
            var harvestMovements = new List<LookupHarvestMovement>();

            var qb = new HarvestMovementQueryBuilder();
            // The movement Id is aliased explicitly and the names are aliased, because the reader
            // below looks every column up by name and these aliases must match those names.
            qb.Fields.Add(
                "PV.ActionSupport_HarvestMovement.Id AS Id",
                PV.ActionSupportHarvestMovement.Fields.Code,
                PV.ActionSupportHarvestMovement.Fields.ThirdId,
                PV.ActionSupportHarvestMovement.Fields.Quantity,                
                PV.ActionSupportHarvestMovement.Fields.HarvestId,
                PV.Harvest.Fields.Name + " AS " + PV.Harvest.FieldNames.HarvestName,
                PV.Harvest.Fields.BotanicalSpeciesId,
                PV.ActionSupportHarvest.Fields.UnitId,
                PV.ActionSupportHarvest.Fields.SupportId,
                PV.Plot.Fields.Name + " AS " + PV.Plot.FieldNames.PlotName,
                PV.Action.Fields.EndingDate,
                PV.Action.Fields.HarvestYearId,
                PV.Plot.Fields.FarmId);

            SetFilter(qb, filter);
            // The pairs must be read while farm, year and id criteria are still in place; clearing
            // them afterwards widens the result to every movement of those farm-year pairs that
            // still meets the remaining criteria, e.g. one id on farm F in year Y returns all
            // matching movements of F in Y.
            if (filter.ExtendToAllSameFarms)
            {
                qb.HarvestYearFarmIds = GetHarvestYearFarmIds(filter);
                qb.FarmIds = null;
                qb.HarvestYearId = Guid.Empty;
                qb.Ids = null;
            }
            // Build runs only after every criterion is final, because Query and CopyParams read
            // its output.
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(Connect, Br))
            {
                using (var dac = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dac.Parameters);
                    using (DataAccessReaderResult rdr = dac.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var harvestMovement = new LookupHarvestMovement();
                            harvestMovement.Id = rdr.GetValue<Guid>("Id");
                            harvestMovement.HarvestId = SqlQueryService.GetGuidFromDataReader(rdr, "HarvestId");
                            harvestMovement.ThirdId = SqlQueryService.GetNullableGuidFromDataReader(rdr, "ThirdId");
                            harvestMovement.Code = SqlQueryService.GetStringFromDataReader(rdr, "Code");
                            harvestMovement.InitialQuantity = SqlQueryService.GetDecimalFromDataReader(rdr, "Quantity");
                            // Starts equal to the initial quantity; Load lowers it once invoiced
                            // totals are known.
                            harvestMovement.RemainingQuantity = harvestMovement.InitialQuantity;
                            harvestMovement.BotanicalSpeciesId = SqlQueryService.GetInt32FromDataReader(rdr, "BotanicalSpeciesId");
                            harvestMovement.HarvestName = SqlQueryService.GetStringFromDataReader(rdr,"HarvestName");
                            harvestMovement.DeliveryDate = SqlQueryService.GetDateFromDataReader(rdr, "EndingDate");
                            harvestMovement.PlotName = SqlQueryService.GetStringFromDataReader(rdr,"PlotName");
                            harvestMovement.UnitId = SqlQueryService.GetGuidFromDataReader(rdr,"UnitId");
                            harvestMovement.HarvestYearId = SqlQueryService.GetGuidFromDataReader(rdr, "HarvestYearId");
                            harvestMovement.FarmId = SqlQueryService.GetGuidFromDataReader(rdr, "FarmId");
                            harvestMovements.Add(harvestMovement);
                        }
                    }

                    // The session is completed only when Br reports success, so a failure recorded
                    // during the read leaves it uncompleted.
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return harvestMovements;
        }

        /// <summary>
        /// Returns the distinct (harvest year, farm) pairs for the unwidened filter; Fields.Set
        /// makes HarvestYearId column 0 and FarmId column 1, which is the order read by position
        /// below.
        /// </summary>
        private List<Tuple<Guid, Guid>> GetHarvestYearFarmIds(LookupHarvestMovementFilter filter)
        {
            var harvestYearFarmIds = new List<Tuple<Guid, Guid>>();

            var qb = new HarvestMovementQueryBuilder();
            qb.Fields.Set(
                PV.Action.Fields.HarvestYearId,
                PV.Plot.Fields.FarmId);

            SetFilter(qb, filter);

            qb.Distinct = true;

            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(Connect, Br))
            {
                using (var dac = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(dac.Parameters);
                    using (DataAccessReaderResult rdr = dac.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            harvestYearFarmIds.Add(Tuple.Create(rdr.GetGuid(0), rdr.GetGuid(1)));
                        }
                    }


                    session.Complete();
                }
            }

            return harvestYearFarmIds;
        }

        /// <summary>
        /// Returns one row per given id with the sum of its invoice line quantities in the current
        /// domain, or 0 when there are none; an empty id list yields an empty list.
        /// </summary>
        public List<Tuple<Guid, decimal>> GetInvoicedQuantities(IEnumerable<Guid> harvestMovementIds)
        {
            var quantities = new List<Tuple<Guid, decimal>>();

            string query = @"
SELECT
    Ids.Id,
    ISNULL((SELECT SUM(Quantity) FROM PV.HarvestInvoiceLine WHERE DomainId = @DomainId AND HarvestMovementId = Ids.Id), 0) AS Quantity
FROM @Ids Ids
";

            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(Connect, Br))
            {
                using (var dac = session.CreateSqlCommand(query))
                {
                    // Limits the invoice lines to the current domain.
                    dac.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    dac.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", harvestMovementIds));

                    using (DataAccessReaderResult rdr = dac.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            Guid id = rdr.GetGuidValue("Id");
                            decimal quantity = rdr.GetValue<decimal>("Quantity");

                            quantities.Add(Tuple.Create(id, quantity));
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return quantities;
        }

        #endregion private methods
    }
}
