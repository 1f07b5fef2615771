/*
 * Synchronizes fertilizer records between a sync peer and the PV.Fertilizer table. LoadData reads
 * the added, updated and deleted fertilizers through FertilizerDalService, running one load per
 * kind and writing the advanced markers back into the SyncContext. UpdateData applies what a peer
 * sent: it deletes ids, turns received adds that already exist into updates, optionally associates
 * referential supplies, and renames unicity clashes. It drops entities whose linked data is gone
 * or that are in use, then updates and adds through the DAL, and returns entities to send back
 * plus counts. Both methods publish the context on the static
 * SyncSqlQueryService.CurrentSyncContext and switch its SyncAction or LoadingMode around the
 * loads. AddFilterCTTable only builds the farm-group filter queries for this table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	using Fertilizer = Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer;

	/// <summary>
	/// Context : Supply
	/// </summary>
	public class SyncFertilizerService : SyncServiceBase, ISyncFertilizerService
	{

		/// <summary>
		/// Get data of entities in parameter
		/// </summary>
		/// <param name="syncContext">Sync context</param>
		/// <param name="addedEntities">Added entities</param>
		/// <param name="updatedEntities">Updated entities</param>
		/// <param name="deletedEntityIds">Deleted entities Id</param>
		/// <param name="businessResult">Result</param>
		/// <returns>syncContext</returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			// Every later step dereferences the context, so it is checked first.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			BusinessResult<FertilizerCollection> loadFertilizersResult;
			FertilizerCollection loadedEntities;
			FertilizerDalService dalService;
			FertilizerFilter loadFertilizerFilter;

			dalService = new FertilizerDalService();
			// Out parameters must be assigned before returning, so each starts empty; a kind that
			// is not loaded comes back as an empty collection or list.
			addedEntities = new FertilizerCollection();
			updatedEntities = new FertilizerCollection();
			deletedEntityIds = new List<Guid>();
			businessResult = new BusinessResult();
			// One filter serves all three loads, and only the SyncAction set on the shared context
			// differs between them; it keeps entries visible in lists and converts units to server
			// form.
			loadFertilizerFilter = new FertilizerFilter
			{
				SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.AllFilterInfos,
				FertilizerInfoLevels = FertilizerInfoLevels.AllFertilizerInfos,
				DefaultFilterSettings = new DefaultFilterSettings
				{
					DisplayOnlyVisibleInList = true
				},
				UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.ConvertedToServer,
			};
			// The context is published on the static service before any load, and the conditions
			// below read their markers from it.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// A null marker means this kind is not requested, so added fertilizers are loaded only
			// when LastAddedEntityId has a value.
			if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.IncrementNewEntities;
				loadFertilizersResult = dalService.LoadFertilizers(loadFertilizerFilter);
				businessResult.Merge(loadFertilizersResult);
				addedEntities = loadFertilizersResult.Value;
				// Copies back whatever marker value the load left, so the caller can resume from
				// it on the next call.
				syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
			}
			// Once a load has recorded a violation, the remaining kinds are skipped and their out
			// values stay empty.
			if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.IncrementUpdatedEntities;
				loadFertilizersResult = dalService.LoadFertilizers(loadFertilizerFilter);
				businessResult.Merge(loadFertilizersResult);
				updatedEntities = loadFertilizersResult.Value;
				syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
			}
			if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.IncrementDeletedEntities;
				loadFertilizersResult = dalService.LoadFertilizers(loadFertilizerFilter);
				businessResult.Merge(loadFertilizersResult);
				loadedEntities = loadFertilizersResult.Value;
				// For deletions only the ids are returned, projected from the loaded fertilizers.
				deletedEntityIds = loadedEntities.Select(fertilizer => fertilizer.Id).ToList();
				syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
			}
			// The same context instance is returned, carrying the copied markers.
			return syncContext;
		}

		/// <summary>
		/// Update data from entities
		/// </summary>
		/// <param name="syncContext">Synchronization context</param>
		/// <param name="addedEntities">Entities to add</param>
		/// <param name="updatedEntities">Entities to update</param>
		/// <param name="deletedEntityIds">Entities ids to delete</param>
		/// <param name="switchedEntityIds">Switched entities ids</param>
		/// <param name="businessResult">Result</param>
		/// <returns>Result</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			businessResult = new BusinessResult();
			BusinessResult<FertilizerCollection> loadFertilizerResult;
			BusinessResult updateResult;
			UpdateDataResult syncResult = new UpdateDataResult();
			// The untyped inputs are cast when ToList enumerates them, so an element of another
			// type throws InvalidCastException here.
			FertilizerCollection receivedAddedEntities = new FertilizerCollection(addedEntities.Cast<Fertilizer>().ToList());
			FertilizerCollection receivedUpdatedEntities = new FertilizerCollection(updatedEntities.Cast<Fertilizer>().ToList());
			List<Guid> receivedDeletedEntitiesIds = deletedEntityIds.Cast<Guid>().ToList();
			// Server-side fertilizers that the sender must recreate, because their deletion was
			// refused, end up in this collection; the next one holds those sent back as updates.
			FertilizerCollection existingFertilizerToAdd = new FertilizerCollection();
			FertilizerCollection existingFertilizerToUpdate = new FertilizerCollection();
			// Ids of received adds discarded because their linked data is gone; returned as
			// EntityIdsToDelete so the sender can remove them.
			List<Guid> discardedAddedEntitiesIds = new List<Guid>();
			// Snapshot taken before any reclassification, so later RemoveAll calls on the received
			// lists do not shrink it; it feeds the farm-group load and the unicity check.
			FertilizerCollection allModifiedEntities = new FertilizerCollection(receivedAddedEntities.Union(receivedUpdatedEntities));
			// Used for every DAL delete, update and add below; its IdsToLoad list, empty at first,
			// collects ids whose stored version must be reloaded and sent back.
			FertilizerFilter fertilizerFilter = new FertilizerFilter
			{
				FilterInfoLevels = FilterInfoLevels.AllFilterInfos,
				SyncFilter = new SyncFilter
				{
					IdsToLoad = new List<Guid>()
				},
				UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.ConvertedToServer,
			};
			FertilizerCollection loadedFertilizers;
			FertilizerFilter loadFertilizersFilter;
			CommonRule commonRule = new CommonRule();
			CommonRuleService commonRuleService = new CommonRuleService();
			FertilizerRuleService fertilizerRuleService = new FertilizerRuleService();
			FertilizerHelperService fertilizerHelperService = new FertilizerHelperService();
			SyncFertilizerRuleService fertilizerSyncRuleService = new SyncFertilizerRuleService();
			FertilizerDalService dalService = new FertilizerDalService();
			string oldName;
			// Ensures the not-associated message is added at most once per call.
			bool isRecognitionInfoMessageToAdd = false;

			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Marks the service context as called by sync until it is set back to None before the
			// result is built.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;
			BusinessResult<SetReferentialAssociationResult> avoidReferentialErrorResult;
			//---------------------------------------------------------------------------------
			//   Delete entities
			//---------------------------------------------------------------------------------
			if (receivedDeletedEntitiesIds.IsNotNullOrEmpty())
			{
				BusinessResult deleteResult = new BusinessResult();
				// Keeps only ids still present in PV.Fertilizer; the filtered list is also what
				// DeletedEntitiesCount reports.
				receivedDeletedEntitiesIds = commonRuleService.GetExistingIds(receivedDeletedEntitiesIds, "PV.Fertilizer", "FertilizerId", null, deleteResult);
				businessResult.Merge(deleteResult);
				if (businessResult.IsSuccess)
				{
					deleteResult = dalService.DeleteFertilizers(new List<Guid>(receivedDeletedEntitiesIds), fertilizerFilter);
					// Using errors are kept out of the result: a fertilizer still referenced does
					// not fail the sync but is sent back for recreation.
					businessResult.MergeExcept(deleteResult, BusinessErrorKindsPV.EntityRef.UsingError);
					if (deleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null && deleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
					{
						List<Guid> fertilizerIdsToRecreate = new List<Guid>();
						foreach (BusinessViolation violation in deleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
						{
							// The violation's EntityRefKey holds the refused fertilizer's id under
							// "Id".
							fertilizerIdsToRecreate.Add((Guid)violation.EntityRefKey["Id"]);
						}
						//This fertilizer is used, so it cannot be deleted. It need to be recreated
						receivedDeletedEntitiesIds.RemoveAll(item => fertilizerIdsToRecreate.Contains(item));

						deleteResult = new BusinessResult();
						// This load runs in LoadConflictedData mode, and Normal is restored right
						// after it.
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.LoadConflictedData;
						// The ids are written into the caller's sync parameters, which the load
						// filter uses as its SyncFilter; they remain set on the context
						// afterwards.
						syncContext.Parameters.IdsToLoad = fertilizerIdsToRecreate;
						loadFertilizersFilter = new FertilizerFilter
						{
							FilterInfoLevels = fertilizerFilter.FilterInfoLevels,
							FertilizerInfoLevels = FertilizerInfoLevels.AllFertilizerInfos,
							SyncFilter = syncContext.Parameters,

						};
						fertilizerFilter.SyncFilter.CompanyIds = null;
						fertilizerFilter.SyncFilter.FarmGroupIds = null;
						loadFertilizersFilter.UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.ConvertedToServer;
						loadFertilizerResult = dalService.LoadFertilizers(loadFertilizersFilter);
						// These fertilizers are returned as EntitiesToAdd so the sender recreates
						// them.
						existingFertilizerToAdd = loadFertilizerResult.Value;
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

						businessResult.Merge(deleteResult);
					}
				}
			}
			// Received adds whose id already exists in the table are reclassified below.
			List<Guid> existingFertilizerIds = null;
			var addedEntityIds = receivedAddedEntities.Select(item => item.Id).ToList();
			if (addedEntityIds != null && addedEntityIds.Any())
			{
				var existingResult = new BusinessResult();
				existingFertilizerIds = new CommonRuleService().GetExistingIds(addedEntityIds, "PV.Fertilizer", "FertilizerId", null, existingResult);
				businessResult.Merge(existingResult);
			}
			if (businessResult.IsSuccess && existingFertilizerIds != null && existingFertilizerIds.Any())
			{
				// Example: adds A and B with A already stored leave updates gaining A and adds
				// holding only B.
				receivedUpdatedEntities.AddRange(receivedAddedEntities.Where(item => existingFertilizerIds.Contains(item.Id)));
				receivedAddedEntities.RemoveAll(item => existingFertilizerIds.Contains(item.Id));
			}

			//Associate referential supply
			if (businessResult.IsSuccess && syncContext.IsUpdatingConflictedData == false && syncContext.DataKind != DataKinds.Full && syncContext.Parameters.RecognizeReferentialAssociation == true)
			{
				foreach (Fertilizer fertilizer in receivedAddedEntities)
				{
					avoidReferentialErrorResult = fertilizerHelperService.SetReferentialAssociation(fertilizer);
					businessResult.Merge(avoidReferentialErrorResult);
					if (businessResult.IsSuccess == false)
					{
						break;
					}
					else if (avoidReferentialErrorResult.Value == SetReferentialAssociationResult.Associated)
					{
						// An associated fertilizer is also returned to the sender as an update,
						// with an info message, while it stays in the add list.
						existingFertilizerToUpdate.Add(fertilizer);
						fertilizerSyncRuleService.AddBusinessSyncMessage(fertilizer, new SyncFertilizerMessageParameters()
						{
							MessageId = string.Empty,
							ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.AssociatedReferentialSupply
						}, null, businessResult);
					}
					else if (isRecognitionInfoMessageToAdd == false)
					{
						// A blank fertilizer is passed so the single not-associated message refers
						// to no particular entity.
						Fertilizer emptyFertilizer = new Fertilizer();
						fertilizerSyncRuleService.AddBusinessSyncMessage(emptyFertilizer, new SyncFertilizerMessageParameters()
						{
							MessageId = string.Empty,
							ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.NotAssociatedReferentialSupply
						}, null, businessResult);
						isRecognitionInfoMessageToAdd = true;
					}
				}
			}

			//---------------------------------------------------------------------------------
			//   Update entities
			//---------------------------------------------------------------------------------

			if (businessResult.IsSuccess && syncContext.DataKind != DataKinds.Full)
			{
				updateResult = new BusinessResult();

				//---------------------------------------------------------------------------------
				//   Remove modified entities that are not existing in database anymore
				//---------------------------------------------------------------------------------
				List<Guid> unexistingIds = commonRuleService.GetUnexistingIds(receivedUpdatedEntities.Select(item => item.Id).ToList(), "PV.Fertilizer", "FertilizerId", null, updateResult);
				businessResult.Merge(updateResult);
				if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
				{
					foreach (Guid unExistingFertilizerId in unexistingIds)
					{
						// A match exists because the unexisting ids were computed from this same
						// list.
						Fertilizer deletedFertilizer = receivedUpdatedEntities.First(item => item.Id == unExistingFertilizerId);
						//Info message to indicate user that an entity has been modified, then deleted
						fertilizerSyncRuleService.AddBusinessSyncMessage(deletedFertilizer, new SyncFertilizerMessageParameters()
						{
							MessageId = "Core.Supply.Fertilizer.Message.ShortFertilizerSyncMessage",
							ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
						}, null, businessResult);
					}
					receivedUpdatedEntities.RemoveAll(item => unexistingIds.Contains(item.Id));
				}
				// The unicity check and rename run only when not already resolving conflicted
				// data.
				if (!syncContext.IsUpdatingConflictedData)
				{
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.LoadConflictedData;
					// Collects the farm group of each modified fertilizer that has one, so stored
					// fertilizers of those groups can be loaded in conflict mode; FarmGroupIds
					// stays null when none has one.
					loadFertilizersFilter = new FertilizerFilter
					{
						SyncFilter = new SyncFilter(),
						FilterInfoLevels = FilterInfoLevels.AllFilterInfos
					};
					foreach (Fertilizer fertilizer in allModifiedEntities)
					{
						if (fertilizer.Description.FarmGroupId.IsNotNullOrEmpty())
						{
							if (loadFertilizersFilter.SyncFilter.FarmGroupIds == null)
							{
								loadFertilizersFilter.SyncFilter.FarmGroupIds = new List<Guid>();
							}
							loadFertilizersFilter.SyncFilter.FarmGroupIds.Add((Guid)fertilizer.Description.FarmGroupId);
						}
					}
					loadFertilizerResult = dalService.LoadFertilizers(loadFertilizersFilter);
					loadedFertilizers = loadFertilizerResult.Value;
					businessResult.Merge(loadFertilizerResult);
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

					//Check unicity with all in memory
					FertilizerCollection fertilizersToCheck = new FertilizerCollection();
					// The received and stored fertilizers together form the pool that SetUnicity
					// renames against.
					fertilizersToCheck.AddRange(allModifiedEntities);
					fertilizersToCheck.AddRange(loadedFertilizers);
					// The UnicityCheck runs on the received fertilizers only; unicity violations
					// are not merged, so they cause renames rather than failure, while other
					// violations stop the sync.
					BusinessResult fertilizerCheckForErrors = fertilizerRuleService.CheckFertilizers(allModifiedEntities, FertilizerInfoLevels.UnicityCheck, false);
					businessResult.MergeExcept(fertilizerCheckForErrors, BusinessErrorKindsPV.FieldRef.Unicity);
					if (businessResult.IsSuccess)
					{
						foreach (Fertilizer fertilizer in allModifiedEntities)
						{
							if (SupplyRule<Fertilizer>.HasSupplyViolation(fertilizerCheckForErrors, fertilizer))
							{
								// The name before renaming is kept for the info message.
								oldName = fertilizer.SupplyDescription.Name;
								fertilizerRuleService.SetUnicity(new FertilizerCollection { fertilizer }, fertilizersToCheck);
								if (businessResult.IsSuccess)
								{
									// The fertilizer has been recognize by Sync, but not by device
									var previousFertilizer = existingFertilizerToUpdate.FirstOrDefault(item => item.Id == fertilizer.Id);
									if (previousFertilizer != null)
									{
										existingFertilizerToUpdate.Remove(previousFertilizer);
									}
									existingFertilizerToUpdate.Add(fertilizer);

									//Info
									if (fertilizer.Description.FarmGroupId.HasValue)
									{
										fertilizerRuleService.SyncFertilizerRuleService.AddBusinessSyncMessage(fertilizer, new SyncFertilizerMessageParameters()
										{
											MessageId = "Core.Supply.Fertilizer.Message.RenamedExistingFertilizerWithFarmGroupNameSyncMessage",
											ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting,
											OldValue = oldName
										}, null, businessResult);
									}
									else
									{
										fertilizerRuleService.SyncFertilizerRuleService.AddBusinessSyncMessage(fertilizer, new SyncFertilizerMessageParameters()
										{
											MessageId = "Core.Supply.Fertilizer.Message.RenamedExistingFertilizerNameSyncMessage",
											ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting,
											OldValue = oldName
										}, null, businessResult);
									}
								}

							}
						}
					}

				}
				// Received adds reported with DescriptionDataDeleted are discarded; the Contains
				// check keeps each id once in the discarded list.
				updateResult = fertilizerRuleService.CheckLinkedData(new FertilizerCollection(receivedAddedEntities.Cast<Fertilizer>()));
				if (updateResult.HasViolations())
				{
					//Concerned entities are deleted
					businessResult.Merge(updateResult);
					foreach (Guid fertilizerId in commonRule.GetViolatedEntityIds(updateResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
					{
						if (discardedAddedEntitiesIds.Contains(fertilizerId) == false)
						{
							discardedAddedEntitiesIds.Add(fertilizerId);
							receivedAddedEntities.RemoveAll(item => item.Id == fertilizerId);
						}
					}
				}
				// Received updates reported with DescriptionDataDeleted are not applied; their ids
				// are queued so the stored version is reloaded and sent back.
				updateResult = fertilizerRuleService.CheckLinkedData(new FertilizerCollection(receivedUpdatedEntities.Cast<Fertilizer>()));
				if (updateResult.HasViolations())
				{
					//Concerned entities are deleted and added again
					businessResult.Merge(updateResult);
					foreach (Guid fertilizerId in commonRule.GetViolatedEntityIds(updateResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
					{
						receivedUpdatedEntities.RemoveAll(item => item.Id == fertilizerId);
						if (fertilizerFilter.SyncFilter.IdsToLoad.Contains(fertilizerId) == false)
						{
							fertilizerFilter.SyncFilter.IdsToLoad.Add(fertilizerId);
						}
					}
				}
				if (!syncContext.IsUpdatingConflictedData)
				{
					//Delete clients fertilizers that are marked by the server as used
					if (!(syncContext.FarmGroupMerged && ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Multisite))
					{
						updateResult = fertilizerRuleService.CheckFertilizerUsed(receivedUpdatedEntities, null);
						if (updateResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply) != null &&
							updateResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply).Any())
						{
							businessResult.Merge(updateResult);
							foreach (BusinessViolation violation in updateResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply))
							{
								// Each ActionUsedSupply id is queued for reload; duplicates are
								// removed by Distinct before the load.
								Guid fertilizerId = (Guid)violation.EntityRefKey["Id"];
								fertilizerFilter.SyncFilter.IdsToLoad.Add(fertilizerId);
							}
						}
					}
				}
				if (fertilizerFilter.SyncFilter.IdsToLoad != null && fertilizerFilter.SyncFilter.IdsToLoad.Any())
				{
					// Anything queued for reload is not applied from the sender's copy.
					receivedUpdatedEntities.RemoveAll(item => fertilizerFilter.SyncFilter.IdsToLoad.Contains(item.Id));
				}
				if (fertilizerFilter.SyncFilter.IdsToLoad != null && fertilizerFilter.SyncFilter.IdsToLoad.Any())
				{
					fertilizerFilter.SyncFilter.IdsToLoad = fertilizerFilter.SyncFilter.IdsToLoad.Distinct().ToList();
					SyncAction previousSyncAction = syncContext.SyncAction;
					// SyncAction is set to None for the id-based load and restored right after, so
					// the load does not run as one of the incremental actions.
					syncContext.SyncAction = SyncAction.None;
					loadFertilizerResult = dalService.LoadFertilizers(fertilizerFilter);
					loadedFertilizers = loadFertilizerResult.Value;
					syncContext.SyncAction = previousSyncAction;
					businessResult.Merge(loadFertilizerResult);
					if (businessResult.IsSuccess && loadedFertilizers != null && loadedFertilizers.Any())
					{
						// A reloaded version replaces any entry already queued with the same id.
						existingFertilizerToUpdate.RemoveAll(item => loadedFertilizers.Select(item1 => item1.Id).Contains(item.Id));
						existingFertilizerToUpdate.AddRange(loadedFertilizers);
					}
				}
				// This iterates the original updatedEntities argument, so every received update is
				// checked, including those dropped above; the foreach cast throws on a
				// non-fertilizer element.
				foreach (Fertilizer fertilizer in updatedEntities)
				{
					updateResult = fertilizerRuleService.CheckFertiCalcNeed(fertilizer);
					businessResult.Merge(updateResult);
				}
			}

			//---------------------------------------------------------------------------------
			//   Apply modifications
			//---------------------------------------------------------------------------------

			//Update Fertilizers
			if (businessResult.IsSuccess && receivedUpdatedEntities.Any())
			{
				// Updates run before adds, each only while no violation has been recorded.
				updateResult = dalService.UpdateFertilizers(receivedUpdatedEntities, fertilizerFilter);
				businessResult.Merge(updateResult);
			}
			if (businessResult.IsSuccess && receivedAddedEntities.Any())
			{
				updateResult = dalService.AddFertilizers(receivedAddedEntities, fertilizerFilter);
				businessResult.Merge(updateResult);
			}

			// Sets the caller kind back to None before the result is built.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

			syncResult.EntitiesToAdd = existingFertilizerToAdd;
			syncResult.EntitiesToUpdate = existingFertilizerToUpdate;
			syncResult.EntityIdsToDelete = discardedAddedEntitiesIds;

			//Update SynchronizedElementsInfos for Sync logging
			syncResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			// Counts come from the lists after filtering; for example, three adds with one already
			// stored and one discarded report one added entity.
			syncResult.SynchronizedElementsInfos.AddedEntitiesCount = receivedAddedEntities.Count;
			syncResult.SynchronizedElementsInfos.DeletedEntitiesCount = receivedDeletedEntitiesIds.Count;
			syncResult.SynchronizedElementsInfos.UpdatedEntitiesCount = receivedUpdatedEntities.Count;

			return syncResult;
		}

		/// <summary>
		/// Add filter to synchronize with One tool tables
		/// </summary>
		/// <param name="syncContext">Sync context</param>
		/// <returns>Queries</returns>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			// Delegates to SyncHelper with the PV.Fertilizer table name and the flag set to true.
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Fertilizer", true);
		}
	}

}
