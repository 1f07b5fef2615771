using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	/// <summary>
	/// Sync Fertilizer Data Set Service.
	/// </summary>
	public class SyncFertilizerDataSetService : SyncServiceBase, ISyncFertilizerDataSetService
	{
		#region Load data

		/// <summary>
		/// Loads the data from server.
		/// </summary>
		/// <param name="syncContext">The sync context.</param>
		/// <param name="addedEntities">The added entities.</param>
		/// <param name="updatedEntities">The updated entities.</param>
		/// <param name="deletedEntityIds">The deleted entities ids.</param>
		/// <param name="businessResult">The business result.</param>
		/// <returns></returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			// Every out parameter is assigned before any early exit, so callers always get
			// non-null added and updated collections even when a later load step records
			// violations.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			FertilizerDataSetCollection deletedFertilizerDataSets = null;
			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			var filter = new FertilizerDataSetFilter
			{
				SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.FilterTable
			};
			// The server-side load must also return records hidden from lists, otherwise a client
			// would never receive them.
			filter.SyncFilter.OnlyVisibleInList = false;

			// The DAL reads the action and loading mode from this shared static context, so
			// SyncAction has to be set before each load call and the matching Last*EntityId read
			// back straight after it.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

			addedEntities = new FertilizerDataSetDalService().LoadFertilizerDataSets(filter, null, businessResult);
			if (addedEntities == null)
			{
				addedEntities = new FertilizerDataSetCollection();
			}

			// The last-seen id is copied back into the caller's context so the next sync resumes
			// after the records already sent.
			syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

			// Each later phase runs only while the result has no violations; on failure the
			// updated and deleted outputs stay null.
			if (!businessResult.HasViolations())
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
				updatedEntities = new FertilizerDataSetDalService().LoadFertilizerDataSets(filter, null, businessResult);
				if (updatedEntities == null)
				{
					updatedEntities = new FertilizerDataSetCollection();
				}

				syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
			}

			if (!businessResult.HasViolations())
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
				deletedFertilizerDataSets = new FertilizerDataSetDalService().LoadFertilizerDataSets(filter, null, businessResult);
				// Unlike the add and update loads, this one gets no null fallback, so it relies on
				// the DAL returning a collection.
				deletedEntityIds = deletedFertilizerDataSets.Select(dataSet => dataSet.Id).ToList();
				syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
			}

			return syncContext;
		}

		#endregion Load data

		#region Update data

		/// <summary>
		/// Updates the data into server.
		/// </summary>
		/// <param name="syncContext">The sync context.</param>
		/// <param name="addedEntities">The added entities.</param>
		/// <param name="updatedEntities">The updated entities.</param>
		/// <param name="deletedEntityIds">The deleted entities ids.</param>
		/// <param name="switchedEntityIds">The switched entities ids.</param>
		/// <param name="businessResult">The business result.</param>
		/// <returns></returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			var updateResult = new UpdateDataResult();

			// The incoming sequences are copied into new collections, so the Remove and AddRange
			// calls below never change the caller's added or updated enumerables.
			var addedFertilizerDataSets = new FertilizerDataSetCollection(addedEntities.Cast<FertilizerDataSet>());
			var updatedFertilizerDataSets = new FertilizerDataSetCollection(updatedEntities.Cast<FertilizerDataSet>());
			var deletedFertilizerDataSetIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
			var filter = new FertilizerDataSetFilter
			{
				FilterInfoLevels = FilterInfoLevels.FilterTable,
				DataKinds = DataKinds.FormComplete
			};
			var fertilizerRuleService = new FertilizerRuleService();

			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// The caller kind is set before any DAL call so that later writes run as a sync
			// caller.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

			if (deletedFertilizerDataSetIds.Count > 0)
			{
				// Deletes run first and do not stop the run when they fail; the adds and updates
				// further down are skipped once IsSuccess is false.
				FertilizerDataSetDalService.Delete(new List<Guid>(deletedFertilizerDataSetIds), null, businessResult);
			}
			// Added records the server already knows move into the update list before the orphan
			// check, so they are updated instead of inserted twice.
			CheckIfAddedFDSAlreadyExist(addedFertilizerDataSets, updatedFertilizerDataSets, businessResult);
			// Added records whose fertilizer does not exist are dropped silently and never counted
			// as added.
			CheckLinkedData(addedFertilizerDataSets, businessResult);

			// Quantity-only syncs skip switch detection and recalculation checks, because those do
			// not affect nutrient data.
			if (syncContext.DataKind != DataKinds.Quantities)
			{
				CheckFDSToSwitch(syncContext, addedFertilizerDataSets, updateResult, businessResult);
				if (!businessResult.IsSuccess)
				{
					return null;
				}
				// This is given the original enumerables, so records moved or dropped by the
				// checks above are still reported here.
				CheckFertiCalcNeed(addedEntities, updatedEntities, businessResult, fertilizerRuleService);
				if (!businessResult.IsSuccess)
				{
					return null;
				}
			}

			if (businessResult.IsSuccess && updatedFertilizerDataSets.Count > 0)
			{
				var updateBR = new BusinessResult();
				// The update and add calls each get their own result, which is then merged so the
				// next step can see failures from both.
				FertilizerDataSetDalService.UpdateFertilizerDataSets(new FertilizerDataSetCollection(updatedFertilizerDataSets), null, updateBR);
				businessResult.Merge(updateBR);
			}
			if (businessResult.IsSuccess && addedFertilizerDataSets.Count > 0)
			{
				var addBr = new BusinessResult();
				new FertilizerDataSetDalService().AddFertilizerDataSets(new FertilizerDataSetCollection(addedFertilizerDataSets), filter, null, addBr);
				businessResult.Merge(addBr);
			}
			if (businessResult.IsSuccess && switchedEntityIds != null && switchedEntityIds.Count > 0)
			{
				SwitchFDS(switchedEntityIds, businessResult);
			}

			// These counts are taken after the merging and filtering, so they can differ from the
			// sizes of the incoming lists.
			updateResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
			{
				AddedEntitiesCount = addedFertilizerDataSets.Count,
				DeletedEntitiesCount = deletedFertilizerDataSetIds.Count,
				UpdatedEntitiesCount = updatedFertilizerDataSets.Count,
			};
			return updateResult;
		}

		#endregion Update data

		#region Check

		/// <summary>
		/// Checks the fds to switch.
		/// </summary>
		/// <param name="syncContext">The sync context.</param>
		/// <param name="addedFertilizerDataSets">The added fertilizer data sets.</param>
		/// <param name="result">The updated result.</param>
		/// <param name="br">The br.</param>
		private static void CheckFDSToSwitch(SyncContext syncContext, FertilizerDataSetCollection addedFertilizerDataSets, UpdateDataResult result, BusinessResult br)
		{
			// Conflict-resolution passes skip recognition, so ids already switched are not matched
			// again.
			if (!syncContext.IsUpdatingConflictedData)
			{
				IEnumerable<FertilizerDataSet> fdsWithHarvestYear = addedFertilizerDataSets.Where(item => item.HarvestYearId != null);

				if (fdsWithHarvestYear.Any())
				{
					BusinessResult<List<RecognizeIds>> recognizedBr = FertilizerDataSetRuleService.Recognize(fdsWithHarvestYear);
					
					br.Merge(recognizedBr);
					if (!br.IsSuccess)
					{
						return;
					}
					if (recognizedBr.Value.Count > 0)
					{
						// Sync loading
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.BySchema;
						FertilizerDataSetCollection loadFDSResult =
							new FertilizerDataSetDalService().LoadFertilizerDataSets(
								new FertilizerDataSetFilter { Ids = new HashSet<Guid>(recognizedBr.Value.Select(item => item.IdThatReplace)) }, null, br);
						if (!br.IsSuccess)
						{
							return;
						}
						if (loadFDSResult is { Count: > 0 })
						{
							// This may throw when the loaded rows do not match the recognized ids
							// one-to-one.
							ComputeFDSToSwitch(addedFertilizerDataSets, result, recognizedBr, loadFDSResult);
						}
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.ByLine;
					}
				}
			}
		}

		/// <summary>
		/// Computes the fds to switch.
		/// </summary>
		/// <param name="addedFertilizerDataSets">The added fertilizer data sets.</param>
		/// <param name="result">The updated result.</param>
		/// <param name="recognizeBR">The recognize BR.</param>
		/// <param name="loadFDSResult">The load FDS result.</param>
		/// <exception cref="System.InvalidOperationException">Nb de teneurs à switcher différents du nb de teneurs chargées.</exception>
		private static void ComputeFDSToSwitch(FertilizerDataSetCollection addedFertilizerDataSets, UpdateDataResult result, BusinessResult<List<RecognizeIds>> recognizeBR, FertilizerDataSetCollection loadFDSResult)
		{
			// A union that has the same size as both lists means every replacing id was loaded
			// once with no extras. For example, 3 recognized and 3 loaded with matching ids gives
			// a union of 3; a single missing row gives a union of 4.
			List<Guid> allExistingAndAddedIds = recognizeBR.Value.Select(item => item.IdThatReplace).Union(loadFDSResult.Select(item => item.Id)).ToList();
			if (recognizeBR.Value.Count != loadFDSResult.Count ||
				allExistingAndAddedIds.Count != recognizeBR.Value.Count ||
				allExistingAndAddedIds.Count != loadFDSResult.Count)
			{
				throw new InvalidOperationException("Nb de teneurs à switcher différents du nb de teneurs chargées.");
			}

			// The old client id maps to the server id, so the client switches its references; the
			// server records are returned to be added on the client.
			result.EntityIdsToSwitch = recognizeBR.Value.ToDictionary(item => (object)item.IdToReplace, item => (object)item.IdThatReplace);
			result.EntitiesToAdd = loadFDSResult;
			// Recognized records are removed from the added list so the server does not insert a
			// duplicate of a data set it already has.
			addedFertilizerDataSets.RemoveAll(item => recognizeBR.Value.Select(e => e.IdToReplace).Contains(item.Id));
		}

		/// <summary>
		/// Removes the added fertilizer data sets whose fertilizer doesn't exist in database.
		/// </summary>
		private static void CheckLinkedData(FertilizerDataSetCollection addedFertilizerDataSets, BusinessResult br)
		{
			// The ids checked here are fertilizer ids, not data-set ids; Distinct avoids repeating
			// a lookup for a fertilizer shared by several data sets.
			List<Guid> unexistingFertilizerDataSetIds = new CommonRuleService().GetUnexistingIds(addedFertilizerDataSets.Select(item => item.FertilizerId).Distinct().ToList(), "PV.Fertilizer", "FertilizerId", null, br);
			if (br.IsSuccess && unexistingFertilizerDataSetIds is { Count: > 0 })
			{
				addedFertilizerDataSets.RemoveAll(item => unexistingFertilizerDataSetIds.Contains(item.FertilizerId));
			}
		}

		/// <summary>
		/// Checks if the add dataset already exist on dataset in database.
		/// </summary>
		private static void CheckIfAddedFDSAlreadyExist(FertilizerDataSetCollection addedFertilizerDataSets, FertilizerDataSetCollection updatedFertilizerDataSets, BusinessResult br)
		{
			if (addedFertilizerDataSets.Count > 0)
			{
				var existingFertilizerDataSetIds = new CommonRuleService().GetExistingIds(addedFertilizerDataSets.Select(item => item.Id).ToList(), "PV.FertilizerDataSet", "Id", null, br);
				if (!br.HasViolations() && existingFertilizerDataSetIds is { Count: > 0 })
				{
					// The records are copied to the update list before RemoveAll runs; reversing
					// the order would lose them.
					updatedFertilizerDataSets.AddRange(addedFertilizerDataSets.Where(item => existingFertilizerDataSetIds.Contains(item.Id)));
					addedFertilizerDataSets.RemoveAll(item => existingFertilizerDataSetIds.Contains(item.Id));
				}
			}
		}

		/// <summary>
		/// Checks if fertilizer calc are needed for component data sets.
		/// </summary>
		/// <param name="addedEntities">Added fertilizer data sets.</param>
		/// <param name="updatedEntities">Updated fertilizer data sets.</param>
		/// <param name="br">Business result.</param>
		/// <param name="fertilizerRuleService">Fertilizer rule service.</param>
		private static void CheckFertiCalcNeed(IEnumerable addedEntities, IEnumerable updatedEntities, BusinessResult br, FertilizerRuleService fertilizerRuleService)
		{
			foreach (FertilizerDataSet entity in updatedEntities)
			{
				br.Merge(fertilizerRuleService.CheckFertiCalcNeedForComponentDataSets(entity));
			}
			AddFertiCalcForAddedComponentDataSets(addedEntities, br);
		}

		/// <summary>
		/// Deletes the fertilizer data sets replaced by the switched ones.
		/// </summary>
		private static void SwitchFDS(Dictionary<object, object> switchedEntityIds, BusinessResult br)
		{
			var recognizedIdsToDelete = new List<RecognizeIds>();
			// The keys and values are cast to Guid, so any other key type throws
			// InvalidCastException.
			foreach (var switchId in switchedEntityIds)
			{
				recognizedIdsToDelete.Add(new RecognizeIds
				{
					IdToReplace = (Guid)switchId.Key,
					IdThatReplace = (Guid)switchId.Value
				});
			}
			// Only the replaced client ids are deleted; the replacing ids stay in place.
			FertilizerDataSetDalService.Delete(recognizedIdsToDelete.Select(item => item.IdToReplace).ToList(), null, br);
		}
		#endregion Check

		#region Synchronization functions

		private static void AddFertiCalcForAddedComponentDataSets(IEnumerable addedEntities, BusinessResult businessResult)
		{
			foreach (FertilizerDataSet fertilizerDataSet in addedEntities)
			{
				// Every added data set raises one warning, with no deduplication per fertilizer.
				businessResult.AddWarning<BusinessErrorKindsPV.Sync.FertiRef>(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForFertilizer, "Core.Supply.Fertilizer.Message.FertiCalcNeededWarning", fertilizerDataSet.FertilizerId.ToString());
			}
		}

		#endregion Synchronization functions

		#region Icon Tools functions

		/// <summary>
		/// Adds the join C truc table. Syntax SQL, static sql filter, third.
		/// </summary>
		/// <param name="syncContext">The sync context.</param>
		/// <returns></returns>
		public static string AddJoinCTTable(SyncContext syncContext)
		{
			return "   INNER JOIN PV.Fertilizer ON (PV.FertilizerDataSet.FertilizerSupplyId = PV.Fertilizer.FertilizerId AND PV.FertilizerDataSet.DomainId = PV.Fertilizer.DomainId)";
		}

		/// <summary>
		/// Adds the filter C truc table. Syntax SQL in Table from filter C.
		/// </summary>
		/// <param name="syncContext">The sync context.</param>
		/// <returns></returns>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Fertilizer", true);
		}
		#endregion
	}
}
