namespace Lanlavik.PV.Core.Referential
{
	/// <summary>
	/// Service de synchronisation des referentiels
	/// </summary>
	public class SyncReferentialService : PV.Sync.SyncServiceBase, ISyncReferentialService
	{
		/// <summary>
		/// LoadData
		/// </summary>
		/// <param name="syncContext">contexte de synchronisation</param>
		/// <param name="addedEntities">entitées ajoutées</param>
		/// <param name="updatedEntities">entitées modifiées</param>
		/// <param name="deletedEntityIds">ids des entités supprimées</param>
		/// <param name="businessResult">résultat applicatif</param>
		/// <returns>un contexte de synchronisation mis à jour</returns>
		public override PV.Common.Sync.SyncContext LoadData(PV.Common.Sync.SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			businessResult = new Lanlavik.Data.BusinessResult();
			addedEntities = new System.Collections.Generic.List<PV.Common.Referential.Referential>();
			updatedEntities = new System.Collections.Generic.List<PV.Common.Referential.Referential>();
			deletedEntityIds = new System.Collections.Generic.List<System.Guid>();

			syncContext.LastAddedEntityId = null;
			syncContext.LastDeletedEntityId = null;
			syncContext.LastUpdatedEntityId = null;

			// The static SQL query context must be set before the service call below, since that
			// service is created fresh and receives no context argument.
			Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Only the loaded referential's value is sent; the result's own messages are not
			// copied into businessResult, so a failed load simply yields an empty update list.
			Lanlavik.Data.BusinessResult<PV.Common.Referential.Referential> referential = new PV.Core.Referential.ReferentialService().LoadReferential();

			// The referential travels as a single updated entity; additions and deletions stay
			// empty lists, never null, so callers can enumerate all three.
			if (referential.Value != null)
			{
				((System.Collections.Generic.List<PV.Common.Referential.Referential>)updatedEntities).Add(referential.Value);
			}

			// The Last*EntityId markers are cleared again after the load so the returned context
			// never carries a position from this pass.
			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}

		/// <summary>
		/// UpdateData
		/// </summary>
		/// <param name="syncContext">contexte de synchronisation</param>
		/// <param name="addedEntities">entitées ajoutées</param>
		/// <param name="updatedEntities">entitées modifiées</param>
		/// <param name="deletedEntityIds">ids des entités supprimées</param>
		/// <param name="switchedEntityIds">ids des entités switchées</param>
		/// <param name="businessResult">résultat applicatif</param>
		/// <returns>un résultat de mise à jour de données</returns>
		public override PV.Sync.UpdateDataResult UpdateData(PV.Common.Sync.SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			PV.Common.ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			PV.Common.ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			PV.Common.ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			var updateDataResult = new PV.Sync.UpdateDataResult();
			businessResult = new Lanlavik.Data.BusinessResult();
			PV.Common.Referential.Referential referential = null;

			Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

			if (updatedEntities != null)
			{
                // Only the first updated item is stored; any further items are ignored. Cast
                // throws if an item is not a Referential.
                referential = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Cast<PV.Common.Referential.Referential>(updatedEntities));
			}

			// Reached even when no updated item exists, in which case a null referential is passed
			// on. businessResult is replaced by the save outcome.
			new PV.Core.Referential.ReferentialService().UpdateReferential(referential, out businessResult);

			return updateDataResult;
		}
	}
}
