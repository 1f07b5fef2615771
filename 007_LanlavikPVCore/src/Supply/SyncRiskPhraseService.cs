/*
 * Loads every risk phrase that matches the sync parameters as a full initial sync. All rows from
 * the data access layer are returned as added entities, and the updated and deleted outputs are
 * empty collections. Before the load, the context is handed to SyncSqlQueryService and marked
 * SyncInit. After the load, the last-entity markers are cleared.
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
    /// SyncServices for RiskPhrase
    /// </summary>
    public class SyncRiskPhraseService : SyncServiceBase, ISyncRiskPhraseService
    {
        #region Public methods

        /// <inheritdoc />
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

			addedEntities = null;
			// Updated and deleted are empty collections rather than null, so a caller can
			// enumerate them without checking first.
			updatedEntities = new RiskPhraseCollection();
			deletedEntityIds = new List<int>();

			businessResult = new BusinessResult();
			Lanlavik.PV.Common.Supply.RiskPhraseFilter filter = new Lanlavik.PV.Common.Supply.RiskPhraseFilter();
			filter.SyncFilter = syncContext.Parameters;
			filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.InfoLevel2;

			// This has to run before the SyncAction line, because that line writes through
			// CurrentSyncContext and must reach this call's context.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Re-initialize ChangeDate because of Replace the last result of Query LoadMultiples (IP.Data.SqlQueryService.LoadMultiples) 
			// by SyncSqlQueryService.LoadMultiplesAsSync if SyncAction is SyncAction.SyncInit
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncInit;

			//List RiskPhrase
			BusinessResult<Lanlavik.PV.Common.Supply.RiskPhraseCollection> loadRiskPhrasesResult = new RiskPhraseDalService().LoadRiskPhrases(filter, null);
			addedEntities = loadRiskPhrasesResult.Value;
			businessResult.Merge(loadRiskPhrasesResult);

			// After a full load no entity id is left to resume from, so all three markers are
			// reset to null.
			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}
		#endregion
	}
}
