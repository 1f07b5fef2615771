/*
 * Synchronizes effluent stock synthesis rows through the generic sync base class, which works on
 * the PV.EffluentStockSynthesis table keyed by Id. The static helpers supply SQL that joins each
 * row to its farm and filters by the farm group for each SyncVersion. The overrides load, add,
 * update and delete entities through the static EffluentStockSynthesisDalService. Each write
 * override returns a single BusinessResult for the whole list.
 */
namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Fertilizing.EffluentStock;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;

    public class SyncEffluentStockSynthesisService : SyncPCServiceBase<EffluentStockSynthesis, List<EffluentStockSynthesis>, EffluentStockSynthesisFilter>, ISyncEffluentStockSynthesisService
    {
        protected override string TableName
        {
            get
            {
                return "PV.EffluentStockSynthesis";
            }
        }

        protected override string TableKey
        {
            get
            {
                return "Id";
            }
        }

        /// <summary>
        /// The join matches both FarmId and DomainId, so a synthesis row joins only to the farm in
        /// its own domain. That lets the PV.Farm filter queries apply to it.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            return "   INNER JOIN PV.Farm ON (PV.EffluentStockSynthesis.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.EffluentStockSynthesis.DomainId)";
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The false argument is passed through unchanged; the filters are built against the
            // PV.Farm alias that the join introduces.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }

        protected override BusinessResult AddEntities(List<EffluentStockSynthesis> addedEntities, EffluentStockSynthesisFilter filter)
        {
            BusinessResult result = new BusinessResult();

            // Every entity is added with the same result object, so the returned result covers the
            // whole list; an empty list returns a new, unchanged result.
            foreach (EffluentStockSynthesis effluentStockSynthesis in addedEntities)
            {
                EffluentStockSynthesisDalService.Add(effluentStockSynthesis, result);
            }

            return result;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, EffluentStockSynthesisFilter filter)
        {
            BusinessResult result = new BusinessResult();

            // ToList passes the DAL a new list holding the same ids.
            EffluentStockSynthesisDalService.Delete(deletedEntityIds.ToList(), result);

            return result;
        }

        protected override BusinessResult<List<EffluentStockSynthesis>> LoadEntities(EffluentStockSynthesisFilter filter)
        {
            return EffluentStockSynthesisDalService.SyncLoad(filter);
        }

        protected override BusinessResult UpdateEntities(List<EffluentStockSynthesis> updatedEntities, EffluentStockSynthesisFilter filter)
        {
            BusinessResult result = new BusinessResult();

            // Updates share one result object, as in AddEntities.
            foreach (EffluentStockSynthesis effluentStockSynthesis in updatedEntities)
            {
                EffluentStockSynthesisDalService.Update(effluentStockSynthesis, result);
            }

            return result;
        }
    }
}
