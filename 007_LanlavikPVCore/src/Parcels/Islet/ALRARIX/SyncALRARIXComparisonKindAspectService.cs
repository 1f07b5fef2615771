using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Islet.ALRARIX
{
	/// <summary>
	/// Sync service for ALRARIX comparison kind aspects: loads added and updated records through the
	/// DAL and saves both sets in one pass; deletions are never loaded or applied.
	/// </summary>
	public class SyncALRARIXComparisonKindAspectService : SyncServiceBase, ISyncALRARIXComparisonKindAspectService
	{
		#region Public Members

		/// <summary>
		/// Exécution de la synchronisation de chargement
		/// </summary>
		/// <param name="syncContext">Contexte de la synchronisation</param>
		/// <param name="addedEntities">A récupérer les enregistrements ajoutés</param>
		/// <param name="updatedEntities">A récupérer les enregistrements modifiés</param>
		/// <param name="deletedEntityIds">A récupérer les enregistrements supprimés</param>
		/// <param name="businessResult">Résultat de l'opération</param>		
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			addedEntities = new List<ALRARIXComparisonKindAspect>();
			updatedEntities = new List<ALRARIXComparisonKindAspect>();
			deletedEntityIds = new List<System.Guid>();

			businessResult = new BusinessResult();

			ALRARIXComparisonKindAspectFilter syncFilter = new ALRARIXComparisonKindAspectFilter();
			syncFilter.FilterInfoLevels = FilterInfoLevels.IdsOnly;
			syncFilter.SyncFilter = syncContext.Parameters;

			// The DAL query reads the shared sync context, so it must be set before either
			// LoadSync call; the SyncAction set next selects added or updated rows from the same
			// filter.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			BusinessResult<List<ALRARIXComparisonKindAspect>> brResult;

			// Chargement des éléments ajoutés
			if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

				brResult = ALRARIXComparisonKindAspectDalService.LoadSync(syncFilter);
				addedEntities = brResult.Value;
				businessResult.Merge(brResult);
			}
			// Updates are loaded only if the add step succeeded and an update marker exists;
			// otherwise updatedEntities stays an empty list.
			if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
			{
				// Chargement des éléments modifiés
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;

				brResult = ALRARIXComparisonKindAspectDalService.LoadSync(syncFilter);
				updatedEntities = brResult.Value;
				businessResult.Merge(brResult);
			}

			// No deletions are tracked for this kind, so the delete marker is cleared and
			// deletedEntityIds stays empty.
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}
		
		/// <summary>
		/// Exécution de la synchronisation de mise à jour
		/// </summary>
		/// <param name="syncContext">Contexte de la synchronisation</param>
		/// <param name="addedEntities">Enregistrements ajoutés à mettre à jour</param>
		/// <param name="updatedEntities">Enregistrements modifiés à mettre à jour</param>
		/// <param name="deletedEntityIds">Enregistrements supprimés à mettre à jour</param>
		/// <param name="switchedEntityIds">Enregistrements mis à jour</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult updateDataResult = new UpdateDataResult();

			businessResult = new BusinessResult();

			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Marks the current service context as a sync caller before saving.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

			// Execution de la synchronisation
			ALRARIXComparisonKindAspectDalService.UpdateSync(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Concat( System.Linq.Enumerable.Cast<ALRARIXComparisonKindAspect>(addedEntities), System.Linq.Enumerable.Cast<ALRARIXComparisonKindAspect>(updatedEntities))), null, businessResult);

			// The result is returned empty; the outcome of the save is reported only through
			// businessResult.
			return updateDataResult;
		}
		#endregion
	}
}
