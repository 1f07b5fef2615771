/*
 * Synchronizes "other supply" records between a sync context and the PV.OtherSupply table.
 * LoadData runs one data-layer load three times, switching the SyncAction on the shared
 * SyncSqlQueryService.CurrentSyncContext between Add, Update and Delete, and collects the added
 * entities, updated entities and deleted ids. UpdateData applies incoming added, updated and
 * deleted sets to the table after checking them against stored rows, referential associations,
 * name unicity, linked data and usage. It returns the entities and ids the other side must apply,
 * with counts. Both methods set the shared static context first, and UpdateData also switches
 * ServiceContextPV.Current.CallerKind to Synchronization until it finishes.
 */
namespace Lanlavik.PV.Core.Supply.OtherSupply
{
	using System;
	using System.Windows;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using System.Transactions;

	using Microsoft.Data.SqlClient;
	using Microsoft.VisualBasic;
	using Microsoft.VisualBasic.CompilerServices;

	using Lanlavik.PV;
	using Lanlavik.Data;
	using Lanlavik.ServiceModel;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Supply;
	using Lanlavik.PV.Common.Supply.OtherSupply;
	using Lanlavik.PV.Common.Sync;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.Data.Internal;
	using Lanlavik.PV.Core.Rules;
	using Lanlavik.PV.Sync;

	/// <summary>
	/// Provides the load and update halves of the sync contract for other supplies, plus the
	/// change-tracking filter queries for their table.
	/// </summary>
	public class SyncOtherSupplyService : SyncServiceBase, ISyncOtherSupplyService
	{
		/// <summary>
		/// Returns the same syncContext it was given, with the last added, updated and deleted
		/// entity ids read back from the shared context after each load. The out values are set to
		/// null and an empty result before any load. Update and Delete phases run only while no
		/// violations have been collected, so a failed phase leaves later outputs null.
		/// </summary>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			BusinessResult<OtherSupplyCollection> loadResult;
			OtherSupplyCollection loadedOtherSupplies = null;

			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			// The filter is identical for all three loads; only the SyncAction set on the shared
			// context changes between them.
			OtherSupplyFilter filter = new OtherSupplyFilter()
			{
				SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.DescriptiveData
			};
			// The shared static context must be set before any LoadOtherSupplies call in this
			// method.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
			loadResult = OtherSupplyDalService.LoadOtherSupplies(filter);
			businessResult.Merge(loadResult);
			addedEntities = loadResult.Value;
			syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

			if (businessResult.HasViolations() == false)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
				loadResult = OtherSupplyDalService.LoadOtherSupplies(filter);
				businessResult.Merge(loadResult);
				updatedEntities = loadResult.Value;
				syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
			}

