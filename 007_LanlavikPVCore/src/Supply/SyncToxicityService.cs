/*
 * Performs an initial sync for toxicities. It fills a filter from the sync parameters at
 * InfoLevel2, marks the context as SyncInit on SyncSqlQueryService, and loads all matching
 * toxicities through ToxicityDalService with no connection supplied. The loaded rows become the
 * added entities, the updated and deleted outputs stay empty, and the last-entity ids are cleared.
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
    /// SyncServices for Toxicity
    /// </summary>
    public class SyncToxicityService : SyncServiceBase, ISyncToxicityService
    {
        #region Public methods

        /// <inheritdoc />
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

			addedEntities = null;
			updatedEntities = new ToxicityCollection();
			deletedEntityIds = new List<int>();

			businessResult = new BusinessResult();
			Lanlavik.PV.Common.Supply.ToxicityFilter filter = new Lanlavik.PV.Common.Supply.ToxicityFilter();
			filter.SyncFilter = syncContext.Parameters;
			filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.InfoLevel2;

			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Re-initialize ChangeDate because of Replace the last result of Query LoadMultiples (IP.Data.SqlQueryService.LoadMultiples) 
			// by SyncSqlQueryService.LoadMultiplesAsSync if SyncAction is SyncAction.SyncInit
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncInit;

			//List Toxicity
			BusinessResult<Lanlavik.PV.Common.Supply.ToxicityCollection> loadToxicitysResult = new ToxicityDalService().LoadToxicities(filter, null);
			// If the DAL caught a SqlException, it returned before setting Value, and its errors
			// come through the Merge below.
			addedEntities = loadToxicitysResult.Value;
			businessResult.Merge(loadToxicitysResult);

			// Resetting all three markers tells the caller there is no partial position left after
			// this full load.
			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}
		#endregion
	}
}
