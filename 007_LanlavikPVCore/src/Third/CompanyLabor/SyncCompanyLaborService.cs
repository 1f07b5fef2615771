/*
 * Loads and applies synchronization changes for CompanyLabor records between server and client.
 * LoadData runs the same CompanyLaborDalService load three times to get additions, updates and
 * deletions, switching the SyncAction on the shared static SyncSqlQueryService.CurrentSyncContext
 * before each load. After each load it copies the last entity id left on that context back into
 * the caller's SyncContext. UpdateData applies a client batch in a fixed order: deletions, then
 * validation, then updates, then additions. It returns the counts plus any records whose deletion
 * was refused, so the client gets them back. Both methods assign CurrentSyncContext before
 * querying, because the DAL calls read that shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
	using Lanlavik.PV.Common.Third.CompanyLabor;

	public class SyncCompanyLaborService : SyncServiceBase, ISyncCompanyLaborService
	{
    /// <summary>
    /// Each out collection stays null for any step skipped after a violation. For example, if the
    /// add load reports a violation, updatedEntities and deletedEntityIds come back null while
    /// syncContext is still returned.
    /// </summary>
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");

      CompanyLaborCollection deletedCompanyLabors = null;
      CompanyLaborCollection addedCompanyLabors = null;
      CompanyLaborCollection updatedCompanyLabors = null;
      CompanyLaborRule companyLaborRule = new CompanyLaborRule();

      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;

      businessResult = new BusinessResult();

      var companyLaborFilter = new CompanyLaborFilter
      {
        SyncFilter = syncContext.Parameters,
        FilterInfoLevels = PV.Common.BusinessFilter.FilterInfoLevels.All,
        LoadingLevel = LoadingLevel.Full,
        CompanyLaborInfoLevels = syncContext.Parameters.CompanyLaborInfoLevels
      };

      var companyLaborDalService = new CompanyLaborDalService();
      // The DAL reads the sync context from this static property, so it must be set before the
      // loads. The SyncAction set before each load decides which change set the identical filter
      // returns.
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      //Chargement des éléments à synchroniser
      SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
      addedCompanyLabors = companyLaborDalService.LoadCompanyLabors(companyLaborFilter, businessResult);
      // Copies the last added id left on the shared context back onto syncContext.
      syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

      if (!businessResult.HasViolations())
      {
        // The added records are narrowed to the ThirdUserIds from the parameters, and the update
        // load runs, only after a clean add load.
        addedEntities = companyLaborRule.GetFilteredCompanyLaborUsers(addedCompanyLabors, syncContext.Parameters.ThirdUserIds);

        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
        updatedCompanyLabors = companyLaborDalService.LoadCompanyLabors(companyLaborFilter, businessResult);
        syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
      }

      if (!businessResult.HasViolations())
      {
        updatedEntities = companyLaborRule.GetFilteredCompanyLaborUsers(updatedCompanyLabors, syncContext.Parameters.ThirdUserIds);

        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
        deletedCompanyLabors = companyLaborDalService.LoadCompanyLabors(companyLaborFilter, businessResult);
        // Select is lazy, so the ids are projected from deletedCompanyLabors only when the caller
        // enumerates deletedEntityIds.
        deletedEntityIds = deletedCompanyLabors.Select(companyLabor => companyLabor.Id);
        syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
      }

      return syncContext;
    }

    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      var localBusinessResult = new BusinessResult();

      var updateDataResult = new UpdateDataResult();
      businessResult = new BusinessResult();

      var companyLaborFilter = new CompanyLaborFilter
      {
        SyncFilter = syncContext.Parameters,
        FilterInfoLevels = PV.Common.BusinessFilter.FilterInfoLevels.All,
        LoadingLevel = LoadingLevel.Full,
        CompanyLaborInfoLevels = syncContext.Parameters.CompanyLaborInfoLevels
      };

      // Cast throws if any added or updated entry is not a CompanyLabor, or if any deleted id is
      // not a Guid.
      var companyLaborsToAdd = new CompanyLaborCollection(addedEntities.Cast<CompanyLabor>().ToList());
      var companyLaborsToUpdate = new CompanyLaborCollection(updatedEntities.Cast<CompanyLabor>().ToList());
      var companyLaborIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();

      var companyLaborDalService = new CompanyLaborDalService();
      var companyLaborRuleService = new CompanyLaborRuleService();

      //Ajout
      if (!(companyLaborFilter.CompanyLaborInfoLevels.HasFlag(CompanyLaborInfoLevels.FarmGroupRights)))
      {
        // When the requested info levels lack FarmGroupRights, rights carried by the new records
        // are cleared before they are added.
        foreach (var companyLabor in companyLaborsToAdd)
        {
          companyLabor.FarmGroupRights = null;
        }
      }

      //Suppression
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      if (companyLaborIdsToDelete.Any())
      {
        // Deletion violations go into localBusinessResult, which is separate from the
        // businessResult that later gates the update and add steps.
        companyLaborDalService.DeleteCompanyLabors(companyLaborFilter, companyLaborIdsToDelete, DeleteScope.All, localBusinessResult);

        if ((localBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null)
        && localBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
        {
          //Si la suppression échoue, on envoie les CompanyLaborId concernés pour qu'ils soient renvoyés au mobile
          var usingCompanyLaborIds = new List<Guid>();
          foreach (BusinessViolation item in localBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
          {
            // Each UsingError violation carries the refused record's Id in EntityRefKey, and that
            // Id is cast to Guid here.
            usingCompanyLaborIds.Add((Guid)item.EntityRefKey["Id"]);
          }

          var localBusinessResult2 = new BusinessResult();

          // The refused records are reloaded in Client mode. The load is limited to their ids by
          // temporarily replacing CompanyLaborIds on syncContext.Parameters, which is the same
          // object as localSyncFilter. Right after the load, the original ids are restored and the
          // mode is set back to Server.
          SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Client;
          SyncFilter localSyncFilter = syncContext.Parameters;
          var previousCompanyLaborIds = localSyncFilter.CompanyLaborIds;
          localSyncFilter.CompanyLaborIds = usingCompanyLaborIds;
          var localCompanyLaborFilter = new CompanyLaborFilter
          {
            LoadingLevel = LoadingLevel.Master,
            FilterInfoLevels = PV.Common.BusinessFilter.FilterInfoLevels.All,
            CompanyLaborInfoLevels = CompanyLaborInfoLevels.Base | CompanyLaborInfoLevels.Users,
            SyncFilter = localSyncFilter
          };
          var localCompanyLabors = companyLaborDalService.LoadCompanyLabors(localCompanyLaborFilter, localBusinessResult2);
          localSyncFilter.CompanyLaborIds = previousCompanyLaborIds;
          SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Server;

          businessResult.Merge(localBusinessResult2);
          // The refused records are returned as entities to add, so the client re-creates the
          // records it tried to delete.
          updateDataResult.EntitiesToAdd = localCompanyLabors;
        }
      }

      //Validation des données
      CommonRuleService.CheckExistingAddedEntities(companyLaborsToAdd, companyLaborsToUpdate, (CompanyLabor item) => { return item.Id; }, "PV.CompanyLabor", "CompanyLaborId", businessResult);
      // These checks compare the add and update sets by Id and report into businessResult. The
      // update and add below run only while businessResult reports success.
      CommonRuleService.CheckExistingUpdatedEntities(companyLaborsToUpdate, companyLaborsToAdd, (CompanyLabor item) => { return item.Id; }, false, "PV.CompanyLabor", "CompanyLaborId", businessResult);

      companyLaborRuleService.CheckFarmGroupRights(companyLaborsToUpdate, businessResult);
      companyLaborRuleService.CheckFarmGroupRights(companyLaborsToAdd, businessResult);

      //Mise à jour
      if (businessResult.IsSuccess && companyLaborsToUpdate.Any())
      {
        // Updates are written before additions. If this call leaves businessResult unsuccessful,
        // the add step is skipped.
        CompanyLaborDalService.UpdateCompanyLabors(companyLaborFilter, companyLaborsToUpdate, businessResult);
      }

      //Ajout
      if (businessResult.IsSuccess && companyLaborsToAdd.Any())
      {
        CompanyLaborDalService.AddCompanyLabors(companyLaborFilter, companyLaborsToAdd, businessResult);
      }

      //Elements qui ont étés synchronisés
      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
      {
        AddedEntitiesCount = companyLaborsToAdd.Count,
        UpdatedEntitiesCount = companyLaborsToUpdate.Count,
        DeletedEntitiesCount = companyLaborIdsToDelete.Count
      };

      // The counts come from the input sizes, so they are reported even when validation skipped
      // the writes.
      return updateDataResult;
    }
  }
}
