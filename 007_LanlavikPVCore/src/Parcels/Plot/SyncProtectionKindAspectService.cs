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
	/// Classe de gestion de la synchro des aspects de la classe de service ProtectionKind.
	/// </summary>
	public class SyncProtectionKindAspectService : SyncServiceBase, ISyncProtectionKindAspectService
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
			addedEntities = new ProtectionKindAspectCollection();
			// The out values start as empty collections, so a caller gets empty lists, not null,
			// when a load is skipped.
			updatedEntities = new ProtectionKindAspectCollection();
			deletedEntityIds = new List<Guid>();
			businessResult = new BusinessResult();

			// Préparation des paramètres pour charger les données
			BusinessResult<ProtectionKindAspectCollection> businessResultLoad;
			// A plain FilterBase serves here; its sync parameters come from the device.
			FilterBase filter = new FilterBase
			{
				FilterInfoLevels = FilterInfoLevels.Full,
				SyncFilter = syncContext.Parameters
			};

			//Chargement des données à mettre à jour dans le PC Pocket
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			//Chargement des entités à ajouter.
			if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
			{
				// The DAL query reads SyncAction from the shared context, so it must be set before
				// each load.
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
				businessResultLoad = ProtectionKindAspectDalService.LoadProtectionKindAspect(filter);
				addedEntities = businessResultLoad.Value;
				businessResult.Merge(businessResultLoad);
			}

			// Si pas d'erreurs détectées.
			if (businessResult.IsSuccess)
			{
				//Chargement des entités à modifier.
				if (SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
				{
					// The same filter is reused; only the action on the context picks the update
					// set.
					SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
					businessResultLoad = ProtectionKindAspectDalService.LoadProtectionKindAspect(filter);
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
			ProtectionKindAspectCollection addedPRKAspects = new ProtectionKindAspectCollection((addedEntities.Cast<ProtectionKindAspect>()).ToList());
			ProtectionKindAspectCollection updatedPRKAspects = new ProtectionKindAspectCollection((updatedEntities.Cast<ProtectionKindAspect>()).ToList());
			FilterBase filter = new FilterBase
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
			if (!businessResult.HasViolations() && addedPRKAspects.IsNotNullOrEmpty())
			{
				// Doublons
				BusinessResult businessResultTmp = new BusinessResult();
				// ProtectionKind is an enum, so the duplicate check compares its int value with
				// ProtectionKindId.
				List<int> addedAspectExisting = (new CommonRuleService()).GetExistingIds(
					addedPRKAspects.Select(item => { return (int)item.ProtectionKind; }).ToList(),
					"PV.ProtectionKind_Aspect",
					"ProtectionKindId",
					null,
					businessResultTmp
				);
				businessResult.Merge(businessResultTmp);
				// Any existing kind moves from the add list to the update list so a resent
				// addition does not insert a duplicate.
				if (!businessResult.HasViolations() && addedAspectExisting != null && addedAspectExisting.Any())
				{
					updatedPRKAspects.AddRange(
					addedPRKAspects.Where(item => addedAspectExisting.Contains((int)item.ProtectionKind)));
					// Removal must follow the AddRange, with the same int cast used in both.
					addedPRKAspects.RemoveAll(item => addedAspectExisting.Contains((int)item.ProtectionKind));
				}
			}

			// Si aucune erreurs détectées lors des contôles
			// ET collection d'entités à modifier non vides
			if (!businessResult.HasViolations() && updatedPRKAspects.Any())
			{
				// Appel à la DAL afin de "pousser" les nouvelles données:
				BusinessResult businessResultUpdate = ProtectionKindAspectDalService.UpdateProtectionKindAspects(updatedPRKAspects, filter);
				businessResult.Merge(businessResultUpdate);
			}

			// Si aucune erreurs détectées lors des contôles
			// ET collection d'entités à ajouter non vides
			if (!businessResult.HasViolations() && addedPRKAspects.Any())
			{
				// Appel à la DAL afin de "pousser" les nouvelles données:
				BusinessResult businessResultAdd = ProtectionKindAspectDalService.AddProtectionKindAspects(addedPRKAspects, filter);
				businessResult.Merge(businessResultAdd);
			}
			// The result is always returned empty; errors are reported only through
			// businessResult.
			return updateDataResult;
		}
		#endregion
	}
}
