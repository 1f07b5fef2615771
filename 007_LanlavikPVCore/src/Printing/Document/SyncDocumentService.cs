namespace Lanlavik.PV.Core.Printing.Document
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Printing.Document;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;
    using Lanlavik.Progiciel.Data;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// SyncDocumentService represents the service class for the entity Document.
    /// </summary>
    public class SyncDocumentService : SyncServiceBase, ISyncDocumentService
    {
        #region LoadData
        /// <summary>
        /// Loads the entities that have been deleted, added and/or modified on the database since the last synchronization.
        /// </summary>
        /// <param name="syncContext">The context of the synchronization.</param>
        /// <param name="addedEntities">Entities that have been added.</param>
        /// <param name="updatedEntities">Entities that have been updated.</param>
        /// <param name="deletedEntityIds">Identifiers of the entities that have been deleted.</param>
        /// <param name="businessResult">Result of the Business Process.</param>
        /// <returns>The updated SyncContext instance.</returns>
        public override Lanlavik.PV.Common.Sync.SyncContext LoadData(Lanlavik.PV.Common.Sync.SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Fails fast before the out parameters are assigned, so callers get no partial
            // collections on a null context.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            DocumentCollection documents = null;
            // Each output starts as an empty collection, so a failed step leaves empty results
            // rather than null.
            addedEntities = new DocumentCollection();
            updatedEntities = new DocumentCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult<DocumentCollection> result = null;

            DocumentFilter filter = new DocumentFilter
            {
                FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Dependancies,
                SyncFilter = syncContext.Parameters,
                ApplyRights = false
            };
            // Loading deleted rows as well as visible ones needs this flag cleared; it is set on
            // syncContext.Parameters itself, so the caller's context keeps it false.
            filter.SyncFilter.OnlyVisibleInList = false;

            // The DAL query reads SyncAction from this shared context, so each LoadDocuments call
            // below must follow the SyncAction it is meant to load.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Get added entities.            
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            result = DocumentDalService.LoadDocuments(filter);

            businessResult.Merge(result);
            // Later steps run only while every merged result so far succeeded; one failure skips
            // the remaining loads.
            if (businessResult.IsSuccess)
            {
                addedEntities = result.Value;
            }

            // Get updated entities.   
            if (businessResult.IsSuccess)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                result = DocumentDalService.LoadDocuments(filter);

                businessResult.Merge(result);
                if (businessResult.IsSuccess)
                {
                    updatedEntities = result.Value;
                }
            }

            // Get logically deleted entities.            
            if (businessResult.IsSuccess)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.SyncDelete;
                result = DocumentDalService.LoadDocuments(filter);

                businessResult.Merge(result);
                if (businessResult.IsSuccess)
                {
                    documents = result.Value;
                    // Deleted documents come back as full entities, but only their identifiers are
                    // returned; the projection is deferred until enumerated.
                    deletedEntityIds = documents.Select(document => document.Id);
                }
            }

            return syncContext;
        }
        #endregion LoadData

        #region UpdateData
        /// <summary>
        /// Updates the data on the current database with the entities that have been sent from another database.
        /// </summary>
        /// <param name="syncContext">The context of the synchronization.</param>
        /// <param name="addedEntities">Entities that have been sent from another database and will be added.</param>
        /// <param name="updatedEntities">Entities that have been updated from another database and will be updated.</param>
        /// <param name="deletedEntityIds">Identifiers of the entities that have been deleted from another database and will be deleted.</param>
        /// <param name="switchedEntityIds">Identifiers of the entities that have switched identifiers in another database and will also switch identifiers here.</param>
        /// <param name="businessResult">Result of the Business Process.</param>
        /// <returns>The final status of the synchronization.</returns>
        public override UpdateDataResult UpdateData(Lanlavik.PV.Common.Sync.SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();

            UpdateDataResult updateDataResult = new UpdateDataResult();
            // Inputs are copied into new lists, so moving items between add and update never
            // alters the caller's collections.
            var documentsToAdd = new DocumentCollection(addedEntities.Cast<Document>().ToList());
            var documentsToUpdate = new DocumentCollection(updatedEntities.Cast<Document>().ToList());
            var documentIdsToDelete = new List<Guid>(deletedEntityIds.Cast<Guid>());

            DocumentFilter filter = new DocumentFilter();
            filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Dependancies;
            filter.SyncFilter = syncContext.Parameters;

            // If sync of managed documents only, do not get setting dependancy
            if (syncContext.DataKind == Common.DataKinds.ManagedDocumentsOnly)
            {
                filter.AddDocumentSettings = false;
            }

            filter.SyncFilter.OnlyVisibleInList = false;

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Delete entities.   
            if (!businessResult.HasViolations() && documentIdsToDelete.Any())
            {
                businessResult = DocumentDalService.DeleteDocuments(documentIdsToDelete);
            }

            // Add entities.
            if (businessResult.IsSuccess && documentsToAdd.IsNotNullOrEmpty())
            {
                var documentIdsToVerify = documentsToAdd.Select(item => item.Id).ToList();
                var verifyResult = new BusinessResult();
                List<Guid> existingDocumentIds = null;
                // Incoming "added" documents that already exist here are turned into updates
                // instead of being inserted twice.
                existingDocumentIds = new CommonRuleService().GetExistingIds(documentIdsToVerify, "PV.Document", "Id", null, verifyResult);
                businessResult.Merge(verifyResult);
                // With three added ids of which one exists, that one moves to the update list and
                // two remain to add.
                if (businessResult.IsSuccess && existingDocumentIds != null && existingDocumentIds.Any())
                {
                    documentsToUpdate.AddRange(documentsToAdd.Where((item) => existingDocumentIds.Contains(item.Id)));
                    documentsToAdd.RemoveAll(item => existingDocumentIds.Contains(item.Id));
                }
            }

            // Update entities.           
            List<Guid> changedForeignKeyIdentities = new List<Guid>();
            // When conflicted data is being reapplied, the existence check is skipped and every
            // update is sent as is.
            if (businessResult.IsSuccess && !syncContext.IsUpdatingConflictedData && documentsToUpdate.IsNotNullOrEmpty())
            {
                var verifyResult = new BusinessResult();
                var unexistingDocumentIds = new CommonRuleService().GetUnexistingIds(documentsToUpdate.Select(item => item.Id).ToList(), "PV.Document", "Id", null, verifyResult);
                businessResult.Merge(verifyResult);
                if (businessResult.IsSuccess && unexistingDocumentIds != null && unexistingDocumentIds.Any())
                {
                    // These ids are collected but not read later in this method.
                    changedForeignKeyIdentities.AddRange(documentsToUpdate.Where(item => unexistingDocumentIds.Contains(item.Id)).Select(item => item.Id));
                    foreach (var unExistingDocumentCategoryId in unexistingDocumentIds)
                    {
                        // A document deleted here but modified remotely raises a DeletedModified
                        // conflict message instead of an update.
                        Document unExistingDocument = documentsToUpdate.First(item => item.Id == unExistingDocumentCategoryId);
                        SyncDocumentRuleService syncDocumentRuleService = new SyncDocumentRuleService();
                        SyncDocumentMessageParameters syncMessageParameters = new SyncDocumentMessageParameters
                        {
                            MessageId = "Core.Printing.Document.Message.SyncDocumentMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                        };

                        syncDocumentRuleService.AddBusinessSyncMessage(unExistingDocument, syncMessageParameters, businessResult: businessResult);
                    }
                    // Conflicted documents are dropped so the update below touches only rows that
                    // still exist.
                    documentsToUpdate.RemoveAll(item => unexistingDocumentIds.Contains(item.Id));
                }
            }

            // Updates precede adds and run only while no violation (a conflict message included)
            // is recorded; each call's result is merged into businessResult.
            if (!businessResult.HasViolations() && documentsToUpdate.Any())
            {
                businessResult.Merge(DocumentDalService.UpdateDocuments(documentsToUpdate));
            }

            if (!businessResult.HasViolations() && documentsToAdd.Any())
            {
                businessResult.Merge(DocumentDalService.AddDocuments(documentsToAdd, filter));
            }

            // Set the synchronization status.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts reflect the lists after reclassification and removal, whether or not the
            // writes succeeded.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = documentsToAdd.Count();
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = documentIdsToDelete.Count();
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = documentsToUpdate.Count();

            return updateDataResult;
        }
        #endregion UpdateData
    }
}
