/*
 * Answers a supply-kind sync request by loading all matching supply kinds and returning them as
 * added entities. It never reports anything as updated or deleted. The filter takes the sync
 * parameters from the context. The context is made current on SyncSqlQueryService and set to
 * SyncInit before the query runs, and its last-entity ids are cleared once loading is done.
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
    /// SyncServices for SupplyKind
    /// </summary>
    public class SyncSupplyKindService : SyncServiceBase, ISyncSupplyKindService
    {
        #region Public methods

        /// <inheritdoc />
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

			addedEntities = null;
			// Empty collections stand in for "nothing updated" and "nothing deleted" on an initial
			// load.
			updatedEntities = new SupplyKindCollection();
			deletedEntityIds = new List<int>();

			businessResult = new BusinessResult();
			Lanlavik.PV.Common.Supply.SupplyKindFilter filter = new Lanlavik.PV.Common.Supply.SupplyKindFilter();
			filter.SyncFilter = syncContext.Parameters;
			filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.InfoLevel2;

			// Registering the context comes first, because the SyncAction assignment goes through
			// CurrentSyncContext rather than through the local syncContext variable.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Re-initialize ChangeDate because of Replace the last result of Query LoadMultiples (IP.Data.SqlQueryService.LoadMultiples) 
			// by SyncSqlQueryService.LoadMultiplesAsSync if SyncAction is SyncAction.SyncInit
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncInit;

			//List SupplyKind
			BusinessResult<Lanlavik.PV.Common.Supply.SupplyKindCollection> loadSupplyKindsResult = new SupplyKindDalService().LoadSupplyKinds(filter, null);
			addedEntities = loadSupplyKindsResult.Value;
			businessResult.Merge(loadSupplyKindsResult);

			// These ids are cleared because the whole set was sent, so no previous position
			// applies.
			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}
		#endregion
	}
}