			if (businessResult.HasViolations() == false)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
				loadResult = OtherSupplyDalService.LoadOtherSupplies(filter);
				businessResult.Merge(loadResult);
				loadedOtherSupplies = loadResult.Value;
				// Select is lazy, so the deleted ids are produced only when the caller enumerates
				// them, from the collection loaded in this phase.
				deletedEntityIds = loadedOtherSupplies.Select(otherSupply => otherSupply.Id);
				syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
			}

			return syncContext;
		}
		/// <summary>
		/// Steps run in a fixed order: deletions, moving added items that already exist into
		/// updates, referential association, dropping updates for vanished rows, unicity renames,
		/// linked-data checks, usage checks, reloading queued ids, then writing updates and finally
		/// adds. Most steps still run after a failure, but writes happen only while the result is
		/// successful.
		/// </summary>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			businessResult = new BusinessResult();
			BusinessResult<OtherSupplyCollection> loadResult;
			BusinessResult loadBusinessResult;
			UpdateDataResult updateDataResult = new UpdateDataResult();
			// Cast throws if an element is not an OtherSupply, and the Guid cast two lines below
			// throws for any non-Guid id.
			OtherSupplyCollection localAddedOtherSupplies = new OtherSupplyCollection(addedEntities.Cast<OtherSupply>().ToList());
			OtherSupplyCollection localUpdatedOtherSupplies = new OtherSupplyCollection(updatedEntities.Cast<OtherSupply>().ToList());
			List<Guid> localDeletedEntityIds = deletedEntityIds.Cast<Guid>().ToList();
			// Snapshot of all incoming entities taken before any reclassification; later moves
			// between the added and updated lists do not change it.
			OtherSupplyCollection localOtherSupplies = new OtherSupplyCollection(localAddedOtherSupplies.Union(localUpdatedOtherSupplies));
			OtherSupplyCollection loadedOtherSupplies;

			OtherSupplyFilter toSynchroOtherSupplyFilter = new OtherSupplyFilter();
			OtherSupplyCollection insertedOtherSupplies = new OtherSupplyCollection();
			OtherSupplyCollection updatedOtherSupplies = new OtherSupplyCollection();
			List<Guid> deletedOtherSupplyIds = new List<Guid>();

			// Its IdsToLoad gathers ids whose stored version must be reloaded and sent back
			// instead of applying the incoming one; the filter is also passed to the delete,
			// update and add calls.
			OtherSupplyFilter webServiceOtherSupplyFilter = new OtherSupplyFilter()
			{
				FilterInfoLevels = FilterInfoLevels.DescriptiveData,
				SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() }
			};
			CommonRule commonRule = new CommonRule();
			CommonRuleService commonRuleService = new CommonRuleService();
			OtherSupplyRuleService otherSupplyRuleService = new OtherSupplyRuleService();
			OtherSupplyHelperService otherSupplyHelperService = new OtherSupplyHelperService();
			SyncOtherSupplyRuleService syncOtherSupplyRuleService = new SyncOtherSupplyRuleService();
			OtherSupplyDalService otherSupplyDalService = new OtherSupplyDalService();

			List<Guid> existingOtherSupplieIds = null;
			List<Guid> addedOtherSupplyIds;
			string oldOtherSupplyName;
			bool isNotAssociatedReferentialGrainAddedToSync = false;
			// Both values are shared state; CallerKind is set back to WebService near the end of
			// the method.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

			//-- Bug #11796 : On créer la pièce à nouveau
			if (localDeletedEntityIds.IsNotNullOrEmpty())
			{
				loadBusinessResult = new BusinessResult();
				// Keeps only ids still present in the table, so ids already gone are neither
				// deleted nor counted in DeletedEntitiesCount.
				localDeletedEntityIds = commonRuleService.GetExistingIds<Guid>(localDeletedEntityIds, "PV.OtherSupply", "SupplyId", null, loadBusinessResult);
				businessResult.Merge(loadBusinessResult);
				if (businessResult.IsSuccess)
				{
					loadBusinessResult = otherSupplyDalService.DeleteOtherSupplies(new List<Guid>(localDeletedEntityIds), webServiceOtherSupplyFilter);
					// UsingError violations, which mean a referenced row could not be deleted, are
					// kept out of the overall result so they do not fail the sync.
					businessResult.MergeExcept(loadBusinessResult, BusinessErrorKindsPV.EntityRef.UsingError);
					if (loadBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null && loadBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
					{
						List<Guid> otherSupplyIdsToRecreate = new List<Guid>();
						foreach (BusinessViolation violation in loadBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
						{
							// Each refused violation must carry a Guid under the "Id" key of
							// EntityRefKey.
							otherSupplyIdsToRecreate.Add((Guid)violation.EntityRefKey["Id"]);
						}
						// Refused ids are removed so the deleted count covers only rows actually
						// deleted.
						localDeletedEntityIds.RemoveAll(delegate(Guid item)
						{
							return otherSupplyIdsToRecreate.Contains(item);
						});
						// The refused rows are loaded with their references so they can be
						// returned as EntitiesToAdd, recreating them on the other side.
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.WithReference;
						SyncFilter tempSyncFilter = syncContext.Parameters;
						{
							var withBlock = tempSyncFilter;
							withBlock.IdsToLoad = otherSupplyIdsToRecreate;
						}

						{
							var withBlock1 = toSynchroOtherSupplyFilter;
							withBlock1.FilterInfoLevels = webServiceOtherSupplyFilter.FilterInfoLevels;
							withBlock1.SyncFilter = tempSyncFilter;
						}
						// Clears the company and farm-group restrictions on the web-service
						// filter, which is later used for the reload and the writes.
						webServiceOtherSupplyFilter.SyncFilter.CompanyIds = null;
						webServiceOtherSupplyFilter.SyncFilter.FarmGroupIds = null;
						loadResult = OtherSupplyDalService.LoadOtherSupplies(toSynchroOtherSupplyFilter);
						insertedOtherSupplies = loadResult.Value;
						// Restored right away so later loads in this method use normal mode unless
						// they set it again.
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
						businessResult.Merge(loadResult);
					}
				}
			}

			addedOtherSupplyIds = localAddedOtherSupplies.Select(item => item.Id).ToList();
			if (addedOtherSupplyIds != null && addedOtherSupplyIds.Any())
			{
				loadBusinessResult = new BusinessResult();
				// Example: added ids {A, B} where A already exists gives {A}; A is then moved to
				// the updates and only B stays an insert.
				existingOtherSupplieIds = commonRuleService.GetExistingIds<Guid>(addedOtherSupplyIds, "PV.OtherSupply", "SupplyId", null, loadBusinessResult);
				businessResult.Merge(loadBusinessResult);
			}
			if (businessResult.IsSuccess && existingOtherSupplieIds != null && existingOtherSupplieIds.Any())
			{
				localUpdatedOtherSupplies.AddRange(localAddedOtherSupplies.Where(item => existingOtherSupplieIds.Contains(item.Id)));
				localAddedOtherSupplies.RemoveAll(item => existingOtherSupplieIds.Contains(item.Id));
			}

			//-- Tache #2822 : moissonneuse industrieuse : on recherche les associations en synchro
			if (businessResult.IsSuccess && syncContext.IsUpdatingConflictedData == false && syncContext.DataKind != DataKinds.Web && syncContext.Parameters.RecognizeReferentialAssociation)
			{
				foreach (OtherSupply otherSupplyIdToSynchronize in localAddedOtherSupplies)
				{
					BusinessResult<SetReferentialAssociationResult> setAssociationResult = otherSupplyHelperService.SetReferentialAssociation(otherSupplyIdToSynchronize);
					businessResult.Merge(setAssociationResult);
					// Stops at the first failing association; items after it are not processed.
					if (businessResult.IsSuccess == false)
					{
						break;
					}
					if (setAssociationResult.Value == SetReferentialAssociationResult.Associated)
					{
						// Associated items are returned in EntitiesToUpdate so the other side
						// receives the referential link.
						updatedOtherSupplies.Add(otherSupplyIdToSynchronize);
						syncOtherSupplyRuleService.AddBusinessSyncMessage(otherSupplyIdToSynchronize, new SyncOtherSupplyMessageParameters() { MessageId = string.Empty, ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.AssociatedReferentialSupply }, null, businessResult);
					}
					else if ((isNotAssociatedReferentialGrainAddedToSync == false))
					{
						// The not-associated message is recorded at most once per call, on a blank
						// entity rather than on the item itself.
						OtherSupply otherSupplyToCreate = new OtherSupply();
						syncOtherSupplyRuleService.AddBusinessSyncMessage(otherSupplyToCreate, new SyncOtherSupplyMessageParameters() { MessageId = string.Empty, ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.NotAssociatedReferentialSupply }, null, businessResult);
						isNotAssociatedReferentialGrainAddedToSync = true;
					}
				}
			}
			loadBusinessResult = new BusinessResult();
			// Updates aimed at rows that no longer exist get a DeletedModified message and are
			// dropped, so they are neither written nor recreated.
			List<Guid> unexistingOtherSupplieIds = commonRuleService.GetUnexistingIds<Guid>(localUpdatedOtherSupplies.Select(item => item.Id).ToList(), "PV.OtherSupply", "SupplyId", null, loadBusinessResult);
			businessResult.Merge(loadBusinessResult);
			if (businessResult.IsSuccess && unexistingOtherSupplieIds != null && unexistingOtherSupplieIds.Any())
			{
				foreach (Guid unExistingOtherSupplyId in unexistingOtherSupplieIds)
				{
					// First cannot miss, because each unexisting id was taken from this same list.
					OtherSupply unexistingOtherSupply = localUpdatedOtherSupplies.First(item => item.Id == unExistingOtherSupplyId);
					syncOtherSupplyRuleService.AddBusinessSyncMessage(unexistingOtherSupply, new SyncOtherSupplyMessageParameters() { MessageId = "Core.Supply.OtherSupply.Message.ShortOtherSupplySyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, null, businessResult);
				}
				localUpdatedOtherSupplies.RemoveAll(item => unexistingOtherSupplieIds.Contains(item.Id));
			}

			// 13/03/2015 - Bug #44445 : On applique pas la vérification pour diviser les entités si on est dans un scénario de mobilité du type choix du GF dans le web ou changement de GF par le technicien (car on aura une perte de données).
			if (syncContext.IsUpdatingConflictedData == false)
			{
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.WithReference;
				// An empty SyncFilter with references is loaded so unicity is checked against all
				// stored rows, not only those in the sync scope.
				loadResult = OtherSupplyDalService.LoadOtherSupplies(new OtherSupplyFilter { SyncFilter = new SyncFilter(), FilterInfoLevels = FilterInfoLevels.DescriptiveData });
				loadedOtherSupplies = loadResult.Value;
				businessResult.Merge(loadResult);
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

				OtherSupplyCollection unicityCheckOtherSupplies = new OtherSupplyCollection();
				unicityCheckOtherSupplies.AddRange(localOtherSupplies);
				unicityCheckOtherSupplies.AddRange(loadedOtherSupplies);

				// Only incoming entities are checked, and Unicity violations are kept out of the
				// overall result; they trigger a rename instead of a failure.
				BusinessResult isUnicityCheckResult = otherSupplyRuleService.CheckOtherSupplyUnicity(localOtherSupplies);
				businessResult.MergeExcept(isUnicityCheckResult, BusinessErrorKindsPV.FieldRef.Unicity);

				if (businessResult.IsSuccess)
				{
					foreach (OtherSupply otherSupply in localOtherSupplies)
					{
						if (SupplyRule<OtherSupply>.HasSupplyViolation(isUnicityCheckResult, otherSupply))
						{
							// The name before SetUnicity is kept so the rename message can report
							// it as OldValue.
							oldOtherSupplyName = otherSupply.SupplyDescription.Name;
							otherSupplyRuleService.SetUnicity(new OtherSupplyCollection { otherSupply }, unicityCheckOtherSupplies);

							if (businessResult.IsSuccess)
							{
								// Replaces any entry already queued for this id, for example from
								// association, so each entity is returned once in its latest
								// state.
								OtherSupply existingOtherSupply = updatedOtherSupplies.FirstOrDefault(item => item.Id == otherSupply.Id);
								if (existingOtherSupply != null)
								{
									updatedOtherSupplies.Remove(existingOtherSupply);
								}
								updatedOtherSupplies.Add(otherSupply);
								// The message variant depends on whether the description has a
								// farm group.
								if (otherSupply.OtherSupplyDescription.FarmGroupId.HasValue)
								{
									otherSupplyRuleService.SyncOtherSupplyRuleService.AddBusinessSyncMessage(otherSupply, new SyncOtherSupplyMessageParameters() { MessageId = "Core.Supply.OtherSupply.Message.RenamedExistingOtherSupplyWithFarmGroupNameSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting, OldValue = oldOtherSupplyName }, null, businessResult);
								}
								else
								{
									otherSupplyRuleService.SyncOtherSupplyRuleService.AddBusinessSyncMessage(otherSupply, new SyncOtherSupplyMessageParameters() { MessageId = "Core.Supply.OtherSupply.Message.RenamedExistingOtherSupplyNameSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting, OldValue = oldOtherSupplyName }, null, businessResult);
								}
							}
						}
					}
				}
			}

			// The linked-data result is merged and examined only when it reports success. Added
			// items whose description data was deleted are dropped from inserts and returned as
			// ids to delete; the Contains check keeps those ids distinct.
			loadBusinessResult = otherSupplyRuleService.CheckLinkedData(new OtherSupplyCollection(localAddedOtherSupplies.Cast<OtherSupply>()));
			if (loadBusinessResult.IsSuccess)
			{
				businessResult.Merge(loadBusinessResult);
				foreach (Guid otherSupplyId in commonRule.GetViolatedEntityIds(loadBusinessResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
				{
					if (deletedOtherSupplyIds.Contains(otherSupplyId) == false)
					{
						deletedOtherSupplyIds.Add(otherSupplyId);
						localAddedOtherSupplies.RemoveAll(delegate(OtherSupply item) { return item.Id == otherSupplyId; });
					}
				}
			}

			// Updates whose description data was deleted are dropped and queued for reload, so the
			// stored version is sent back instead.
			loadBusinessResult = otherSupplyRuleService.CheckLinkedData(new OtherSupplyCollection(localUpdatedOtherSupplies.Cast<OtherSupply>()));
			if (loadBusinessResult.IsSuccess)
			{
				businessResult.Merge(loadBusinessResult);
				foreach (Guid otherSupplyId in commonRule.GetViolatedEntityIds(loadBusinessResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
				{
					localUpdatedOtherSupplies.RemoveAll(delegate(OtherSupply item) { return item.Id == otherSupplyId; });
					if (webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Contains(otherSupplyId) == false)
					{
						webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Add(otherSupplyId);
					}
				}
			}

			//-- La suppression est il altérable (en prenant en compte les filiations)
			if (syncContext.FarmGroupMerged == false || ServiceContextPV.CurrentOrganismMobilityMode != OrganismMobilityMode.FarmGroupChange)
			{
				if (syncContext.IsUpdatingConflictedData == false)
				{
					foreach (OtherSupply otherSupply in localUpdatedOtherSupplies)
					{
						loadBusinessResult = otherSupplyRuleService.CheckOtherSupplyUsed(otherSupply, null);
						if ((loadBusinessResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply) != null && loadBusinessResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply).Any()))
						{
							businessResult.Merge(loadBusinessResult);
							foreach (BusinessViolation violation in loadBusinessResult.AllViolations(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply))
							{
								Guid affectedSupplyId = (Guid)violation.EntityRefKey["Id"];
								// The same id can be queued more than once here; duplicates are
								// removed before the reload.
								webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Add(affectedSupplyId);
							}
						}
					}
				}
			}

			if ((webServiceOtherSupplyFilter.SyncFilter.IdsToLoad != null) && webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Any())
			{
				// Any queued id is withheld from the update write, whichever check queued it.
				localUpdatedOtherSupplies.RemoveAll(delegate(OtherSupply item) { return webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Contains(item.Id); });
			}

			if ((webServiceOtherSupplyFilter.SyncFilter.IdsToLoad != null) && webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Any())
			{
				webServiceOtherSupplyFilter.SyncFilter.IdsToLoad = webServiceOtherSupplyFilter.SyncFilter.IdsToLoad.Distinct().ToList();
				// SyncAction is switched to All only for this reload and then restored to the
				// caller's value.
				SyncAction tempSyncAction = syncContext.SyncAction;
				syncContext.SyncAction = SyncAction.All;
				loadResult = OtherSupplyDalService.LoadOtherSupplies(webServiceOtherSupplyFilter);
				loadedOtherSupplies = loadResult.Value;
				businessResult.Merge(loadResult);
				syncContext.SyncAction = tempSyncAction;

				if (businessResult.IsSuccess && loadedOtherSupplies != null && loadedOtherSupplies.Any())
				{
					// Reloaded entities replace queued entries with the same id, so the stored
					// version wins over a renamed or associated copy.
					updatedOtherSupplies.RemoveAll(delegate(OtherSupply item) { return loadedOtherSupplies.Select(item1 => item1.Id).Contains(item.Id); });
					updatedOtherSupplies.AddRange(loadedOtherSupplies);
				}
			}

			if (businessResult.IsSuccess && localUpdatedOtherSupplies.Any())
			{
				// Updates are written before adds, and each write runs only if nothing has failed
				// so far, including a failed update write blocking the adds.
				loadBusinessResult = otherSupplyDalService.UpdateOtherSupplies(localUpdatedOtherSupplies, webServiceOtherSupplyFilter);
				businessResult.Merge(loadBusinessResult);
			}

			if (businessResult.IsSuccess && localAddedOtherSupplies.Any())
			{
				loadBusinessResult = otherSupplyDalService.AddOtherSupplies(localAddedOtherSupplies, webServiceOtherSupplyFilter);
				businessResult.Merge(loadBusinessResult);
			}
			// Reset happens whether or not the sync succeeded, as long as no exception escapes.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.WebService;

			// Inserts are only the recreated rows refused for deletion, updates are renamed,
			// associated or reloaded rows, and deletions are added rows whose description data was
			// deleted.
			updateDataResult.EntitiesToAdd = insertedOtherSupplies;
			updateDataResult.EntitiesToUpdate = updatedOtherSupplies;
			updateDataResult.EntityIdsToDelete = deletedOtherSupplyIds;
			updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			// Counts are taken after all filtering: added excludes items moved to updates or
			// dropped, deleted excludes refused and already missing ids.
			updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = localAddedOtherSupplies.Count;
			updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = localDeletedEntityIds.Count;
			updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = localUpdatedOtherSupplies.Count;
			return updateDataResult;
		}

		/// <summary>
		/// Returns the farm-group filter queries per sync version for the PV.OtherSupply table.
		/// </summary>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.OtherSupply", true);
		}
	}
}
