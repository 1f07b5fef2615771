using System;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Service de synchronisation des statuts des actions
	/// </summary>
	/// <remarks>
	/// creation : 28/02/2013
	/// </remarks>
	public class SyncActionStatusService : SyncServiceBase, ISyncActionStatusService
	{
		/// <summary>
		/// Récupère les nouveaux actionsStatus à partir d'un SyncContext
		/// </summary>
		/// <param name="syncContext">SyncContext permettant de savoir de quelle date ou génération on doit extraire l'information</param>
		/// <param name="addedEntities">La liste des actionsStatus ajoutés</param>
		/// <param name="updatedEntities">La liste des actionsStatus updatés</param>
		/// <param name="deletedEntityIds">La liste des actionsStatus supprimés</param>
		/// <param name="businessResult">Erreurs et warnings</param>
		/// <returns>SyncContext mis à jours</returns>
		/// <remarks>
		/// creation : 12/03/2013
		/// </remarks>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
			out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			// Définition du filtre
			ActionStatusFilter filter = new ActionStatusFilter { FilterInfoLevels = FilterInfoLevels.LightLevel2 };

			// The query service reads the context from a static property, so it must be set before
			// the DAL call below.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Marks the shared context as a load so the SQL layer builds a load query.
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Load;

			// Communication avec le service de base de données
			BusinessResult<ActionStatusCollection> result = new ActionStatusDalService().LoadActionStatus(filter, null);
			// Merging keeps the DAL errors and warnings in the result returned through the out
			// parameter.
			businessResult.Merge(result);

			if (businessResult.IsSuccess)
			{
				// All statuses are returned as added on success; updated and deleted stay null,
				// and on failure added stays null too.
				addedEntities = result.Value;
			}

			// On indique syncContext que l'on a finis le chargement des données
			syncContext.LastAddedEntityId = null;
			// Clearing the last entity ids tells the caller there is nothing more to page through
			// for this type.
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}
	}
}
