/*
 * Synchronizes document categories in both directions: LoadData reads the local added, updated and
 * deleted categories for a sync run, and UpdateData applies a received batch. Both methods reach
 * the DAL through the static SyncSqlQueryService.CurrentSyncContext, so that context must be set,
 * and its SyncAction switched, before each DAL call. UpdateData reconciles the batch before
 * writing. Deletions come first, then adds that already exist become updates, and categories
 * pointing at missing documents are dropped. Updates whose row is gone are reported as conflicts
 * and returned for deletion. Updates are written before adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Printing.Document
{
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;
  public class SyncDocumentCategoryService : SyncServiceBase, ISyncDocumentCategoryService
  {
    /// <summary>
    /// Runs the same category query three times, once per SyncAction, so the sync SQL layer returns
    /// the added, updated and deleted rows in turn. Each later query runs only while every earlier
    /// one succeeded. On a failure the remaining out values keep their empty defaults.
    /// </summary>
    public override SyncContext LoadData(
      SyncContext syncContext,
      out IEnumerable addedEntities,
      out IEnumerable updatedEntities,
      out IEnumerable deletedEntityIds,
      out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof (syncContext));
      DocumentCategoryCollection documentCategories = null;
      addedEntities = new DocumentCategoryCollection();
      updatedEntities = new DocumentCategoryCollection();
      deletedEntityIds = new List<Guid>();
      businessResult = new BusinessResult();
      BusinessResult<DocumentCategoryCollection> documentCategoriesResult = null;
      // GeneralFilterInfoLevel limits the loaded detail and ApplyRights false switches rights
      // filtering off. OnlyVisibleInList is then cleared on the sync parameters before any load.
      DocumentCategoryFilter filter = new DocumentCategoryFilter()
      {
        FilterInfoLevels = FilterInfoLevels.GeneralFilterInfoLevel,
        SyncFilter = syncContext.Parameters,
        ApplyRights = false
      };
      filter.SyncFilter.OnlyVisibleInList = false;
      // CurrentSyncContext is the same object as syncContext, so setting SyncAction here also
      // changes the caller's context. After all three loads run, it is left holding Deleted.
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
      documentCategoriesResult = DocumentCategoryDalService.LoadDocumentCategories(filter, null);
      // Merging means a failed load leaves IsSuccess false, which skips every following load.
      businessResult.Merge(documentCategoriesResult);
      if (businessResult.IsSuccess)
        addedEntities = documentCategoriesResult.Value;
      if (businessResult.IsSuccess)
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
        documentCategoriesResult = DocumentCategoryDalService.LoadDocumentCategories(filter, null);
        businessResult.Merge(documentCategoriesResult);
        if (businessResult.IsSuccess)
          updatedEntities = documentCategoriesResult.Value;
      }
      if (businessResult.IsSuccess)
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
        documentCategoriesResult = DocumentCategoryDalService.LoadDocumentCategories(filter, null);
        businessResult.Merge(documentCategoriesResult);
        if (businessResult.IsSuccess)
        {
          documentCategories = documentCategoriesResult.Value;
          // Only the ids of deleted categories are returned. The Select is not materialized, so it
          // is evaluated when the caller enumerates it.
          deletedEntityIds = documentCategories.Select<DocumentCategory, Guid>(documentCategory => documentCategory.Id);
        }
      }
      return syncContext;
    }

    /// <summary>
    /// Added and updated entities are cast to DocumentCategory and deleted ids to Guid without
    /// checks, so an element of another type throws while the lists below are built.
    /// </summary>
    public override UpdateDataResult UpdateData(
      SyncContext syncContext,
      IEnumerable addedEntities,
      IEnumerable updatedEntities,
      IEnumerable deletedEntityIds,
      Dictionary<object, object> switchedEntityIds,
      out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof (syncContext));
      ParameterHelper.CheckNullParameter(addedEntities, nameof (addedEntities));
      ParameterHelper.CheckNullParameter(updatedEntities, nameof (updatedEntities));
      ParameterHelper.CheckNullParameter(deletedEntityIds, nameof (deletedEntityIds));
      businessResult = new BusinessResult();
      UpdateDataResult updateDataResult = new UpdateDataResult();
      DocumentCategoryCollection addedDocumentCategories = new DocumentCategoryCollection(addedEntities.Cast<DocumentCategory>().ToList<DocumentCategory>());
      DocumentCategoryCollection updatedDocumentCategories = new DocumentCategoryCollection(updatedEntities.Cast<DocumentCategory>().ToList<DocumentCategory>());
      List<Guid> deletedDocumentCategoryIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
      // This filter, also with OnlyVisibleInList cleared, is passed to every DAL write below.
      DocumentCategoryFilter documentCategoryFilter = new DocumentCategoryFilter() { FilterInfoLevels = FilterInfoLevels.GeneralFilterInfoLevel, SyncFilter = syncContext.Parameters };
      documentCategoryFilter.SyncFilter.OnlyVisibleInList = false;
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      // Deletions run first, and their result becomes the method's business result, so the later
      // merges add to it.
      if (!businessResult.HasViolations() && deletedDocumentCategoryIds.Any<Guid>())
        businessResult = DocumentCategoryDalService.DeleteDocumentCategories(deletedDocumentCategoryIds, documentCategoryFilter);
      if (addedDocumentCategories.IsNotNullOrEmpty<DocumentCategory>())
      {
        List<Guid> list = addedDocumentCategories.Select<DocumentCategory, Guid>(item => item.Id).ToList<Guid>();
        BusinessResult existingIdsResult = new BusinessResult();
        List<Guid> existingDocumentCategoryIds = null;
        // Adds whose Id already exists in PV.DocumentCategory are turned into updates. For
        // example, with added A and B where only A is stored, updates gain A and the add list
        // keeps only B.
        existingDocumentCategoryIds = new CommonRuleService().GetExistingIds(list, "PV.DocumentCategory", "Id", businessResult: existingIdsResult);
        businessResult.Merge(existingIdsResult);
        if (businessResult.IsSuccess && existingDocumentCategoryIds.IsNotNullOrEmpty())
        {
          // AddRange must run before RemoveAll, because it reads the matching items from the add
          // list that RemoveAll then removes.
          updatedDocumentCategories.AddRange(addedDocumentCategories.Where<DocumentCategory>(item => existingDocumentCategoryIds.Contains(item.Id)));
          addedDocumentCategories.RemoveAll(item => existingDocumentCategoryIds.Contains(item.Id));
        }
      }
      // A category referencing a document that no longer exists is dropped instead of being added;
      // each category is checked with a fresh check result, so only the offending ones are dropped.
      if (addedDocumentCategories.IsNotNullOrEmpty<DocumentCategory>())
      {
        BusinessResult checkResult = new BusinessResult();
        List<Guid> list = new List<Guid>();
        foreach (DocumentCategory documentCategory in addedDocumentCategories)
        {
          checkResult = new BusinessResult();
          new SyncDocumentRuleService().CheckExistingData<Lanlavik.PV.Common.Printing.Document.Document>(documentCategory.Documents, document => document.Id, new SyncDocumentMessageParameters()
          {
            MessageId = "Core.Printing.DocumentCategory.Message.SyncDocumentCategoryMessage",
            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
          }, "PV.Document", "Id", DataKinds.Description, businessResult: checkResult);
          if (checkResult.HasViolations())
            list.Add(documentCategory.Id);
        }
        foreach (Guid documentId in list)
          addedDocumentCategories.RemoveAll(item => item.Id == documentId);
      }
      // Updated categories get the same document check as added ones, including the adds moved
      // into the update list above.
      if (updatedDocumentCategories.IsNotNullOrEmpty<DocumentCategory>())
      {
        BusinessResult checkResult = new BusinessResult();
        List<Guid> list = new List<Guid>();
        foreach (DocumentCategory documentCategory in updatedDocumentCategories)
        {
          checkResult = new BusinessResult();
          new SyncDocumentRuleService().CheckExistingData<Lanlavik.PV.Common.Printing.Document.Document>(documentCategory.Documents, document => document.Id, new SyncDocumentMessageParameters()
          {
            MessageId = "Core.Printing.DocumentCategory.Message.SyncDocumentCategoryMessage",
            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
          }, "PV.Document", "Id", DataKinds.Description, businessResult: checkResult);
          if (checkResult.HasViolations())
            list.Add(documentCategory.Id);
        }
        foreach (Guid documentId in list)
          updatedDocumentCategories.RemoveAll(item => item.Id == documentId);
      }
      List<Guid> entityIdsToDelete = new List<Guid>();
      // When the run is not reapplying conflicted data, updates whose category row no longer
      // exists are not written. Each one gets a DeletedModified message in the business result,
      // its id goes to EntityIdsToDelete, and it leaves the update list.
      if (!syncContext.IsUpdatingConflictedData && updatedDocumentCategories.IsNotNullOrEmpty<DocumentCategory>())
      {
        BusinessResult unexistingIdsResult = new BusinessResult();
        List<Guid> unexistingIds = new CommonRuleService().GetUnexistingIds<Guid>(updatedDocumentCategories.Select<DocumentCategory, Guid>(item => item.Id).ToList<Guid>(), "PV.DocumentCategory", "Id", businessResult: unexistingIdsResult);
        businessResult.Merge(unexistingIdsResult);
        if (businessResult.IsSuccess && unexistingIds.IsNotNullOrEmpty<Guid>())
        {
          entityIdsToDelete.AddRange(updatedDocumentCategories.Where<DocumentCategory>(item => unexistingIds.Contains(item.Id)).Select<DocumentCategory, Guid>(item => item.Id));
          foreach (Guid unExistingDocumentCategoryId in unexistingIds)
          {
            Guid documentCategoryId = unExistingDocumentCategoryId;
            // The entity is looked up in the update list by id so its message can be built.
            DocumentCategory entity = updatedDocumentCategories.First<DocumentCategory>(item => item.Id == documentCategoryId);
            new SyncDocumentCategoryRuleService().AddBusinessSyncMessage(entity, new SyncDocumentCategoryMessageParameters()
            {
              MessageId = "Core.Printing.DocumentCategory.Message.SyncDocumentCategoryMessage",
              ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
            }, null, businessResult);
          }
          updatedDocumentCategories.RemoveAll(item => unexistingIds.Contains(item.Id));
        }
      }
      // Each DAL result is merged into the business result, so a failed update stops the add step
      // and earlier conflict messages are kept.
      if (businessResult.IsSuccess && updatedDocumentCategories.Any<DocumentCategory>())
        businessResult.Merge(DocumentCategoryDalService.UpdateDocumentCategories(updatedDocumentCategories, documentCategoryFilter, null));
      if (businessResult.IsSuccess && addedDocumentCategories.Any<DocumentCategory>())
        businessResult.Merge(DocumentCategoryDalService.AddDocumentCategories(addedDocumentCategories, documentCategoryFilter, null));
      // Counts are read from the lists after filtering, whatever the DAL calls returned. The
      // deleted count is the number of ids received.
      updateDataResult.EntityIdsToDelete = entityIdsToDelete;
      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
      updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedDocumentCategories.Count;
      updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedDocumentCategoryIds.Count;
      updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedDocumentCategories.Count;
      return updateDataResult;
    }
  }
}
