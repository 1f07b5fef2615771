/*
 * Provides the download step of operation kind synchronization. It builds a SyncPC filter from the
 * sync context's parameters, excluding their OperationSupportKinds, and loads the kinds through
 * OperationKindDalService with a null connection. It hands every loaded kind back as added and
 * leaves the updated and deleted sets empty. Before loading, it sets the shared
 * SyncSqlQueryService.CurrentSyncContext to this context in Download mode, and afterwards it
 * clears the context's last-entity markers.
 */
namespace Lanlavik.PV.Core.List.Operation;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System.Collections;
using System.Collections.Generic;

public class SyncOperationKindService : SyncServiceBase, ISyncOperationKindService
{
	public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
	{
		ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

		addedEntities = null;
		updatedEntities = new OperationKindCollection();
		deletedEntityIds = new List<int>();
		businessResult = new BusinessResult();

		OperationKindFilter filter = new OperationKindFilter();
		filter.SyncFilter = syncContext.Parameters;
		filter.FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.SyncPC;
		filter.ExcludedSupportKinds = syncContext.Parameters.OperationSupportKinds;

		SyncSqlQueryService.CurrentSyncContext = syncContext;
		SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Download;

		BusinessResult<OperationKindCollection> loadOperationKindsResult = OperationKindDalService.LoadOperationKinds(filter, null);
		addedEntities = loadOperationKindsResult.Value;
		businessResult.Merge(loadOperationKindsResult);

		syncContext.LastAddedEntityId = null;
		syncContext.LastUpdatedEntityId = null;
		syncContext.LastDeletedEntityId = null;

		return syncContext;
	}
}
