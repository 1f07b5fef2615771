/*
 * Builds an initial-sync answer for supply categories. It loads every category that matches the
 * sync parameters at InfoLevel2 and reports them as added, with no updates or deletions. Before
 * the DAL call, the context is registered on SyncSqlQueryService and switched to SyncInit. The
 * returned context has its last added, updated and deleted entity ids set to null.
 */
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// SyncServices for SupplyCategory
    /// </summary>
    public class SyncSupplyCategoryService : SyncServiceBase, ISyncSupplyCategoryService
    {
        #region Public methods

        /// <inheritdoc />
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

			// Null until the load result is read, so whatever the DAL returns as Value is exactly
			// what the caller receives.
			addedEntities = null;
			updatedEntities = new SupplyCategoryCollection();
			deletedEntityIds = new List<int>();

			businessResult = new BusinessResult();
			Lanlavik.PV.Common.Supply.SupplyCategoryFilter filter = new Lanlavik.PV.Common.Supply.SupplyCategoryFilter();
			filter.SyncFilter = syncContext.Parameters;
			filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.InfoLevel2;

			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Re-initialize ChangeDate because of Replace the last result of Query LoadMultiples (IP.Data.SqlQueryService.LoadMultiples) 
			// by SyncSqlQueryService.LoadMultiplesAsSync if SyncAction is SyncAction.SyncInit
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncInit;

			//List SupplyCategory
			BusinessResult<Lanlavik.PV.Common.Supply.SupplyCategoryCollection> loadSupplyCategorysResult = new SupplyCategoryDalService().LoadSupplyCategorys(filter, null);
			addedEntities = loadSupplyCategorysResult.Value;
			// Merging copies the load's errors or messages into the method's own result, so a
			// failed load shows up to the caller.
			businessResult.Merge(loadSupplyCategorysResult);

			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}
		#endregion
	}
}
