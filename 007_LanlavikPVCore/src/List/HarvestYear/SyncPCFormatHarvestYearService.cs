/*
 * Builds the downward mobility payload for harvest years rather than writing them to the database.
 * Incoming deletions, additions and updates are each turned into PC-format records through
 * SyncPCFormatService, using one parameter object whose SyncStatus is switched between calls. The
 * device filter decides which years go down: those listed in HarvestYearIds, or in mobile-only
 * mode the user's default year with its nearest lower and higher neighbours. Deletes are sent
 * first, while adds and updates are sent only if the merged business result is still successful.
 * The returned counts cover the records selected for sending.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.HarvestYear
{
  using HarvestYear = Lanlavik.PV.Common.List.HarvestYear.HarvestYear;

  /// <summary>
  /// Service de synchronisation pour le format C/PC Mobilité pour les années de récolte.
  /// </summary>
  public class SyncPCFormatHarvestYearService : SyncPCServiceBase, ISyncPCFormatHarvestYearService
  {
    /// <inheritdoc />
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      // Inputs must be non-null; all of them are enumerated right away.
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      UpdateDataResult result = new UpdateDataResult();
      // ToList forces the casts here, so an element of the wrong type fails before anything is
      // sent.
      HarvestYearCollection createdHarvestYears = new HarvestYearCollection(addedEntities.Cast<HarvestYear>().ToList());
      HarvestYearCollection modifiedHarvestYears = new HarvestYearCollection(updatedEntities.Cast<HarvestYear>().ToList());
      HarvestYearCollection harvestYearsToAdd = new HarvestYearCollection();
      HarvestYearCollection harvestYearsToUpdate = new HarvestYearCollection();
      HarvestYearCollection harvestYearsToDelete = new HarvestYearCollection();

      List<Guid> deletedIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

      PCFormatFromEntityParameters syncParameters = new PCFormatFromEntityParameters();

      businessResult = new BusinessResult();
      SyncPCFormatService pCFormatService = new SyncPCFormatService();

      SyncSqlQueryService.CurrentSyncContext = syncContext;

      ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchronizationService;

      //contenu du syncparameters
      DeviceSyncFilter syncFilter = (DeviceSyncFilter)syncContext.Parameters;
      // A direct cast is used, so Parameters must be a DeviceSyncFilter. The one parameter object
      // serves all three sends, and only SyncStatus changes between them.
      syncParameters.DeviceSyncFilter = syncFilter;
      syncParameters.EntityKind = EntityKind.Single;
      syncParameters.PCFormatNode = PCFormatNode.HarvestYear;
      syncParameters.SyncDirection = SyncMobilityDirection.Down;
      syncParameters.IsSyncStatusNeeded = true;

      // Suppression des enregistrements
      if (deletedIds.Any())
      {
        foreach (Guid identifier in deletedIds)
        {
          // Deleted records go down as bare entities carrying only their id.
          harvestYearsToDelete.Add(new HarvestYear() { Id=identifier});
        }
        syncParameters.SyncStatus = SyncStatus.Delete;
        // Delete errors are merged into businessResult, and the add and update sends below check
        // IsSuccess, so such errors stop both.
        businessResult.Merge(pCFormatService.AddPCFormatFromEntities(syncParameters, harvestYearsToDelete));
      }

      //En mode mobile only, les années de récolte n-1, n et n+1 sont envoyées.
      if (syncFilter.IsMobileOnlyMode && EnumerableHelper.IsNotNullOrEmpty(syncFilter.HarvestYearIds))
      {
        // Mobile-only mode uses the listed ids only to require that the list is non-empty, and
        // sends at most three years around the user's default instead.
        harvestYearsToAdd.AddRange(RetrieveMobileOnlyHarvestYearsToDisplay(createdHarvestYears));
      }
      else
      {
        //On envoie l'ensemble des années de récolte du filtre de synchronisation
        foreach (var harvestYear in createdHarvestYears)
        {
          // Outside mobile-only mode, only additions whose id is listed in the filter are sent.
          if (syncFilter.HarvestYearIds.Contains(harvestYear.Id))
          {
            harvestYearsToAdd.Add(harvestYear);
          }
        }
      }
      
      if (harvestYearsToAdd.Any() && businessResult.IsSuccess)
      {
        syncParameters.SyncStatus = SyncStatus.Add;
        businessResult.Merge(pCFormatService.AddPCFormatFromEntities(syncParameters, harvestYearsToAdd));
      }

      foreach (HarvestYear harvestYear in modifiedHarvestYears)
      {
        // In mobile-only mode every modified year is sent, not only the years chosen for additions
        // above.
        if (syncFilter.HarvestYearIds.Contains(harvestYear.Id) || syncFilter.IsMobileOnlyMode)
        {
          harvestYearsToUpdate.Add(harvestYear);
        }
      }
      if (harvestYearsToUpdate.Any() && businessResult.IsSuccess)
      {
        syncParameters.SyncStatus = SyncStatus.Update;
        businessResult.Merge(pCFormatService.AddPCFormatFromEntities(syncParameters, harvestYearsToUpdate));
      }

      result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
      // These are counts of selected records and are set even when a send was skipped.
      result.SynchronizedElementsInfos.AddedEntitiesCount = harvestYearsToAdd.Count();
      result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
      result.SynchronizedElementsInfos.UpdatedEntitiesCount = harvestYearsToUpdate.Count();

      ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

      return result;
    }

    /// <summary>Récupère les années de récolte n-1, n et n+1, quelque soit la valeur dans le filtre de synchronisation des années de récolte, uniquement pour le fonctionnement Mobile Unique.</summary>
    /// <param name="allHarvestYears">Liste de toutes les années de récolte.</param>
    /// <returns>La liste des années de récolte à envoyer.</returns>
    private static IEnumerable<Common.List.HarvestYear.HarvestYear> RetrieveMobileOnlyHarvestYearsToDisplay(HarvestYearCollection allHarvestYears)
    {
      BusinessResult businessResult;
      // The default filter is loaded at User level, and its business result is not passed on; a
      // null filter yields an empty list.
      Common.Settings.DefaultFilterSettings defaultFilter = new Settings.SettingsService().LoadDefaultFilter(Common.Settings.PVContextLevel.User, out businessResult);
      List<Common.List.HarvestYear.HarvestYear> filteredHarvestYears = new List<Common.List.HarvestYear.HarvestYear>();

      if (defaultFilter == null)
      {
        return filteredHarvestYears;
      }

      // The user's default harvest year must be among the added entities; otherwise nothing is
      // sent.
      Common.List.HarvestYear.HarvestYear currentHarvestYear = allHarvestYears.FirstOrDefault(item => item.Id == defaultFilter.HarvestYearId);
      if (currentHarvestYear == null)
      {
        return filteredHarvestYears;
      }

      int currentYearId = currentHarvestYear.YearId;

      if (allHarvestYears.Exists(item => item.YearId == currentYearId))
      {
        // The first year in the collection with this YearId is taken, which can be a different
        // entity from currentHarvestYear if YearId values repeat.
        filteredHarvestYears.Add(allHarvestYears.FirstOrDefault(item => item.YearId == currentYearId));
      }
    
      // The neighbours are the nearest lower and higher YearId values, not necessarily one apart.
      // Example: YearIds 5, 7 and 10 with current 7 give [7, 5, 10], in the order current, lower,
      // higher.
      Common.List.HarvestYear.HarvestYear nearestHarvestYearInferiorToCurrent = allHarvestYears.Where(item => item.YearId < currentYearId).OrderByDescending(item => item.YearId).DefaultIfEmpty(null).First();
      if (nearestHarvestYearInferiorToCurrent != null)
      {
        filteredHarvestYears.Add(nearestHarvestYearInferiorToCurrent);
      }

      Common.List.HarvestYear.HarvestYear nearestHarvestYearSuperiorToCurrent = allHarvestYears.Where(item => item.YearId > currentYearId).OrderBy(item => item.YearId).DefaultIfEmpty(null).First();
      if (nearestHarvestYearSuperiorToCurrent != null)
      {
        filteredHarvestYears.Add(nearestHarvestYearSuperiorToCurrent);
      }


      return filteredHarvestYears;
    }
  }
}
