using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
	using SoilAnalysis = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

	/// <summary>
	/// Contains the methods used by the Médis synchronization system to read and write soil analysis data.
	/// </summary>
	public class SyncSoilAnalysisService : SyncServiceBase, ISyncSoilAnalysisService
	{

		#region Constructors

		#endregion

		#region Public methods

		/// <summary>
		/// Method used by the synchronization framework of Médis to <br />
		/// - Get added Soil analysis since a date<br />
		/// - Get updated Soil analysis since a date<br />
		/// - Get deleted Soil analysis since a date
		/// </summary>
		/// <param name="syncContext">The context of the current synchronization</param>
		/// <param name="addedEntities">Out parameter, list of the entities to add</param>
		/// <param name="updatedEntities">Out parameter, list of the entities to update</param>
		/// <param name="deletedEntityIds">Out parameter, ist of the ids to delete</param>
		/// <param name="businessResult">Out parameter, list of business result</param>
		/// <returns>The modified version of the SyncContext</returns>
		public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			SoilAnalysisCollection loadedSoilAnalyses = null;

			addedEntities = new SoilAnalysisCollection();
			updatedEntities = new SoilAnalysisCollection();
			deletedEntityIds = new List<Guid>();
			businessResult = new BusinessResult();

			SoilAnalysisFilter soilAnalysisFilter = new SoilAnalysisFilter();
			soilAnalysisFilter.FilterInfoLevels = FilterInfoLevels.Basic;
			soilAnalysisFilter.SyncFilter = syncContext.Parameters;

			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();

			SoilAnalysisInfoLevels soilAnalysisInfoLevels = SoilAnalysisInfoLevels.Description | SoilAnalysisInfoLevels.Results | SoilAnalysisInfoLevels.Interpretations | SoilAnalysisInfoLevels.Attachments;

			// Sets the SQL queries for insert, update and delete with sync tables in the static context wich is used in DaoFactory
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Loads the soil analyses
			// - Added soil analyses
			if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
				addedEntities = soilAnalysisDalService.LoadSoilAnalyses(soilAnalysisFilter, LoadingLevel.Detail, null, new DefaultFilterSettings(), soilAnalysisInfoLevels, businessResult);
			}

			// - Updated soil analyses
			if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
				updatedEntities = soilAnalysisDalService.LoadSoilAnalyses(soilAnalysisFilter, LoadingLevel.Detail, null, new DefaultFilterSettings(), soilAnalysisInfoLevels, businessResult);
			}

			// - Deleted soil analyses
			if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
				loadedSoilAnalyses = soilAnalysisDalService.LoadSoilAnalyses(soilAnalysisFilter, LoadingLevel.Detail, null, new DefaultFilterSettings(), soilAnalysisInfoLevels, businessResult);
				deletedEntityIds = new List<Guid>(from soilAnalysis in loadedSoilAnalyses select soilAnalysis.Id);
			}

			return syncContext;
		}

		/// <summary>
		/// Method used by the synchronization framework of Médis to update soil analyses
		/// </summary>
		/// <param name="syncContext">The context of the current synchronization</param>
		/// <param name="addedEntities">List of added data</param>
		/// <param name="updatedEntities">List of updated data</param>
		/// <param name="deletedEntityIds">List of the ids to delete</param>
		/// <param name="switchedEntityIds">Switched entity ids</param>
		/// <param name="businessResult">Out parameter, list of business result</param>
		/// <returns>An object which contains the list of the exchanged entities and the synchronized elements infos.</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			businessResult = new BusinessResult();

			SoilAnalysisCollection addedSoilAnalyses = new SoilAnalysisCollection(addedEntities.Cast<SoilAnalysis>().ToList());
			SoilAnalysisCollection updatedSoilAnalyses = new SoilAnalysisCollection(updatedEntities.Cast<SoilAnalysis>().ToList());
			List<Guid> deletedSoilAnalysisIds = deletedEntityIds.Cast<Guid>().ToList();

			UpdateDataResult syncUpdateDataResult = new UpdateDataResult();
			SoilAnalysisCollection returnedSoilAnalysesToUpdate = new SoilAnalysisCollection();
			List<Guid> returnedSoilAnalysisIdsToDelete = new List<Guid>();
			SoilAnalysisFilter soilAnalysisFilter = new SoilAnalysisFilter();
			soilAnalysisFilter.FilterInfoLevels = FilterInfoLevels.Basic;
			soilAnalysisFilter.SyncFilter = new Common.BusinessFilter.SyncFilter();
			soilAnalysisFilter.SyncFilter.IdsToLoad = new List<Guid>();
			CommonRuleService commonRuleService = new CommonRuleService();
			SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
			SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
			SoilAnalysisInfoLevels loadInfoLevels = SoilAnalysisInfoLevels.Description | SoilAnalysisInfoLevels.Results | SoilAnalysisInfoLevels.Interpretations | SoilAnalysisInfoLevels.Attachments;
			SoilAnalysisCollection loadedSoilAnalyses;
			BusinessResult businessResultForSpecificCheck;
			BusinessResult specificCheckBusinessResult = new BusinessResult();
			BusinessResult updateSoilAnalysesBusinessResult;
			SoilAnalysisCollection soilAnalysisCollectionForEntityRefChecks = new SoilAnalysisCollection(addedSoilAnalyses.Union(updatedSoilAnalyses));

			SyncSqlQueryService.CurrentSyncContext = syncContext;

			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Application;

			// - Check if deleted soil analysis is used before deletion
			if (businessResult.IsSuccess && deletedSoilAnalysisIds.Any())
			{
				// Deletions run before any update or insert, as the comment further down explains,
				// so that rows removed here are not touched again in the same pass.
				BusinessResult deleteSoilAnalysesBusinessResult = soilAnalysisDalService.DeleteSoilAnalyses(soilAnalysisFilter, deletedSoilAnalysisIds);

				// Recreate EntityRef analysis from soil analyses
				if (deleteSoilAnalysesBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).IsNotNullOrEmpty() && deleteSoilAnalysesBusinessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).IsNullOrEmpty())
				{
					List<Guid> soilAnalysisIdsToRecreate = new List<Guid>();

					foreach (BusinessViolation businessViolation in deleteSoilAnalysesBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
					{
						// Each usage violation carries the blocked analysis id under the "Id" key
						// of its entity ref; this cast assumes that key is always present and
						// holds a Guid.
						soilAnalysisIdsToRecreate.Add((Guid)businessViolation.EntityRefKey["Id"]);
					}

					BusinessResult loadSoilAnalysesFromSwitchesBusinessResult = new BusinessResult();

					// Reloads soil analyses with entityrefs 
					SyncAction tmpSyncAction = syncContext.SyncAction;
					// SyncAction is set to None and the loading mode to UsingClause so the DAL
					// loads the listed ids directly rather than through the sync change tables;
					// both must be restored afterwards because the same context is shared through
					// SyncSqlQueryService.
					syncContext.SyncAction = SyncAction.None;
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.UsingClause;
					soilAnalysisFilter.SyncFilter.IdsToLoad.AddRange(soilAnalysisIdsToRecreate);
					loadedSoilAnalyses = soilAnalysisDalService.LoadSoilAnalyses(soilAnalysisFilter, LoadingLevel.Standard, null, new DefaultFilterSettings(), loadInfoLevels, loadSoilAnalysesFromSwitchesBusinessResult);
					// IdsToLoad is cleared straight away because the same list is filled again
					// below with ids to send back; leaving these ids in would reload them a second
					// time.
					soilAnalysisFilter.SyncFilter.IdsToLoad.Clear();
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Sql;
					syncContext.SyncAction = tmpSyncAction;
					businessResult.Merge(loadSoilAnalysesFromSwitchesBusinessResult);
					if (!businessResult.IsSuccess)
					{
						// Returning null here drops the whole update result, so the caller only
						// sees the failure through businessResult.
						return null;
					}

					// Removes soil analyses from deleted soil analyses id to prevent to reload them
					deletedSoilAnalysisIds.RemoveAll(item => soilAnalysisIdsToRecreate.Contains(item));

					// Loads soil analyses from removed EntityRefs
					syncUpdateDataResult.EntitiesToAdd = loadedSoilAnalyses;
				}
				// Except soil analyses used in switches, we don't need to recreate other soil analyses because used soil analyses will be recreate just after
				deleteSoilAnalysesBusinessResult.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
				// Only entity-ref usage violations are cleared before merging; any other violation
				// from the delete still reaches the caller's result and blocks the later update
				// and add steps.
				businessResult.Merge(deleteSoilAnalysesBusinessResult);
			}

			// - Update existing soil analyses after deletion (otherwise, we have an error because soil analysis crop cannot be deleted/inserted in PV.SoilAnalysis table without generating a SQL Server Deadlock error)
			businessResultForSpecificCheck = new BusinessResult();
			// Stays null when nothing was added; the null check below relies on IsNotNullOrEmpty
			// accepting null.
			List<Guid> existingSoilAnalysisIds = null;

			if (addedSoilAnalyses.Select(item => item.Id).ToList().IsNotNullOrEmpty())
			{
				// Incoming "added" analyses that already exist in PV.SoilAnalysis are moved to the
				// update list, so a resent insert becomes an update instead of a duplicate key.
				existingSoilAnalysisIds = new CommonRuleService().GetExistingIds<Guid>(addedSoilAnalyses.Select(item => item.Id).ToList(), "PV.SoilAnalysis", "Id", null, businessResultForSpecificCheck);
				businessResult.Merge(businessResultForSpecificCheck);
			}

			if (businessResult.IsSuccess && existingSoilAnalysisIds.IsNotNullOrEmpty())
			{
				updatedSoilAnalyses.AddRange(addedSoilAnalyses.Where(item => existingSoilAnalysisIds.Contains(item.Id)));
				addedSoilAnalyses.RemoveAll(item => existingSoilAnalysisIds.Contains(item.Id));
			}

			// - Delete updated soil analysis if the parent soil analysis is missing (OldId)
			List<Guid> missingParentSoilAnalysisIds = commonRuleService.GetUnexistingIds(updatedSoilAnalyses.Select(item => item.Id).ToList(), "PV.SoilAnalysis", "Id", null, specificCheckBusinessResult);
			businessResult.Merge(specificCheckBusinessResult);

			if (businessResult.IsSuccess && missingParentSoilAnalysisIds.IsNotNullOrEmpty())
			{
				returnedSoilAnalysisIdsToDelete.AddRange(from updatedSoilAnalysis in updatedSoilAnalyses where missingParentSoilAnalysisIds.Contains(updatedSoilAnalysis.Id) select updatedSoilAnalysis.Id);

				foreach (SoilAnalysis missingParentSoilAnalysis in from updatedSoilAnalysis in updatedSoilAnalyses where missingParentSoilAnalysisIds.Contains(updatedSoilAnalysis.Id) select updatedSoilAnalysis)
				{
					soilAnalysisRuleService.SyncSoilAnalysisRuleService.AddBusinessSyncMessage(missingParentSoilAnalysis, new SyncSoilAnalysisMessageParameters() { MessageId = "Core.Analysis.SoilAnalysis.Message.DeletedModifiedSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, null, businessResult);
				}

				updatedSoilAnalyses.RemoveAll(item => missingParentSoilAnalysisIds.Contains(item.Id));
			}

			// - Delete added/updated soil analysis if the laboratory is missing
			List<Guid> soilAnalysisLaboratoryIds = new List<Guid>();

			// - Load laboratory ids from added soil analyses
			if (addedSoilAnalyses.Any())
			{
				// Null or empty laboratory ids are skipped, so analyses without a laboratory are
				// never rejected by the laboratory checks below.
				soilAnalysisLaboratoryIds.AddRange(from addedSoilAnalysis in addedSoilAnalyses where !GuidHelper.IsNullOrEmpty(addedSoilAnalysis.Description.LaboratoryId) select addedSoilAnalysis.Description.LaboratoryId.Value);
			}

			// - Load laboratory ids from updated soil analyses
			if (updatedSoilAnalyses.Any())
			{
				soilAnalysisLaboratoryIds.AddRange(from updatedSoilAnalysis in updatedSoilAnalyses where !GuidHelper.IsNullOrEmpty(updatedSoilAnalysis.Description.LaboratoryId) select updatedSoilAnalysis.Description.LaboratoryId.Value);
			}

			// - Compare list of laboratory id and missing IDs
			if (soilAnalysisLaboratoryIds.Any())
			{
				// Duplicates are removed so each laboratory is looked up once, both in the
				// existence check and in the per-laboratory kind query below.
				soilAnalysisLaboratoryIds = soilAnalysisLaboratoryIds.Distinct().ToList();

				List<Guid> missingLaboratoryIds = commonRuleService.GetUnexistingIds(soilAnalysisLaboratoryIds, "PV.Third", "Id", null, businessResult);

				if (businessResult.IsSuccess && missingLaboratoryIds != null && missingLaboratoryIds.Any())
				{
					// The two lists are handled differently. Added analyses whose laboratory is
					// missing are returned for deletion, because they never existed here. Updated
					// ones are queued in IdsToLoad so the stored local version is sent back
					// instead.
					returnedSoilAnalysisIdsToDelete.AddRange(from addedSoilAnalysis in addedSoilAnalyses where addedSoilAnalysis.Description.LaboratoryId.HasValue && missingLaboratoryIds.Contains(addedSoilAnalysis.Description.LaboratoryId.Value) select addedSoilAnalysis.Id);
					soilAnalysisFilter.SyncFilter.IdsToLoad.AddRange(from updatedSoilAnalysis in updatedSoilAnalyses where updatedSoilAnalysis.Description.LaboratoryId.HasValue && missingLaboratoryIds.Contains(updatedSoilAnalysis.Description.LaboratoryId.Value) select updatedSoilAnalysis.Id);

					// Messages are raised from the snapshot taken before any list was trimmed, so
					// an analysis moved between the added and updated lists is still reported
					// once.
					foreach (SoilAnalysis missingLaboratorySoilAnalysis in from updatedSoilAnalysis in soilAnalysisCollectionForEntityRefChecks where updatedSoilAnalysis.Description.LaboratoryId.HasValue && missingLaboratoryIds.Contains(updatedSoilAnalysis.Description.LaboratoryId.Value) select updatedSoilAnalysis)
					{
						soilAnalysisRuleService.SyncSoilAnalysisRuleService.AddBusinessSyncMessage(missingLaboratorySoilAnalysis, new SyncSoilAnalysisMessageParameters() { MessageId = "Core.Analysis.SoilAnalysis.Message.DeletedLaboratorySyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.SoilAnalysisRef.DeletedLaboratory }, null, businessResult);
					}

					addedSoilAnalyses.RemoveAll(item => item.Description.LaboratoryId.HasValue && missingLaboratoryIds.Contains(item.Description.LaboratoryId.Value));
					updatedSoilAnalyses.RemoveAll(item => item.Description.LaboratoryId.HasValue && missingLaboratoryIds.Contains(item.Description.LaboratoryId.Value));
					// Missing laboratories are removed so the kind check below runs only on thirds
					// that exist.
					soilAnalysisLaboratoryIds.RemoveAll(item => missingLaboratoryIds.Contains(item));
				}

				// - Check the existing ones and check in DB if thirdcode corresponds effectively to a laboratory
				foreach (Guid laboratoryId in soilAnalysisLaboratoryIds)
				{
					// A third that exists but is not flagged as a laboratory is rejected the same
					// way as a missing one; this runs one query per distinct laboratory id.
					if (!ThirdDalService.LoadThirdKinds(laboratoryId, businessResult, null).IsLaboratory)
					{
						returnedSoilAnalysisIdsToDelete.AddRange(from addedSoilAnalysis in addedSoilAnalyses where addedSoilAnalysis.Description.LaboratoryId == laboratoryId select addedSoilAnalysis.Id);
						soilAnalysisFilter.SyncFilter.IdsToLoad.AddRange(from updatedSoilAnalysis in updatedSoilAnalyses where updatedSoilAnalysis.Description.LaboratoryId == laboratoryId select updatedSoilAnalysis.Id);

						foreach (SoilAnalysis missingLaboratorySoilAnalysis in from updatedSoilAnalysis in soilAnalysisCollectionForEntityRefChecks where updatedSoilAnalysis.Description.LaboratoryId == laboratoryId select updatedSoilAnalysis)
						{
							soilAnalysisRuleService.SyncSoilAnalysisRuleService.AddBusinessSyncMessage(missingLaboratorySoilAnalysis, new SyncSoilAnalysisMessageParameters() { MessageId = "Core.Analysis.SoilAnalysis.Message.DeletedLaboratorySyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.SoilAnalysisRef.DeletedLaboratory }, null, businessResult);
						}

						addedSoilAnalyses.RemoveAll(item => item.Description.LaboratoryId == laboratoryId);
						updatedSoilAnalyses.RemoveAll(item => item.Description.LaboratoryId == laboratoryId);
					}
				}
			}

			// - Check soil analysis unicity for update soil analyses
			if (!(syncContext.IsUpdatingConflictedData))
			{
				// Uniqueness is checked on the full pre-filter snapshot, so analyses already
				// rejected above can still have their number cleared and be added to the returned
				// updates.
				foreach (SoilAnalysis updatedSoilAnalysis in soilAnalysisCollectionForEntityRefChecks)
				{
					BusinessResult checkSoilAnalysisUnicityBusinessResult = new BusinessResult();
					soilAnalysisRuleService.CheckSoilAnalysisUnicity(updatedSoilAnalysis, checkSoilAnalysisUnicityBusinessResult);

					// Prevents soil analysis code existing in Médis but not in Médiateur to be deleted after a sync
					if (!(checkSoilAnalysisUnicityBusinessResult.IsSuccess))
					{
						// Reinitializes soil analysis code because it already exists
						updatedSoilAnalysis.Description.Number = null;

						returnedSoilAnalysesToUpdate.Add(updatedSoilAnalysis);

						soilAnalysisRuleService.SyncSoilAnalysisRuleService.AddBusinessSyncMessage(updatedSoilAnalysis, new SyncSoilAnalysisMessageParameters() { MessageId = "Core.Analysis.SoilAnalysis.Message.DeletedExistingSoilAnalysisCodeSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.SoilAnalysisRef.DeletedExistingSoilAnalysisCode }, null, businessResult);
					}
				}
			}

			// - Check if entityrefs exist
			if (!(syncContext.IsUpdatingConflictedData))
			{
				// Only the updated analyses that remain are checked. Any that return a usage
				// warning are reloaded and sent back instead of being overwritten.
				foreach (SoilAnalysis updatedSoilAnalysis in updatedSoilAnalyses)
				{
					BusinessResult checkSoilAnalysisUsedBusinessResult = soilAnalysisRuleService.CheckSoilAnalysisUsed(updatedSoilAnalysis, null);

					if (checkSoilAnalysisUsedBusinessResult.AllWarnings().IsNotNullOrEmpty())
					{
						soilAnalysisFilter.SyncFilter.IdsToLoad.Add(updatedSoilAnalysis.Id);
					}

					businessResult.Merge(checkSoilAnalysisUsedBusinessResult);
				}
			}

			// - Remove soil analyses to reload from updated soil analyses
			if (soilAnalysisFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty() && soilAnalysisFilter.SyncFilter.IdsToLoad.Any())
			{
				updatedSoilAnalyses.RemoveAll(item => (soilAnalysisFilter.SyncFilter.IdsToLoad.Contains(item.Id)));
			}

			if (soilAnalysisFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty() && soilAnalysisFilter.SyncFilter.IdsToLoad.Any())
			{
				// An id can be queued by several checks, so duplicates are removed before loading.
				soilAnalysisFilter.SyncFilter.IdsToLoad = soilAnalysisFilter.SyncFilter.IdsToLoad.Distinct().ToList();

				BusinessResult loadSoilAnalysesBusinessResult = new BusinessResult();
				SyncAction tmpSyncAction = syncContext.SyncAction;
				syncContext.SyncAction = SyncAction.None;
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.UsingClause;
				loadedSoilAnalyses = soilAnalysisDalService.LoadSoilAnalyses(soilAnalysisFilter, LoadingLevel.Standard, null, new DefaultFilterSettings(), loadInfoLevels, loadSoilAnalysesBusinessResult);
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Sql;
				syncContext.SyncAction = tmpSyncAction;
				businessResult.Merge(loadSoilAnalysesBusinessResult);

				if (businessResult.IsSuccess && loadedSoilAnalyses.IsNotNullOrEmpty())
				{
					// A reloaded analysis replaces any copy added by the uniqueness check, so each
					// id is returned at most once and the returned version is the stored one.
					returnedSoilAnalysesToUpdate.RemoveAll(item => loadedSoilAnalyses.Select(item1 => item1.Id).Contains(item.Id));
					returnedSoilAnalysesToUpdate.AddRange(loadedSoilAnalyses);
				}
			}

			// - Update soil analyses
			if (businessResult.IsSuccess && updatedSoilAnalyses.Any())
			{
				updateSoilAnalysesBusinessResult = new BusinessResult();
				soilAnalysisDalService.UpdateSoilAnalyses(soilAnalysisFilter, updatedSoilAnalyses, loadInfoLevels, new List<Common.Map.PVMapObject>(), new List<Common.Map.PVMapObject>(), Guid.Empty, updateSoilAnalysesBusinessResult);
				businessResult.Merge(updateSoilAnalysesBusinessResult);
			}

			// - Add soil analyses
			if (businessResult.IsSuccess && addedSoilAnalyses.Any())
			{
				updateSoilAnalysesBusinessResult = new BusinessResult();
				soilAnalysisDalService.AddSoilAnalyses(soilAnalysisFilter, addedSoilAnalyses, new List<Common.Map.PVMapObject>(), Guid.Empty, updateSoilAnalysesBusinessResult);
				businessResult.Merge(updateSoilAnalysesBusinessResult);
			}

			syncUpdateDataResult.EntitiesToUpdate = returnedSoilAnalysesToUpdate;
			syncUpdateDataResult.EntityIdsToDelete = returnedSoilAnalysisIdsToDelete;

			syncUpdateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			// The counts are taken after filtering, so they cover only the analyses actually
			// written or deleted here.
			syncUpdateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedSoilAnalyses.Count;
			syncUpdateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedSoilAnalysisIds.Count;
			syncUpdateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedSoilAnalyses.Count;

			return syncUpdateDataResult;
		}

		/// <summary>
		/// Specific for the PV inter-version synchronization. To handle the addition and deletion of the CTT table in the synchronization filtters.
		/// Handles the system for soil analyses
		/// </summary>
		/// <param name="syncContext">Synchronization context</param>
		/// <returns>SqlQueries dictionary associated with the system</returns>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			// The boolean argument is passed as false for soil analyses; its meaning depends on
			// SyncHelper.
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SoilAnalysis", false);
		}

		#endregion

	}
}
