/*
 * Reads and applies role synchronisation for PV.UserRole. LoadData asks RoleDalService for added,
 * updated and deleted roles in turn, setting SyncAction on the shared
 * SyncSqlQueryService.CurrentSyncContext before each call and copying the matching Last...EntityId
 * marker back. UpdateData applies incoming changes in a fixed order: deletions, then moving adds
 * whose ids already exist into the update set, then updates, then adds. Each step reports into its
 * own BusinessResult merged into the returned one, and any violation stops the later steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// The sync role service.
    /// </summary>
    public class SyncRoleService : SyncServiceBase, ISyncRoleService
    {
        #region Methods

        #region SyncService
        /// <summary>
        /// Loads sync data.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>The sync context.</returns>
        [DebuggerNonUserCode]
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            RoleCollection deletedRoles = null;

            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new Lanlavik.Data.BusinessResult();

            var filter = new RoleFilter();
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.IdsOnly;

            // RoleDalService receives no sync context argument, so this shared context and its
            // SyncAction are what tell the three identical LoadRoles calls below apart.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            #region new
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            addedEntities = RoleDalService.LoadRoles(true, filter, businessResult);
            // The marker is read from the shared context after LoadRoles returns, so syncContext
            // carries the value as it stands after that load.
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
            #endregion new

            // Mise à jour des entités, uniquement si il n'y pas d'erreur de chargement des ajouts.
            if (!businessResult.HasViolations())
            {
                // Reached only when the add load raised no violation; otherwise updatedEntities
                // and deletedEntityIds stay null.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = RoleDalService.LoadRoles(true, filter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            // Suppression des entités, uniquement si il n'y pas d'erreur de chargement des ajouts et mises à jour.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;

                deletedRoles = RoleDalService.LoadRoles(true, filter, businessResult);
                // Select is deferred: ids are projected from deletedRoles only when the caller
                // enumerates deletedEntityIds.
                deletedEntityIds = deletedRoles.Select(role => role.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            // The same syncContext instance is returned, holding whichever markers the stages that
            // ran have set.
            return syncContext;
        }

        /// <summary>
        /// Updates sync data and returns id switches.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="switchedEntityIds">The switched entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new Lanlavik.Data.BusinessResult();
            var updateDataResult = new UpdateDataResult();

            BusinessResult localBusinessResult;

            // Cast throws InvalidCastException on enumeration if an item is not a Role or Guid;
            // the two role collections are mutable because the add filter below moves items
            // between them.
            var rolesToAdd = new RoleCollection(addedEntities.Cast<Role>());
            var rolesToUpdate = new RoleCollection(updatedEntities.Cast<Role>());
            // rolesIdsToDelete is a lazy Cast, enumerated once by Any and again when the List is
            // built.
            var rolesIdsToDelete = deletedEntityIds.Cast<System.Guid>();

            var filter = new RoleFilter() {FilterInfoLevels = BusinessFilter.FilterInfoLevels.IdsOnly };
            
            var commonRuleService = new CommonRuleService();

            //use this context variable for sql queries
            SyncSqlQueryService.CurrentSyncContext = syncContext;
         
            // Deletion runs first and whenever ids are given, so an id both deleted and added in
            // one batch is no longer found by GetExistingIds and is inserted afresh.
            if (rolesIdsToDelete.Any())
            {
                localBusinessResult = new Lanlavik.Data.BusinessResult();

                // Suppression
                RoleDalService.DeleteRoles(new System.Collections.Generic.List<System.Guid>(rolesIdsToDelete), filter, localBusinessResult);

                businessResult.Merge(localBusinessResult);
            }

            // Filtrage des ajouts d'identifiants déjà existants.
            if (!businessResult.HasViolations() && rolesToAdd.Any())
            {
                localBusinessResult = new Lanlavik.Data.BusinessResult();

                // Looks up which incoming ids already exist in the Id column of PV.UserRole.
                // Example: adds A and B with A already stored, so A moves to rolesToUpdate and
                // only B stays to be added.
                var existingRoleIds = commonRuleService.GetExistingIds(new System.Collections.Generic.List<System.Guid>(rolesToAdd.Select(role => role.Id)), "PV.UserRole", "Id", null, localBusinessResult);

                businessResult.Merge(localBusinessResult);
                
                // A null or empty lookup result leaves both sets unchanged.
                if (existingRoleIds != null && existingRoleIds.Any())
                {
                    // AddRange must come before RemoveAll, which drops the same roles from
                    // rolesToAdd.
                    rolesToUpdate.AddRange(rolesToAdd.Where(role => existingRoleIds.Contains(role.Id)));
                    rolesToAdd.RemoveAll(role => existingRoleIds.Contains(role.Id));
                }
            }

            // Updates run before adds and only while no earlier step, including the existing-id
            // lookup, reported a violation.
            if (!businessResult.HasViolations() && rolesToUpdate.Any())
            {
                localBusinessResult = new Lanlavik.Data.BusinessResult();
                
                RoleDalService.UpdateRoles(new RoleCollection(rolesToUpdate), filter, localBusinessResult);

                businessResult.Merge(localBusinessResult);
            }

            // Adds run last and hold only ids not found in the table.
            if (!businessResult.HasViolations() && rolesToAdd.Any())
            {
                localBusinessResult = new Lanlavik.Data.BusinessResult();

                RoleDalService.AddRoles(new RoleCollection(rolesToAdd), filter, localBusinessResult);

                businessResult.Merge(localBusinessResult);
            }

           

            return updateDataResult;
        }
        #endregion
        #endregion Methods

       
    }
}
