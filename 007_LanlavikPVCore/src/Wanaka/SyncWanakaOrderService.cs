/*
 * Adapts localised orders to the SyncPCServiceBase synchronisation. Its four overrides delegate to
 * WanakaOrderDalService like the offer sync, but the load forces no data kind. The two static
 * methods supply SQL fragments for the CT query: a join to PV.Farm and, per sync version, farm
 * group filter clauses built for that joined table, so the filter only works together with the
 * join.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Sync;
using System.Linq.Expressions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Wanaka
{
    [HandlersSyncTable(
    InsertHandler = typeof(Handler),
    UpdateHandler = typeof(Handler),
    DeleteHandler = typeof(Handler)
    )]
    [NeedsInitialization()]
    public class SyncWanakaOrderService : SyncPCServiceBase<WanakaOrder, List<WanakaOrder>, WanakaOrderFilter>, ISyncWanakaOrderService
    {
        /// <summary>En plus de la jointure avec le CT (réalisée par défaut), on ajoute la jointure avec la table Farm. </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Joins on both FarmId and DomainId, so an order whose farm row is missing or lies in
            // another domain drops out; the padding spaces keep the fragment apart from the
            // surrounding SQL text.
            return "   INNER JOIN PV.Farm ON (PV.WanakaOrder.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.WanakaOrder.DomainId) ";
        }

        /// <summary>En plus de la clause default déjà passée par le framework,
        /// on ajoute la contrainte de filtre avec les politiques d'exploitation</summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The clauses are built for the PV.Farm table, which is present in the query only
            // through the join added above.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }

        protected override BusinessResult<List<WanakaOrder>> LoadEntities(WanakaOrderFilter filter)
        {
            return WanakaOrderDalService.LoadWanakaOrders(filter);
        }

        protected override BusinessResult UpdateEntities(List<WanakaOrder> updatedEntities, WanakaOrderFilter filter)
        {
            BusinessResult businessResult = new();

            foreach (var entity in updatedEntities)
            {
                businessResult.Merge(WanakaOrderDalService.UpdateOrder(entity));
            }
            return businessResult;
        }

        protected override BusinessResult AddEntities(List<WanakaOrder> addedEntities, WanakaOrderFilter filter)
        {
            BusinessResult businessResult = new();
            foreach (var entity in addedEntities)
            {
                businessResult.Merge(WanakaOrderDalService.AddOrder(entity));
            }
            return businessResult;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, WanakaOrderFilter filter)
        {
            // One batch call for all the ids; the filter is not used here.
            return WanakaOrderDalService.DeleteOrders(deletedEntityIds);
        }
    }
}
