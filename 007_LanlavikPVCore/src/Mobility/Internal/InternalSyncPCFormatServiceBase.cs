/*
 * Connects a generic sync pipeline to the PC-format exchange handled by SyncPCFormatService, for
 * any entity type with a parent entity type and a struct key. LoadData reads entities out of the
 * PC-format nodes described by the load filter and splits them into added entities, updated
 * entities and deleted keys. UpdateData goes the other way and writes the given lists back as
 * PC-format nodes tagged with a sync status. Subclasses hook in through the virtual completion
 * methods and must supply SetKeyToEntity. Every step merges into one BusinessResult, and later
 * steps run only while it stays successful.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Mobility.Internal
{
	/// <summary>
	/// The two filter type parameters must derive from the internal filter classes below, which
	/// carry the PC-format node description. Both overrides are sealed, so subclasses customise
	/// behaviour only through the protected hooks.
	/// </summary>
	public abstract class InternalSyncPCFormatServiceBase<TEntity, TParentEntity, TKey, TLoadDataFilter, TUpdateDataFilter>
		: SyncServiceBase<TEntity, List<TEntity>, TKey, DeviceSyncFilter, TLoadDataFilter, TUpdateDataFilter>
		where TEntity : class, new()
		where TParentEntity : class, new()
		where TKey : struct
		where TLoadDataFilter : InternalLoadPCFormatFilter, new()
		where TUpdateDataFilter : InternalUpdatePCFormatFilter, new()
	{
		protected sealed override BusinessResult<LoadDataResult<List<TEntity>, TKey>> LoadData(TLoadDataFilter filter)
		{
			// The filter and its PCFormatFilter are both required, because every node, threshold,
			// id attribute name and criteria value used below is read from PCFormatFilter.
			ParameterHelper.CheckNullParameter(filter, nameof(filter));
			ParameterHelper.CheckNullParameter(filter.PCFormatFilter, "filter.PCFormatFilter");

			BusinessResult<LoadDataResult<List<TEntity>, TKey>> businessResult = new BusinessResult<LoadDataResult<List<TEntity>, TKey>>();
			// The result and its three lists are created up front, so callers get empty, non-null
			// lists even when loading fails.
			businessResult.Value = new LoadDataResult<List<TEntity>, TKey>();
			businessResult.Value.AddedEntities = new List<TEntity>();
			businessResult.Value.UpdatedEntities = new List<TEntity>();
			businessResult.Value.DeletedEntityIds = new List<TKey>();

			// Children and parents are both identified through EntityKey.GetKey, and a child is
			// matched to a parent when their two keys are equal.
			var parameters = new EntityFromPCFormatParameters<TEntity, TParentEntity, TKey>
			{
				DeviceSyncFilter = filter.SyncFilter as DeviceSyncFilter,
				ChildPCFormatNode = filter.PCFormatFilter.PCFormatNode,
				ParentPCFormatNode = filter.PCFormatFilter.ParentPCFormatNode,
				ChildThresholdConcept = filter.PCFormatFilter.ThresholdConcept,
				ParentThresholdConcept = filter.PCFormatFilter.ParentThresholdConcept,
				ChildIdAttributeName = filter.PCFormatFilter.IdAttributeName,
				ParentIdAttributeName = filter.PCFormatFilter.ParentIdAttributeName,
				Criterias = filter.PCFormatFilter.Criterias,
				EntityKind = EntityKind.Supply,
				ChildIdSelector = item => (TKey)EntityKey.GetKey(item),
				ParentIdSelector = item => (TKey)EntityKey.GetKey(item),
				Comparator = (child, parent) => object.Equals(EntityKey.GetKey(child), EntityKey.GetKey(parent)),
				SyncDirection = SyncMobilityDirection.Send
			};

			var resultService = new SyncPCFormatService();
			BusinessResult businessResultLoadData = resultService.GetEntitiesFromPCFormat<TEntity, TParentEntity, TKey>(parameters, out var entities, out var addedEntities, out var updatedEntities, out var deletedEntityIds);
			// Merging the read result here lets the IsSuccess check below stop the rest of the
			// load on any error from the service.
			businessResult.Merge(businessResultLoadData);

			if (businessResult.IsSuccess)
			{
				var castedAddedEntities = addedEntities.Cast<TEntity>();
				var castedUpdatedEntities = updatedEntities.Cast<TEntity>();

				// Completions éventuelles des entités chargées
				BusinessResult businessResultComplete = new BusinessResult(); ;
				// Subclasses may adjust or check the loaded entities here. Any error they record
				// in businessResultComplete stops the lists from being copied into the result.
				CompleteLoadedEntities(castedAddedEntities, castedUpdatedEntities, businessResultComplete);
				businessResult.Merge(businessResultComplete);

				if (businessResult.IsSuccess)
				{
					// The lists are filled only when both the read and the completion succeeded.
					// Otherwise the caller gets the errors along with empty lists.
					businessResult.Value.AddedEntities.AddRange(castedAddedEntities);
					businessResult.Value.UpdatedEntities.AddRange(castedUpdatedEntities);
					businessResult.Value.DeletedEntityIds.AddRange(deletedEntityIds.Cast<TKey>());
				}
			}

			return businessResult;
		}

		public sealed override BusinessResult<UpdateDataResult<List<TEntity>, TKey>> UpdateData(TUpdateDataFilter filter, List<TEntity> addedEntities, List<TEntity> updatedEntities, List<TKey> deletedEntityIds, Dictionary<TKey, TKey> switchedEntityIds)
		{
			ParameterHelper.CheckNullParameter(filter, nameof(filter));
			BusinessResult<UpdateDataResult<List<TEntity>, TKey>> businessResult = new BusinessResult<UpdateDataResult<List<TEntity>, TKey>>();
			businessResult.Value = new UpdateDataResult<List<TEntity>, TKey>();

			var resultService = new SyncPCFormatService();

			var parameters = new PCFormatFromEntityParameters<TEntity, TParentEntity, TKey>
			{
				DeviceSyncFilter = filter.SyncFilter as DeviceSyncFilter,
				PCFormatNode = filter.PCFormatFilter.PCFormatNode,
				ParentPCFormatNode = filter.PCFormatFilter.ParentPCFormatNode,
				EntityKind = EntityKind.Supply,
				SyncDirection = SyncMobilityDirection.Download ,
				IsSyncStatusNeeded = true
			};

			List<TEntity> deleteentity = null;

			// S'il y a des entités à ajouter ou modifier
			if (addedEntities.Any() || updatedEntities.Any())
			{
				// These hooks run only when there is something to add or update.
				// RemoveSwitchedEntities receives the lists themselves, so a subclass can change
				// them before they are written.
				CompleteUpdatedEntities(addedEntities, updatedEntities, switchedEntityIds, parameters.DeviceSyncFilter, businessResult);
				RemoveSwitchedEntities(addedEntities, updatedEntities, switchedEntityIds, parameters.DeviceSyncFilter, businessResult);
			}
			if (businessResult.IsSuccess)
			{
				if (deletedEntityIds.Any())
				{
					deleteentity = new List<TEntity>();
					foreach (TKey deletedEntityId in deletedEntityIds)
					{
						// A deletion record carries only a key: a fresh TEntity gets that key
						// through SetKeyToEntity, which the subclass implements.
						deleteentity.Add(SetKeyToEntity(new TEntity(), deletedEntityId));
					}

					// The same parameters object is reused for each batch, with SyncStatus set to
					// Delete, Insert or Update before each call. For example, with 2 added, 0
					// updated and 3 deleted, three key-only records are written as Delete, then
					// the 2 entities as Insert, and the update batch is skipped.
					parameters.SyncStatus = SyncStatus.Delete;
					businessResult.Merge(resultService.AddPCFormatFromEntities<TEntity, TParentEntity, TKey>(parameters, deleteentity));

				}
			}
			if (businessResult.IsSuccess)
			{
				if (addedEntities.Any())
				{
					parameters.SyncStatus = SyncStatus.Insert;
					businessResult.Merge(resultService.AddPCFormatFromEntities<TEntity, TParentEntity, TKey>(parameters, addedEntities));

				}
			}
			if (businessResult.IsSuccess)
			{
				if (updatedEntities.Any())
				{
					parameters.SyncStatus = SyncStatus.Update;
					businessResult.Merge(resultService.AddPCFormatFromEntities<TEntity, TParentEntity, TKey>(parameters, updatedEntities));
				}
			}
			// The counts are set even after a failure and give the sizes of the lists passed in,
			// not how many were written.
			businessResult.Value.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			businessResult.Value.SynchronizedElementsInfos.AddedEntitiesCount = addedEntities.Count;
			businessResult.Value.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIds.Count;
			businessResult.Value.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntities.Count;
			return businessResult;
		}

		protected virtual void CompleteLoadedEntities(IEnumerable<TEntity> addedEntities, IEnumerable<TEntity> updatedEntities, BusinessResult businessResult)
		{
		}

		protected virtual void CompleteUpdatedEntities(IEnumerable<TEntity> addedEntities, IEnumerable<TEntity> updatedEntities, Dictionary<TKey, TKey> switchedEntityIds, DeviceSyncFilter filter, BusinessResult businessResult)
		{
		}

		protected virtual void RemoveSwitchedEntities(List<TEntity> addedEntities, List<TEntity> updatedEntities, Dictionary<TKey, TKey> switchedEntityIds, DeviceSyncFilter filter, BusinessResult businessResult)
		{
		}

		protected abstract TEntity SetKeyToEntity(TEntity entity, TKey key);
	}


	/// <summary>
	/// Carries the node, parent node, thresholds, id attribute names and criteria that LoadData
	/// reads.
	/// </summary>
	public class InternalLoadPCFormatFilter : FilterBase
	{
		public LoadPCFormatFilterExtended PCFormatFilter { get; set; }
	}

	/// <summary>
	/// Carries the node and parent node that UpdateData passes on to the PC-format writer.
	/// </summary>
	public class InternalUpdatePCFormatFilter : FilterBase
	{
		public UpdatePCFormatFilterExtended PCFormatFilter { get; set; }
	}
}
