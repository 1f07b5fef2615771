using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Classe de gestion de la synchro des aspects de la classe de service OADFertilizing.
	/// </summary>
	public class SyncOADFertilizingAspectService : SyncServiceBase, ISyncOADFertilizingAspectService
	{
		#region Chargements

		/// <summary>
		/// Chargement des données pour la synchro.
		/// </summary>
		/// <param name="syncContext">Le contexte de synchro.</param>
		/// <param name="addedEntities">Les entités PC à ajouter dans le pocket PC.</param>
		/// <param name="updatedEntities">Les entités à modifier dans le pocket PC.</param>
		/// <param name="deletedEntityIds">Les Ids des entités à suprrimer du pocket PC.</param>
		/// <param name="businessResult">Les résultats de chargement des données pour la synchro.</param>
		/// <returns>Retourne le contexte de synchro à jour.</returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			// Vérification des paramètres obligatoires
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

			// Initialisation des variables de sortie
			addedEntities = new OADFertilizingAspectCollection();
			// The out values start as empty collections, so a caller gets empty lists, not null,
			// when a load is skipped.
			updatedEntities = new OADFertilizingAspectCollection();
			deletedEntityIds = new List<Guid>();
			businessResult = new BusinessResult();

			// Préparation des paramètres pour charger les données
			BusinessResult<OADFertilizingAspectCollection> businessResultLoad;
			// The filter carries the device's sync parameters; the same filter serves both the add
			// and the update load.
			OADFertilizingAspectFilter filter = new OADFertilizingAspectFilter
			{
				FilterInfoLevels = FilterInfoLevels.Full,
				SyncFilter = syncContext.Parameters
			};

			//Chargement des données à mettre à jour dans le PC Pocket
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			//Chargement des entités à ajouter.
			if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
			{
				// The DAL query reads SyncAction from the shared context, so this must be set
				// before each load or the wrong set comes back.
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
				businessResultLoad = OADFertilizingAspectDalService.LoadOADFertilizingAspect(filter);
				addedEntities = businessResultLoad.Value;
				businessResult.Merge(businessResultLoad);
			}

			// Si pas d'erreurs détectées.
			if (businessResult.IsSuccess)
			{
				//Chargement des entités à modifier.
				if (SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
				{
					// Switching the action on the same context makes the second call with the same
					// filter return the update set.
					SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
					businessResultLoad = OADFertilizingAspectDalService.LoadOADFertilizingAspect(filter);
					updatedEntities = businessResultLoad.Value;
					businessResult.Merge(businessResultLoad);
				}
			}

			//On n'a pas besoin de charger les suppressions. Car elles laissent la place à des UPDATE
			syncContext.LastDeletedEntityId = null;
			// Deletions are never sent; clearing LastDeletedEntityId keeps the returned context
			// from asking for them.
			return syncContext;
		}
		#endregion


		#region Mise à jour

		/// <summary>
		/// Mise à jour des données.
		/// </summary>
		/// <param name="syncContext">Le contexte de synchro.</param>
		/// <param name="addedEntities">Les entités PC à ajouter dans la base de données.</param>
		/// <param name="updatedEntities">Les entités à modifier dans la base de données.</param>
		/// <param name="deletedEntityIds">Les Ids des entités à suprimer de la base de données.</param>
		/// <param name="switchedEntityIds">Correspondance des identifiants de mobiles/backoffice pour les entités ajoutées au Pocket PC.</param>
		/// <param name="businessResult">Contient les éventuels erreurs de mise à jour des données.</param>
		/// <returns>Retourne les informations concernant la synchro.</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			// Vérification des paramètres obligatoires
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
			ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
			ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
			ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

			// Initialisation des variables de sortie
			UpdateDataResult updateDataResult = new UpdateDataResult();
			businessResult = new BusinessResult();

			// Préparation des paramètres pour mettre à jour les données:
			OADFertilizingAspectCollection addedOADFertilizingAspects = new OADFertilizingAspectCollection(addedEntities.Cast<OADFertilizingAspect>().ToList());
			OADFertilizingAspectCollection updatedOADFertilizingAspects = new OADFertilizingAspectCollection(updatedEntities.Cast<OADFertilizingAspect>().ToList());
			// The update filter has an empty IdsToLoad list, so none of the device's sync
			// parameters apply on write.
			OADFertilizingAspectFilter filter = new OADFertilizingAspectFilter
			{
				FilterInfoLevels = FilterInfoLevels.Full,
				// Dans certains cas (par exemple, sync d'un exploitation, le filtre de chargement est obligatoire. Seuls les paramètres definis dans "IdsToLoad" sont utilisés.
				SyncFilter = new SyncFilter { IdsToLoad = new List<Guid>() }
			};

			//Chargement des données à mettre à jour dans le PC Pocket
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			//Ceci sert à débrayer les rules et les triggers lors de la synchronisation
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

			// Si aucune erreurs détectées lors des contôles ; et liste d'entités à ajouter non vides:
			if (!businessResult.HasViolations() && addedOADFertilizingAspects.IsNotNullOrEmpty())
			{
				// Doublons
				BusinessResult businessResultTmp = new BusinessResult();
				// Duplicate check: OADFertilizingId values already stored in
				// PV.OADFertilizing_Aspect, as when a device resends an addition.
				var addedOADFertilizingAspectExistingIds = (new CommonRuleService()).GetExistingIds(
					addedOADFertilizingAspects.Select(item => { return item.OADFertilizingId; }).ToList(),
					"PV.OADFertilizing_Aspect",
					"OADFertilizingId",
					null,
					businessResultTmp
				);
				businessResult.Merge(businessResultTmp);
				// Records whose id already exists are moved from the add list to the update list,
				// so a repeated addition becomes an update.
				if (!businessResult.HasViolations() && addedOADFertilizingAspectExistingIds.IsNotNullOrEmpty())
				{
					updatedOADFertilizingAspects.AddRange(
						addedOADFertilizingAspects.Where(item => addedOADFertilizingAspectExistingIds.Contains(item.OADFertilizingId))
					);
					// Removal comes after the copy above; reversing the two lines would leave
					// nothing to move.
					addedOADFertilizingAspects.RemoveAll(item => addedOADFertilizingAspectExistingIds.Contains(item.OADFertilizingId));
				}
			}

			// Si aucune erreurs détectées lors des contôles
			// ET collection d'entités à modifier non vides
			if (!businessResult.HasViolations() && updatedOADFertilizingAspects.IsNotNullOrEmpty())
			{
				// Appel à la DAL afin de "pousser" les nouvelles données:
				BusinessResult businessResultUpdate = OADFertilizingAspectDalService.UpdateOADFertilizingAspects(updatedOADFertilizingAspects, filter);
				businessResult.Merge(businessResultUpdate);
			}

			// Si aucune erreurs détectées lors des contôles
			// ET collection d'entités à ajouter non vides
			if (!businessResult.HasViolations() && addedOADFertilizingAspects.IsNotNullOrEmpty())
			{
				// Appel à la DAL afin de "pousser" les nouvelles données:
				BusinessResult businessResultAdd = OADFertilizingAspectDalService.AddOADFertilizingAspects(addedOADFertilizingAspects, filter);
				businessResult.Merge(businessResultAdd);
			}
			// The result is always returned empty; errors are reported only through
			// businessResult.
			return updateDataResult;
		}
		#endregion
	}
}
