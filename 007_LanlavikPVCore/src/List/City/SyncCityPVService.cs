using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List.City
{
  /// <summary>
  /// <para xml:lang="fr">Service de synchronisation des villes</para>
  /// <para xml:lang="en">Cities synchronization service</para>
  /// </summary>
  public class SyncCityPVService : SyncServiceBase, ISyncCityPVService
  {
    #region Public methods
    /// <summary>
    /// <para xml:lang="fr">Charge les données locales à comparer avec les données du serveur pour les mettre à jour au niveau local.</para>
    /// <para xml:lang="en">Load local data to compare with server data in order to update local data.</para>
    /// </summary>
    /// <param name="syncContext">
    /// <para xml:lang="fr">Le contexte de synchronisation</para>
    /// <para xml:lang="en">Synchronization context</para>
    /// </param>
    /// <param name="addedEntities">
    /// <para xml:lang="fr">Les entités ajoutées sur le serveur</para>
    /// <para xml:lang="en">The entities added on the server</para>
    /// </param>
    /// <param name="updatedEntities">
    /// <para xml:lang="fr">Les entités modifiées sur le serveur</para>
    /// <para xml:lang="en">The entities updated on the server</para>
    /// </param>
    /// <param name="deletedEntityIds">
    /// <para xml:lang="fr">Les identifiants d'entités supprimés sur le serveur</para>
    /// <para xml:lang="en">Deleted entities identifiers on the server</para>
    /// </param>
    /// <param name="businessResult">
    /// <para xml:lang="fr">Le résultat de chargement des données locales</para>
    /// <para xml:lang="en">The result of local data load</para>
    /// </param>
    /// <returns>
    /// <para xml:lang="fr">Le contexte de synchronisation</para>
    /// <para xml:lang="en">Synchronization context</para>
    /// </returns>
    public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");

      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;
      businessResult = new BusinessResult();

      // The DAL reads the shared static context, so it must be set here and the sync action
      // changed before each query.
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Adding;

      // The same call returns either added or updated cities depending on SyncAction, which is why
      // the action is set just before it.
      addedEntities = CityPVDalService.GetAddedUpdatedSync(syncContext.Parameters, null, businessResult);
      syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

      // Each later step runs only if the earlier ones raised no violations, so a failure leaves
      // the following out parameters null.
      if (!businessResult.HasViolations())
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updating;

        updatedEntities = CityPVDalService.GetAddedUpdatedSync(syncContext.Parameters, null, businessResult);
        syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
      }

      if (!businessResult.HasViolations())
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleting;

        deletedEntityIds = CityPVDalService.GetDeletedSync(syncContext.Parameters, null, businessResult);
        syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
      }

      return syncContext;
    }

    /// <summary>
    /// <para xml:lang="fr">Met à jour les données locales en fonction des données du serveur</para>
    /// <para xml:lang="en">Update local data from server data</para>
    /// </summary>
    /// <param name="syncContext"><para xml:lang="fr">Les critères de synchronisation</para><para xml:lang="en">The sync parameters</para></param>
    /// <param name="addedEntities"><para xml:lang="fr">Les entités ajoutées sur le serveur</para><para xml:lang="en">The entities added on the server</para></param>
    /// <param name="updatedEntities"><para xml:lang="fr">Les entités modifiées sur le serveur</para><para xml:lang="en">The entities updated on the server</para></param>
    /// <param name="deletedEntityIds"><para xml:lang="fr">Les identifiants des entités supprimées sur le serveur</para><para xml:lang="en">The identifiers of entities deleted on the server</para></param>
    /// <param name="switchedEntityIds"><para xml:lang="fr">Les identifiants des entrés à remplacer</para><para xml:lang="en">The switched entities identifiers of entities</para></param>
    /// <param name="businessResult"><para xml:lang="fr">Résultat de l'opération métier en cours</para><para xml:lang="en">The result of action in progress</para></param>
    /// <returns><para xml:lang="fr">Résultat de mise à jour du serveur</para><para xml:lang="en">Update result from server</para></returns>
    public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities,
      System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      var updateDataResult = new UpdateDataResult();
      businessResult = new BusinessResult();

      var cityPVFilterUpdateSync = new CityPVFilter
      {
        SyncFilter = syncContext.Parameters,
        FilterInfoLevels = FilterInfoLevels.Rights
      };

      CityPVFilter cityPVFilter;

      // Duplicate ids from the server are collapsed to their first occurrence; three entries with
      // one id become one city.
      var addedCityPVCollection = new CityPVCollection(addedEntities.Cast<CityPV>().GroupBy(c => c.Id).Select(cs => cs.First()));
      var updatedCityPVCollection = new CityPVCollection(updatedEntities.Cast<CityPV>().GroupBy(c => c.Id).Select(cs => cs.First()));
      var entityIdsToSwitch = new List<Guid>();
      var cityPVCollectionToAdd = new CityPVCollection();
      var cityPVCollectionToUpdate = new CityPVCollection();
      var deletedEntityIdsList = deletedEntityIds.Cast<Guid>().ToList();
      List<Guid> existingIdAdded = null;

      var cityPVRuleService = new CityPVRuleService();
      var cityPVHelperService = new CityPVHelperService();
      var cityPVDalService = new CityPVDalService();

      var addedCityPVIds = addedCityPVCollection.Select(city => city.Id).ToList();
      var oldIdsToNewIds = new Dictionary<Guid, Guid>();

      SyncSqlQueryService.CurrentSyncContext = syncContext;

      //Récupération des id supprimés locaux qui étaient utilisés, et relocalisation de ces données
      if (businessResult.IsSuccess && deletedEntityIdsList.Any())
      {
        var deleteBusinessResult = new BusinessResult();

        // Only ids still present locally are deleted; ids the server deleted but never reached
        // this database are dropped here.
        deletedEntityIdsList = new CommonRuleService().GetExistingIds<Guid>(deletedEntityIdsList, "PV.City", "Id", null, deleteBusinessResult);
        businessResult.Merge(deleteBusinessResult);
        if (businessResult.IsSuccess && deletedEntityIdsList.Any())
        {
          var deleteDataBusinessResult = new BusinessResult();
          cityPVDalService.DeleteCities(cityPVFilterUpdateSync, new List<Guid>(deletedEntityIdsList), deleteDataBusinessResult);
          // A UsingError means the city is still referenced locally, so it is reloaded in detail
          // and kept instead of being deleted.
          if (deleteDataBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null && deleteDataBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
          {
            var cityIdsToRecreate = new HashSet<Guid>();
            foreach (var violation in deleteDataBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
            {
              cityIdsToRecreate.Add((Guid)violation.EntityRefKey["Id"]);
            }

            var undeleteBusinessResult = new BusinessResult();
            // RespectThreshold is off so every city still in use is reloaded, however many there
            // are.
            cityPVCollectionToAdd = new CityPVCollection(CityPVDalService.LoadNoSync(new CityPVFilter { LoadingLevel = LoadingLevel.Detail, RespectThreshold = false, LoadFromReferential = false, Ids = cityIdsToRecreate }, null, undeleteBusinessResult));
            CityPVDalService.LoadAspects(cityPVCollectionToAdd, null, undeleteBusinessResult);
            businessResult.Merge(undeleteBusinessResult);

            // cityIdsToRecreate liste les id à recréer après avoir eu une erreur à la suppression, donc ils ne sont pas à supprimer.
            deletedEntityIdsList.RemoveAll(undeletedCityId => cityIdsToRecreate.Contains(undeletedCityId));
          }
          else
          {
            businessResult.Merge(deleteDataBusinessResult);
          }
        }
      }

      if (businessResult.IsSuccess && addedCityPVIds != null && addedCityPVIds.Any())
      {
        // Server additions whose id already exists locally are treated as updates, so a replayed
        // add does not insert a duplicate row.
        existingIdAdded = new CommonRuleService().GetExistingIds<Guid>(addedCityPVIds, "PV.City", "Id", null, businessResult);
      }

      if (existingIdAdded != null && existingIdAdded.Any())
      {
        updatedCityPVCollection.AddRange(addedCityPVCollection.Where(item => existingIdAdded.Contains(item.Id)));
        addedCityPVCollection.RemoveAll(item => existingIdAdded.Contains(item.Id));
      }

      if (!syncContext.IsUpdatingConflictedData && addedCityPVCollection != null && addedCityPVCollection.Any())
      {
        // On passe en mode AspectLessLoading pour éviter de charger les aspects inutilement
        // car on ne veut charger que ceux des entités en conflit
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.AspectLessLoading;

        cityPVFilter = new CityPVFilter
        {
          FilterInfoLevels = FilterInfoLevels.Rights,
          SyncFilter = new Lanlavik.PV.Common.BusinessFilter.SyncFilter { LoadAspect = true }
        };

        foreach (var city in addedCityPVCollection)
        {
          // Recognition needs both a code and a national id; cities missing either are always
          // inserted as new.
          if (!string.IsNullOrEmpty(city.Code) && !string.IsNullOrEmpty(city.NationalCityId))
          {
            cityPVFilter.LoadingLevel = LoadingLevel.Code;
            cityPVFilter.Code = city.Code;
            cityPVFilter.NationalCityId = city.NationalCityId;

            var cityPVRecognizeBusinessResult = cityPVHelperService.GetRecognizedCity(city, null, cityPVFilter);
            businessResult.Merge(cityPVRecognizeBusinessResult);
            if (!businessResult.IsSuccess)
            {
              // A failed lookup stops the whole update with a null result; the errors are in
              // businessResult.
              return null;
            }

            // Si on a trouvé une ville correspondant au code et national id
            // alors on la remplace par la ville reconnue
            if (cityPVRecognizeBusinessResult != null && cityPVRecognizeBusinessResult.Value != null)
            {
              // Add throws if the same server id appears twice, which the grouping by id above
              // prevents.
              oldIdsToNewIds.Add(city.Id, cityPVRecognizeBusinessResult.Value.Id);
              cityPVCollectionToAdd.Add(cityPVRecognizeBusinessResult.Value);
            }
          }
        }

        // Recognized cities are removed only after the loop, because removing them while iterating
        // the collection would break the enumeration.
        foreach (var oldId in oldIdsToNewIds.Keys)
        {
          addedCityPVCollection.RemoveAll(item => item.Id == oldId);
        }

        // On revient en mode normal pour être certain d'utiliser les droits normaux
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Default;
      }

      if (!syncContext.IsUpdatingConflictedData)
      {
        // Récuperation des identifants des villes à mettre à jour pour lesquelles on ne trouve pas localement de villes correspondantes 
        // afin de le signaler à l'utilisateur car la mise à jour est impossible
        var cityPVIdsBusinessResult = new BusinessResult();
        // An update for a city no longer present locally cannot be applied, so its id is returned
        // for deletion instead.
        var unexistingCityPVIds = new CommonRuleService().GetUnexistingIds
          (updatedCityPVCollection.Select(item => item.Id).ToList(), "PV.City", "Id", null, cityPVIdsBusinessResult);

        if (cityPVIdsBusinessResult.IsSuccess && unexistingCityPVIds != null && unexistingCityPVIds.Any())
        {
          entityIdsToSwitch.AddRange(unexistingCityPVIds);

          // The messages are added for updatedCityPVCollection.
          foreach (var entity in updatedCityPVCollection.Where(item => unexistingCityPVIds.Contains(item.Id)))
          {
            var syncMessageParameters = new SyncCityPVMessageParameters
            {
              MessageId = "Core.List.City.Message.DeletedModifiedCitySyncMessage",
              ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
            };

            cityPVRuleService.SyncCityPVRuleService.AddBusinessSyncMessage(entity, syncMessageParameters, null, businessResult);
          }

          // Removed from the updates so the DAL update never targets a missing row and the updated
          // count excludes it.
          updatedCityPVCollection.RemoveAll(item => unexistingCityPVIds.Contains(item.Id));
        }
      }

      if (businessResult.IsSuccess && addedCityPVCollection.Any())
      {
        var addBusinessResult = new BusinessResult();
        // A copy is passed so the DAL cannot change the collection whose Count is reported below.
        CityPVDalService.AddCities(new CityPVCollection(addedCityPVCollection), addBusinessResult);
        businessResult.Merge(addBusinessResult);
      }

      if (businessResult.IsSuccess && updatedCityPVCollection.Any())
      {
        var updateBusinessResult = new BusinessResult();
        cityPVDalService.UpdateCities(cityPVFilterUpdateSync, new CityPVCollection(updatedCityPVCollection), updateBusinessResult);
        businessResult.Merge(updateBusinessResult);
      }

      if (businessResult.IsSuccess && switchedEntityIds != null && switchedEntityIds.Any())
      {
        // The keys and values must be Guids; any other type throws on the cast.
        var cityPVSwitchIds = switchedEntityIds.ToDictionary(item => (Guid)item.Key, item => (Guid)item.Value);
        var switchBusinessResult = cityPVDalService.SwitchCities(cityPVSwitchIds);
        businessResult.Merge(switchBusinessResult);

        if (!businessResult.IsSuccess)
        {
          // If switching fails the old cities are not deleted, so references are never left
          // pointing at a removed row.
          return null;
        }

        var cityPVFilter2 = new CityPVFilter
        {
          FilterInfoLevels = FilterInfoLevels.Rights,
          SyncFilter = syncContext.Parameters
        };
        // The switched-away ids are deleted only after their references have been moved to the new
        // ids.
        cityPVDalService.DeleteCities(cityPVFilter2, cityPVSwitchIds.Keys.ToList(), businessResult);
      }

      updateDataResult.EntitiesToAdd = cityPVCollectionToAdd;
      updateDataResult.EntitiesToUpdate = cityPVCollectionToUpdate;
      // Ids to delete come from updates with no local city, not from the server deletion list.
      updateDataResult.EntityIdsToDelete = entityIdsToSwitch;
      // Maps each server id to the local id of the city recognized by code and national id, so
      // callers can redirect references.
      updateDataResult.EntityIdsToSwitch = oldIdsToNewIds.ToDictionary(item => (object)item.Key, item => (object)item.Value);

      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
      {
        AddedEntitiesCount = addedCityPVCollection.Count,
        DeletedEntitiesCount = deletedEntityIdsList.Count,
        UpdatedEntitiesCount = updatedCityPVCollection.Count
      };

      return updateDataResult;
    }
    #endregion Public methods
  }
}
