/*
 * Synchronizes object business kinds between sync participants, using the static
 * SyncSqlQueryService.CurrentSyncContext as state shared with the data layer. LoadData puts the
 * caller's context there and reads added kinds, then updated kinds, changing SyncAction between
 * the two reads; no deletions are returned. UpdateData applies incoming kinds in order: incoming
 * adds whose Id already exists become updates, and adds that match an existing kind with a
 * resource on ParentObjectBusinessKindId are turned into Id switches returned to the caller. It
 * then writes the remaining adds and updates, and applies caller-supplied switches by repointing
 * foreign keys and deleting the replaced kinds.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	/// <summary>
	/// Provides services methods for <see cref="ObjectBusinessKind" /> synchronizing related operations.
	/// </summary>
	public class SyncObjectBusinessKindService : SyncServiceBase, ISyncObjectBusinessKindService
	{
		/// <inheritdoc cref="ISyncService.LoadData"/>
		/// <returns>Returns exported ObjectBusinessKinds in addedEntities and modified ObjectBusinessKinds in updatedEntities.</returns>
		public override SyncContext LoadData(SyncContext syncContext,
			out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds,
			out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

			businessResult = new BusinessResult();

			// Empty collections are set first, so the out values are never null when a read below
			// is skipped.
			addedEntities = new ObjectBusinessKindCollection();
			updatedEntities = new ObjectBusinessKindCollection();
			deletedEntityIds = new List<Guid>();

			// Alimentation du contexte d'accès au données pour obtenir les données à synchroniser
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Both reads make the same call with the same arguments; only the SyncAction set just
			// before each one tells the adds apart from the updates.
			if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = Common.Sync.SyncAction.Add;
				addedEntities = ObjectBusinessKindDalService.GetAddedOrUpdatedSync(null, businessResult);
			}
			// The update read is skipped once the add read has recorded a violation.
			if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = Common.Sync.SyncAction.Update;
				updatedEntities = ObjectBusinessKindDalService.GetAddedOrUpdatedSync(null, businessResult);
			}
			// Deletions are not synchronized here: the marker is cleared and deletedEntityIds
			// stays empty.
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}

		/// <inheritdoc cref="ISyncService.UpdateData"/>
		/// <remarks>
		/// The client service, when SwitchEntityIds is not empty, deletes useless switched entities.
		/// </remarks>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
			ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
			ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
			ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

			businessResult = new BusinessResult();

			// Copied into new collections because later steps move items between adds and updates.
			ObjectBusinessKindCollection obkAddedEntitiesToAdd = new ObjectBusinessKindCollection(addedEntities.Cast<ObjectBusinessKind>().ToList());
			ObjectBusinessKindCollection obkUpdatedEntitiesToUpdate = new ObjectBusinessKindCollection(updatedEntities.Cast<ObjectBusinessKind>().ToList());
			UpdateDataResult result = new UpdateDataResult();

			ObjectBusinessKindFilter filter = new ObjectBusinessKindFilter();

			filter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.ObjectBusinessKindAspectCollection;
			// The same filter, with an empty IdsToLoad list, is passed to both the add and the
			// update writes.
			filter.SyncFilter = new BusinessFilter.SyncFilter() { IdsToLoad = new List<Guid>() };

			ObjectBusinessKindDalService dalService = new ObjectBusinessKindDalService(syncContext.SyncConcept);

			// The shared context and the caller kind are set before any data-layer call below.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.Sync;

			// BE-73755: vérification de l'existence des entités à envoyer en mise à jour ou ajout.
			List<Guid> existingObjectBusinessKindIds = null;
			// Only incoming adds are checked. Example: adds A and B with A already in
			// PV.ObjectBusinessKind give updates += A and adds = B.
			List<Guid> objectBusinessKindIds = obkAddedEntitiesToAdd.Select(item => item.Id).ToList();
			if (objectBusinessKindIds != null && objectBusinessKindIds.Any())
			{
				// Checked with its own result, then merged, so its violations stop the steps
				// below.
				BusinessResult br = new BusinessResult();
				existingObjectBusinessKindIds = new CommonRuleService().GetExistingIds(objectBusinessKindIds, "PV.ObjectBusinessKind", nameof(ObjectBusinessKind.Id), null, br);
				businessResult.Merge(br);
			}
			if (businessResult.IsSuccess && existingObjectBusinessKindIds != null && existingObjectBusinessKindIds.Any())
			{
				obkUpdatedEntitiesToUpdate.AddRange(obkAddedEntitiesToAdd.Where(item => existingObjectBusinessKindIds.Contains(item.Id)));
				// Must run after AddRange, or the moved kinds would be lost from both lists.
				obkAddedEntitiesToAdd.RemoveAll(item => existingObjectBusinessKindIds.Contains(item.Id));
			}

			// Contrôle de l'existence d'entité en double: si c'est le cas, récupération de la valeur de l'Id existante et switch.
			if (!syncContext.IsUpdatingConflictedData && obkAddedEntitiesToAdd.IsNotNullOrEmpty())
			{
				// Skipped when conflicted data is being updated, so those adds are written as
				// sent.
				CheckDuplicateToSwitch(obkAddedEntitiesToAdd, result, businessResult);
			}

			// Ajout ou mise à jour des OBK.
			if (businessResult.IsSuccess && obkAddedEntitiesToAdd.Any())
			{
				dalService.AddObjectBusinessKinds(obkAddedEntitiesToAdd, filter, null, businessResult);
			}
			if (businessResult.IsSuccess && obkUpdatedEntitiesToUpdate.Any())
			{
				dalService.UpdateObjectBusinessKinds(obkUpdatedEntitiesToUpdate, filter, businessResult);
			}

			// Traiter les switchs.
			if (businessResult.IsSuccess && switchedEntityIds.IsNotNullOrEmpty())
			{
				// Keys and values are unboxed as Guid; any other type throws InvalidCastException.
				Dictionary<Guid, Guid> switchedObkIds = switchedEntityIds.ToDictionary(item => (Guid)item.Key, item => (Guid)item.Value);

				// Foreign keys are moved to the kept Id first, so dependent rows point at it
				// before the replaced kinds are deleted.
				ChangeForeignKeys(switchedObkIds, businessResult);

				BusinessResult br = ObjectBusinessKindDalService.DeleteObjectBusinessKinds(switchedObkIds.Keys.ToList());
				businessResult.Merge(br);
			}
			return result;
		}

		/// <summary>
		/// Replaces incoming kinds that duplicate an existing kind with a switch from the incoming
		/// Id to the existing Id, and fills result with both.
		/// </summary>
		private static void CheckDuplicateToSwitch(ObjectBusinessKindCollection addedObks, UpdateDataResult result, BusinessResult br)
		{
			ObjectBusinessKindFilter filter = new ObjectBusinessKindFilter();
			// Existing kinds without a ResourceId are excluded. ToDictionary throws if two
			// remaining kinds share a ParentObjectBusinessKindId.
			Dictionary<Guid?, ObjectBusinessKind> existingObks = ObjectBusinessKindDalService.LoadNoSync(filter, false, null, br)
				.Where(item => item.ResourceId != null) // On exclue les allées.
				.ToDictionary(item => item.ParentObjectBusinessKindId, item => item);

			Dictionary<Guid, Guid> entityIdsToSwitch = new Dictionary<Guid, Guid>();
			List<ObjectBusinessKind> switchedObks = new List<ObjectBusinessKind>();

			// On parcourt les entités à ajouter. Même code sémantique => switch.
			foreach (ObjectBusinessKind addedObk in addedObks)
			{
				if (addedObk.ResourceId == null) continue; // Une allée n'a pas de ressource/code sémantique.
				// Example: incoming X and existing Y both have parent P, so X maps to Y and Y is
				// kept to be sent back.
				if (existingObks.TryGetValue(addedObk.ParentObjectBusinessKindId, out var existingObk))
				{
					entityIdsToSwitch.Add(addedObk.Id, existingObk.Id);
					switchedObks.Add(existingObk);
				}
			}
			// Charger les entités récupérées pour que le superviseur nous les renvoie en update.
			ObjectBusinessKindDalService.LoadAspects(switchedObks, null, br);

			// Switched kinds leave the add list, so only kinds with no match are inserted.
			addedObks.RemoveAll(item => entityIdsToSwitch.ContainsKey(item.Id)); // On enlève les OBK pour lesquels un switch a été trouvé.

			// The existing kinds go back to the caller as entities to add, and the Id map is boxed
			// to object to fit UpdateDataResult.
			result.EntitiesToAdd = switchedObks;
			result.EntityIdsToSwitch = entityIdsToSwitch.ToDictionary(item => (object)item.Key, item => (object)item.Value);
		}

		private static void ChangeForeignKeys(Dictionary<Guid, Guid> switchedObkIds, BusinessResult br)
		{
			// Maps each table to the column that references an object business kind; the last
			// entry points at a column of the kind table itself.
			Dictionary<string, string> entityIdFieldsToChange = new Dictionary<string, string>();
			entityIdFieldsToChange.Add("PV.MapObject", "ObjectBusinessKindId");
			entityIdFieldsToChange.Add("PV.MapObjectSecondaryDomain", "ObjectBusinessKindId");
			entityIdFieldsToChange.Add("PV.ExclusionParameter", "ObjectBusinessKindId");
			entityIdFieldsToChange.Add("PV.ObjectBusKind_SheetBusKind", "ObjectBusinessKindId");
			entityIdFieldsToChange.Add("PV.SIEKind_ObjectBusinessKind", "ObjectBusinessKindId");
			entityIdFieldsToChange.Add("PV.ObjectBusinessKind", "AssociatedExclusionCauseId");

			// Each listed column is rewritten from the key Id to the value Id of switchedObkIds.
			new CommonRuleService().SwitchEntityIds(entityIdFieldsToChange, switchedObkIds, DataKinds.PV, null, br);
		}
	}
}
