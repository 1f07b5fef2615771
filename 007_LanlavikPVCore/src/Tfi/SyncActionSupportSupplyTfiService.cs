using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Tfi;
using Lanlavik.PV.Sync;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Tfi
{
    /// <summary>
    /// Service responsible to manage Action's Support Supply 
    /// associated with a phyto which are used as PhytoFilter in TFI Computation
    /// </summary>
    public class SyncActionSupportSupplyTfiService : SyncPCServiceBase<ActionSupportSupplyTfi, List<ActionSupportSupplyTfi>, TfiKey, SyncFilter, ActionSupportSupplyTfiFilter>, ISyncActionSupportSupplyTfiService
    {
        /// <summary>
        /// Create Actions in DB
        /// </summary>
        /// <param name="addedEntities">Some Actions' Support Supplies</param>
        /// <param name="filter">The filter</param>
        /// <returns>Business result</returns>
        protected override BusinessResult AddEntities(List<ActionSupportSupplyTfi> addedEntities, ActionSupportSupplyTfiFilter filter)
        {
            // Adding and updating both go through the same merge, so a row already on the target
            // site is updated rather than duplicated.
            return TfiDal.MergeActionSupportSupplyTfi(addedEntities);
        }

        /// <summary>
        /// Delete Actions in DB
        /// </summary>
        /// <param name="deletedEntityIds">Some Actions' Support Supplies identifier</param>
        /// <param name="filter">The filter</param>
        /// <returns>Business result</returns>
        protected override BusinessResult DeleteEntities(List<TfiKey> deletedEntityIds, ActionSupportSupplyTfiFilter filter)
        {
            // Deletes by composite key; the filter is not used.
            return TfiDal.DeleteSyncActionSupportSupplyTfis(deletedEntityIds);
        }

        /// <summary>
        /// Load Actions in DB
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <returns>Business result with the list of Actions</returns>
        protected override BusinessResult<List<ActionSupportSupplyTfi>> LoadEntities(ActionSupportSupplyTfiFilter filter)
        {
            // The filter decides which rows are loaded for this synchronisation run.
            return TfiDal.LoadActionSupportSupplyTfi(filter);
        }

        /// <summary>
        /// Update Actions in DB
        /// </summary>
        /// <param name="updatedEntities">Some Actions' Support Supplies</param>
        /// <param name="filter">The filter</param>
        /// <returns>Business result</returns>
        protected override BusinessResult UpdateEntities(List<ActionSupportSupplyTfi> updatedEntities, ActionSupportSupplyTfiFilter filter)
        {
            // Same merge as on add, so an update for a row the target lacks inserts it.
            return TfiDal.MergeActionSupportSupplyTfi(updatedEntities);
        }

        /// <summary>
        /// Update some ids on added Actions' Support Supplies based on some existing ids in the same domain
        /// </summary>
        /// <param name="entities">Some Actions' Support Supplies</param>
        /// <param name="br">The business result to get success/error codes from the update</param>
        /// <returns>The list of ids for which some Actions' Support Supplies were updated</returns>
        protected override List<TfiKey> GetExistingIds(List<ActionSupportSupplyTfi> entities, BusinessResult br)
        {
            // no routable did in this service
            return new List<TfiKey>();
        }

        /// <summary>
        /// Update some ids on Actions' Support Supplies based on some non existing ids in both domains
        /// </summary>
        /// <param name="entities">Some Actions' Support Supplies</param>
        /// <param name="br">The business result to get success/error codes from the update</param>
        /// <returns>The list of ids for which some Actions' Support Supplies were updated</returns>
        protected override List<TfiKey> GetUnexistingIds(List<ActionSupportSupplyTfi> entities, BusinessResult br)
        {
            //no routable did in this service
            return new List<TfiKey>();
        }

        /// <summary>
        /// Gets the Action id to log
        /// </summary>
        /// <param name="entity">Tfi</param>
        /// <returns>Action's Support Supply identifier</returns>
        protected override TfiKey GetEntityId(ActionSupportSupplyTfi entity)
        {
            // The log id is the full composite key: action, supply and support together identify
            // one frequency-index row.
            return new TfiKey{
                ActionId = entity.ActionId,
                SupplyId =  entity.SupplyId,
                SupportId = entity.SupportId,
            };
        }


        /// <summary>
        /// Add the required table(s) to join to select the data to synchronize (used to filter by date)
        /// </summary>
        /// <param name="syncContext">The sync context</param>
        /// <returns>The sql query to add tables to join (the writer of the sql query must manage as she need to have all needed join in the correct order</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // The frequency-index rows are joined to their action on both id and domain, so date
            // filtering and farm filtering use the action's columns.
            return " INNER JOIN PV.Action ON (PV.ActionSupportSupplyTfi.ActionId = PV.Action.Id AND PV.ActionSupportSupplyTfi.DomainId = PV.Action.DomainId) ";
        }

        /// <summary>
        /// Return the queries to filter the select data to synchronize by version
        /// </summary>
        /// <param name="syncContext">The sync context</param>
        /// <returns>The list of sql queries specific to each plot version plus one default one (use -1 for the default version index)</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            //pour le filtrage par Ferme : le tfi est liée à un Action donc il doit suivre l'action
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Action", true);
        }
    }
}
