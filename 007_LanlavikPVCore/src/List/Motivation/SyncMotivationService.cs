/*
 * Moves motivation data in and out of a synchronization run through the motivation DAL service.
 * LoadData points the shared SyncSqlQueryService.CurrentSyncContext at the incoming context and
 * calls the same load three times, changing only SyncAction to pick the added, updated or deleted
 * rows, and copies each progress id back onto the context. UpdateData applies an incoming batch in
 * a fixed order: deletes first, then inserts whose ids already exist are moved to updates, then
 * inserts, then updates. Each of these steps runs only while the merged result is still a success.
 * Both methods assign the current sync context before any DAL call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Motivation
{
	using Motivation = Lanlavik.PV.Common.List.Motivation.Motivation;
	public class SyncMotivationService : SyncServiceBase, ISyncMotivationService
	{
		#region ISyncMotivationService Members

		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			MotivationCollection deletedEntities = null;

			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			MotivationFilter motivationFilter = new MotivationFilter();
			motivationFilter.SyncFilter = syncContext.Parameters;
			motivationFilter.FilterInfoLevels = FilterInfoLevels.WITHOUT_VERSION;
			MotivationDalService motivationDALService = new MotivationDalService();

			// The DAL calls below read SyncAction and the Last*EntityId values from this shared
			// context, so it is set before the first load.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.RECUPERATION_ENTREES;
			motivationFilter.DataKind = DataKinds.INPUT;

			motivationFilter.LoadingLevel = LoadingLevel.LEVEL_2;

			addedEntities = motivationDALService.LoadMotivations(motivationFilter, new List<Guid>(), businessResult);
			syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
			// Each later load runs only if the earlier ones raised no violation; a skipped set
			// leaves its out parameter null.
			if (!businessResult.HasViolations())
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.RECUPERATION_MAJ;
				updatedEntities = motivationDALService.LoadMotivations(motivationFilter, new List<Guid>(), businessResult);
				syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
			}
			if (!businessResult.HasViolations())
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.RECUPERATION_ELEM_SUPP;
				deletedEntities = motivationDALService.LoadMotivations(motivationFilter, new List<Guid>(), businessResult);
				// Select is deferred, so the ids are taken from deletedEntities only when the
				// caller enumerates them.
				deletedEntityIds = deletedEntities.Select(motivation => motivation.Id);
				syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
			}

			return syncContext;
		}

		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<Object, Object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult result = new UpdateDataResult();
			BusinessResult businessResult2;
			businessResult = new BusinessResult();

			MotivationFilter motivationFilter = new MotivationFilter();
			motivationFilter.SyncFilter = syncContext.Parameters;
			motivationFilter.FilterInfoLevels = FilterInfoLevels.WITHOUT_VERSION;

			MotivationCollection toInsert = new MotivationCollection(addedEntities.Cast<Motivation>().ToList());
			MotivationCollection toUpdate = new MotivationCollection(updatedEntities.Cast<Motivation>().ToList());
			List<Guid> toDelete = deletedEntityIds.Cast<Guid>().ToList();
			List<Guid> addedIds = null;
			List<Guid> existingIdsAdded = null;

			addedIds = toInsert.Select(motivation => motivation.Id).ToList();

			businessResult2 = new BusinessResult();
			MotivationDalService motivaDalService = new MotivationDalService();
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Deletes go first; ids the DAL refuses with a UsingError violation are still
			// referenced elsewhere.
			if (businessResult.IsSuccess && toDelete.Any())
			{
				BusinessResult result2 = new BusinessResult();
				motivaDalService.DeleteMotivations(motivationFilter, toDelete, result2);
				if (result2.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null && result2.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
				{
					List<Guid> linkedEntityIds = new List<Guid>();
					// Each refused id comes from the violation's EntityRefKey entry named Id.
					// Those rows are reloaded at LEVEL_0 in linked-entities mode and returned in
					// EntitiesToAdd. Their violations are not merged, so the batch continues; any
					// other delete outcome is merged as it is.
					foreach (BusinessViolation item in result2.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
						linkedEntityIds.Add((Guid) item.EntityRefKey["Id"]);
					BusinessResult businessResult3 = new BusinessResult();
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.LOAD_LINKED_ENTITIES_MODE;
					SyncFilter syncFilter = syncContext.Parameters;
					syncFilter.IdsToLoad = linkedEntityIds;
					MotivationFilter filter = new MotivationFilter() { LoadingLevel = LoadingLevel.LEVEL_0 , FilterInfoLevels = motivationFilter.FilterInfoLevels , SyncFilter = syncFilter };
					MotivationCollection entitiesToUpdate = motivaDalService.LoadMotivations(filter, linkedEntityIds, businessResult3);
					// Loading mode is put back to NORMAL before any further DAL call in this run.
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.NORMAL;
					businessResult.Merge(businessResult3);
					result.EntitiesToAdd = entitiesToUpdate;
				}
				else
					businessResult.Merge(result2);
			}

			if (businessResult.IsSuccess && addedIds != null && addedIds.Any())
            {
				// Asks which of the incoming insert ids already exist in the Id column of
				// PV.Motivation.
				existingIdsAdded = new CommonRuleService().GetExistingIds(addedIds, "PV.Motivation", "Id", null, businessResult2);
				businessResult.Merge(businessResult2);
			}

			if (businessResult.IsSuccess && existingIdsAdded != null && existingIdsAdded.Any())
			{
				// AddRange must run before RemoveAll, or the existing items are dropped instead of
				// moved. Example: toInsert {A, B} with B already stored becomes toInsert {A}, and
				// toUpdate gains B.
				toUpdate.AddRange(toInsert.Where(item => existingIdsAdded.Contains(item.Id)));
				toInsert.RemoveAll(item => existingIdsAdded.Contains(item.Id));
			}

			if (businessResult.IsSuccess && toInsert.Any())
			{
				businessResult2 = new BusinessResult();
				motivaDalService.AddMotivations(motivationFilter, toInsert, businessResult2);
				businessResult.Merge(businessResult2);
			}

			if (businessResult.IsSuccess && toUpdate.Any())
			{
				businessResult2 = new BusinessResult();
				motivaDalService.UpdateMotivations(motivationFilter, toUpdate, businessResult2);
				businessResult.Merge(businessResult2);
			}

			// The counts come from the list sizes whatever happened above, so DeletedEntitiesCount
			// is the number of ids received, including any refused as still referenced.
			result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			result.SynchronizedElementsInfos.AddedEntitiesCount = toInsert.Count;
			result.SynchronizedElementsInfos.DeletedEntitiesCount = toDelete.Count;
			result.SynchronizedElementsInfos.UpdatedEntitiesCount = toUpdate.Count;

			return result;
		}

		#endregion
	}
}
