/*
 * Synchronizes document category visibilities, which are identified by their DocumentCategoryId
 * rather than an Id of their own. LoadData fetches the added and updated rows through the sync SQL
 * context and returns no deleted ids. UpdateData reconciles a received batch before writing. Adds
 * that already exist become updates, and rows whose document category is missing are dropped.
 * Updates whose visibility row is gone are reported as DeletedModified conflicts. Writes happen
 * only when no violation was recorded, and updates go before adds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Printing.Document
{
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;
  public class SyncDocumentCategoryVisibilityService : SyncServiceBase, ISyncDocumentCategoryVisibilityService
  {
    /// <summary>
    /// Two loads share one filter and differ only in the SyncAction set on the shared context:
    /// SyncWithAddedData, then SyncWithUpdatedData. The second load runs only if the first
    /// succeeded. FilterInfoLevels.Full requests the complete entities.
    /// </summary>
    public override SyncContext LoadData(SyncContext syncContext,
                                         out IEnumerable addedEntities,
                                         out IEnumerable updatedEntities,
                                         out IEnumerable deletedEntityIds,
                                         out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));

      addedEntities = new DocumentCategoryVisibilityCollection();
      updatedEntities = new DocumentCategoryVisibilityCollection();
      deletedEntityIds = new List<System.Guid>();

      // resultat de la méthode
      businessResult = new BusinessResult();

      BusinessResult<DocumentCategoryVisibilityCollection> loadDocumentCategoryVisibilitiesResult = null;

      DocumentCategoryVisibilityFilter filter =
        new DocumentCategoryVisibilityFilter
        {
          FilterInfoLevels = FilterInfoLevels.Full,
          SyncFilter = syncContext.Parameters
        };

      // Ne pas exécuter le filtre partiel sur le projet
      filter.SyncFilter.OnlyVisibleInList = false;

      // CurrentSyncContext is syncContext itself, so the SyncAction values set below stay on the
      // caller's context after the method returns.
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      // on charge les nouvelles données
      SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncWithAddedData;

      loadDocumentCategoryVisibilitiesResult =
        new DocumentCategoryVisibilityDalService().LoadDocumentCategoryVisibilities(filter);

      businessResult.Merge(loadDocumentCategoryVisibilitiesResult);

      if (businessResult.IsSuccess)
      {
        addedEntities = loadDocumentCategoryVisibilitiesResult.Value;
      }

      if (businessResult.IsSuccess)
      {
        // on charge les données mises à jour
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncWithUpdatedData;

        loadDocumentCategoryVisibilitiesResult =
          new DocumentCategoryVisibilityDalService().LoadDocumentCategoryVisibilities(filter);

        businessResult.Merge(loadDocumentCategoryVisibilitiesResult);

        if (businessResult.IsSuccess)
        {
          updatedEntities = loadDocumentCategoryVisibilitiesResult.Value;
        }
      }

      // LastDeletedEntityId is cleared only when both loads succeeded. deletedEntityIds stays an
      // empty list in every case.
      if (businessResult.IsSuccess)
      {
        // reset de LastDeletedEntityId dans le contexte de synchro
        // le traitement des ids supprimes est dans une autre methode
        syncContext.LastDeletedEntityId = null;
      }

      return syncContext;
    }

    /// <summary>
    /// deletedEntityIds is only null-checked. No deletion is applied, and the returned
    /// DeletedEntitiesCount is always zero.
    /// </summary>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
      ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
      ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
      ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

      // resultat de la méthode
      businessResult = new BusinessResult();
      UpdateDataResult updateDataResult = new UpdateDataResult();

      // Received items are cast to DocumentCategoryVisibility, so any other element type throws
      // while the list is built.
      DocumentCategoryVisibilityCollection newDocumentCategoryVisibilitys =
        new DocumentCategoryVisibilityCollection(addedEntities.Cast<DocumentCategoryVisibility>().ToList());

      DocumentCategoryVisibilityCollection upDocumentCategoryVisibilitys =
        new DocumentCategoryVisibilityCollection(updatedEntities.Cast<DocumentCategoryVisibility>().ToList());

      // The filter mirrors LoadData's and is passed to both DAL writes.
      DocumentCategoryVisibilityFilter filter = new DocumentCategoryVisibilityFilter
      {
        FilterInfoLevels = FilterInfoLevels.Full,
        SyncFilter = syncContext.Parameters
      };

      // Ne pas exécuter le filtre partiel sur le projet
      filter.SyncFilter.OnlyVisibleInList = false;

      List<System.Guid> documentCategoryVisibilityIds = null;
      BusinessResult rulesResult = null;
      List<System.Guid> existingDocumentCategoryVisibilityIds = null;
      List<System.Guid> nonExistingDocumentCategoryIds = null;
      List<System.Guid> nonExistingDocumentCategoryVisibilityIds = null;

      SyncSqlQueryService.CurrentSyncContext = syncContext;

      //
      // Si un élément à ajouter existe déjà on le met en mise à jour
      //
      if (newDocumentCategoryVisibilitys.IsNotNullOrEmpty())
      {
        // Existence is tested on DocumentCategoryId in PV.DocumentCategoryVisibility, so an add
        // for a category that already has a visibility row becomes an update. For example, adds
        // for categories C1 and C2 with only C1 stored leave C2 as the only add.
        documentCategoryVisibilityIds = newDocumentCategoryVisibilitys.Select(item => item.DocumentCategoryId).ToList();

        rulesResult = new BusinessResult();

        existingDocumentCategoryVisibilityIds =
          new CommonRuleService().GetExistingIds(
            documentIds: documentCategoryVisibilityIds,
            tableName: "PV.DocumentCategoryVisibility",
            fieldName: "DocumentCategoryId",
            validationKind: DataKinds.Internal,
            result: rulesResult);

        businessResult.Merge(rulesResult);

        if (businessResult.IsSuccess
          && existingDocumentCategoryVisibilityIds.IsNotNullOrEmpty())
        {
          // AddRange reads the matches from the add list, so it must come before RemoveAll.
          upDocumentCategoryVisibilitys.AddRange(
            newDocumentCategoryVisibilitys.Where(
              predicate: item => existingDocumentCategoryVisibilityIds.Contains(item.DocumentCategoryId)));

          newDocumentCategoryVisibilitys.RemoveAll(
            match: item => existingDocumentCategoryVisibilityIds.Contains(item.DocumentCategoryId));
        }
      }

      //
      // si un element à ajouter n'est pas envoyé au serveur, on se retire du processus de synchronisation
      //
      if (newDocumentCategoryVisibilitys.IsNotNullOrEmpty())
      {
        nonExistingDocumentCategoryIds = new List<System.Guid>();

        // Each visibility is checked with its own result, so a missing category drops only the
        // visibilities that point to it.
        foreach (DocumentCategoryVisibility documentCategoryVisibility in newDocumentCategoryVisibilitys)
        {
          rulesResult = new BusinessResult();

          SyncDocumentCategoryRuleService syncTaskRuleService = new SyncDocumentCategoryRuleService();

          // A stub DocumentCategory carrying only the referenced id lets the category rule service
          // check that PV.DocumentCategory still holds that row.
          syncTaskRuleService.CheckExistingData(
            documents: new[] {
              new DocumentCategory {
                Id = documentCategoryVisibility.DocumentCategoryId,
              }
            },
            getIdFunction: documentCategory => documentCategory.Id,
            syncMessageParameters: new SyncDocumentCategoryMessageParameters
            {
              MessageId = "Core.Printing.DocumentCategory.Message.SyncDocumentCategoryVisibilityMessage",
              ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
            },
            tableName: "PV.DocumentCategory",
            fieldName: "Id",
            validationKind: DataKinds.All,
            result: rulesResult);

          if (rulesResult.HasViolations())
          {
            // on mémorise les infos de resultats pour synchro
            nonExistingDocumentCategoryIds.Add(documentCategoryVisibility.DocumentCategoryId);
          }
        }

        // Removal is by category id, so every visibility with that id leaves the add list.
        foreach (System.Guid documentCategoryId in nonExistingDocumentCategoryIds)
        {
          newDocumentCategoryVisibilitys.RemoveAll(
            match: item => item.DocumentCategoryId == documentCategoryId);
        }
      }

      //
      // si un element à mettre à jour n'est pas envoyé au serveur, on se retire du processus de synchronisation
      //
      if (upDocumentCategoryVisibilitys.IsNotNullOrEmpty())
      {
        nonExistingDocumentCategoryIds = new List<System.Guid>();

        // Updated visibilities get the same category check, including the adds moved into the
        // update list above.
        foreach (DocumentCategoryVisibility documentCategoryVisibility in upDocumentCategoryVisibilitys)
        {
          rulesResult = new BusinessResult();

          SyncDocumentCategoryRuleService syncTaskRuleService = new SyncDocumentCategoryRuleService();

          syncTaskRuleService.CheckExistingData(
            documents: new[] {
              new DocumentCategory {
                Id = documentCategoryVisibility.DocumentCategoryId,
              }
            },
            getIdFunction: documentCategory => documentCategory.Id,
            syncMessageParameters: new SyncDocumentCategoryMessageParameters
            {
              MessageId = "Core.Printing.DocumentCategory.Message.SyncDocumentCategoryVisibilityMessage",
              ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
            },
            tableName: "PV.DocumentCategory",
            fieldName: "Id",
            validationKind: DataKinds.All,
            result: rulesResult);

          if (rulesResult.HasViolations())
          {
            // on mémorise les infos de resultats pour synchro
            nonExistingDocumentCategoryIds.Add(documentCategoryVisibility.DocumentCategoryId);
          }
        }

        foreach (System.Guid documentCategoryId in nonExistingDocumentCategoryIds)
        {
          upDocumentCategoryVisibilitys.RemoveAll(
            match: item => item.DocumentCategoryId == documentCategoryId);
        }
      }

      //
      // Si des elements à mettre à jour n'existent pas
      // on les rajoute puis on met une violation de modification
      // car le serveur peut envoyer les deux modifications
      // sur le même lot sans traiter les ajouts
      //
      if (!syncContext.IsUpdatingConflictedData
        && upDocumentCategoryVisibilitys.IsNotNullOrEmpty())
      {
        documentCategoryVisibilityIds = upDocumentCategoryVisibilitys.Select(item => item.DocumentCategoryId).ToList();

        nonExistingDocumentCategoryIds = new List<System.Guid>();

        rulesResult = new BusinessResult();

        // Updates whose category has no visibility row get a DeletedModified message in
        // businessResult and leave the update list. This step is skipped when the run is
        // reapplying conflicted data.
        nonExistingDocumentCategoryVisibilityIds =
          new CommonRuleService().GetUnexistingIds(
            ids: documentCategoryVisibilityIds,
            tableName: "PV.DocumentCategoryVisibility",
            fieldName: "DocumentCategoryId",
            validationKind: DataKinds.Internal,
            result: rulesResult);

        businessResult.Merge(rulesResult);

        if (businessResult.IsSuccess && nonExistingDocumentCategoryVisibilityIds.IsNotNullOrEmpty())
        {
          nonExistingDocumentCategoryIds.AddRange(
            upDocumentCategoryVisibilitys
              .Where(item => nonExistingDocumentCategoryVisibilityIds.Contains(item.DocumentCategoryId))
              .Select(item => item.DocumentCategoryId));

          foreach (System.Guid unExistingDocumentCategoryId in nonExistingDocumentCategoryVisibilityIds)
          {
            // The entity is looked up by category id so its message can be built.
            DocumentCategoryVisibility unExistingDocumentCategoryVisibility =
              upDocumentCategoryVisibilitys.First(item => item.DocumentCategoryId == unExistingDocumentCategoryId);

            new SyncDocumentCategoryVisibilityRuleService().AddBusinessSyncMessage(
              entity: unExistingDocumentCategoryVisibility,
              syncMessageParameters: new SyncDocumentCategoryVisibilityMessageParameters
              {
                MessageId = "Core.Printing.DocumentCategory.Message.SyncDocumentCategoryVisibilityMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
              },
              connect: null,
              businessResult: businessResult);
          }

          upDocumentCategoryVisibilitys.RemoveAll(
            match: item => nonExistingDocumentCategoryVisibilityIds.Contains(item.DocumentCategoryId));
        }
      }

      // un des lignes n'est pas ajouté à cause d'une erreur 
      //  ==> Ne pas le mettre à jour, car même si operation de mise à jour correcte
      //      en base, il peut avoir du code de gestion métier qui est soumis à la présence de la ligne à mettre à jour
      if (!businessResult.HasViolations())
      {
        //
        //  Effectuer les mises à jour des données
        //
        if (upDocumentCategoryVisibilitys.Any())
        {
          // The DAL result replaces businessResult rather than being merged, so the add below runs
          // only if the update produced no violations.
          businessResult = new DocumentCategoryVisibilityDalService().UpdateDocumentCategoryVisibilities(upDocumentCategoryVisibilitys, filter);
        }

        //
        //  Effectuer les ajouts de nouvelle donnée
        //
        if (!businessResult.HasViolations() && newDocumentCategoryVisibilitys.Any())
        {
          businessResult = new DocumentCategoryVisibilityDalService().AddDocumentCategoryVisibilities(newDocumentCategoryVisibilitys, filter);
        }
      }

      // Counts come from the lists after filtering, whatever the DAL calls returned.
      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
      updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = newDocumentCategoryVisibilitys.Count;
      updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = 0;
      updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = upDocumentCategoryVisibilitys.Count;

      return updateDataResult;
    }
  }
}
