/*
 * Synchronizes document visibility records, identified by DocumentTaskPVId, by loading changed
 * rows for a sync and applying incoming ones. LoadData sets the static
 * SyncSqlQueryService.CurrentSyncContext and changes its SyncAction before each DAL query, so the
 * same filter returns first the added rows and then the updated rows. UpdateData moves incoming
 * adds that already exist into the update set and drops entries whose linked Document is missing.
 * Outside conflict-update mode it also drops updates whose visibility row no longer exists, adding
 * a message for each. It then writes updates before adds and reports counts of the filtered sets,
 * with deletions always counted as zero.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Printing.Document
{
    using Document = Lanlavik.PV.Common.Printing.Document.Document;

    /// <summary>
    /// Service de synchronisation des Contenu sur tâche
    /// </summary>
    public class SyncDocumentVisibilityService : SyncServiceBase, ISyncDocumentVisibilityService
    {
        /// <summary>
        /// Charger les contenu sur tâche à synchroniser
        /// </summary>
        /// <param name="syncContext">Le contexte de synchro</param>
        /// <param name="addedEntities">Les entités ajoutées</param>
        /// <param name="updatedEntities">Les entités modifiées</param>
        /// <param name="deletedEntityIds">Les entités supprimées</param>
        /// <param name="businessResult">Le résultat métier</param>
        /// <returns>Le contexte de synchro modifié</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities,
                                                out IEnumerable updatedEntities,
                                                out IEnumerable deletedEntityIds,
                                                out BusinessResult businessResult)
        {
            // syncContext is checked first because its Parameters and LastDeletedEntityId are used
            // below.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // On initialise les variables de retour pour qu'elles ne soit pas nulles même en cas d'erreur
            addedEntities = new DocumentVisibilityCollection();
            updatedEntities = new DocumentVisibilityCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            // Variables locales
            BusinessResult<DocumentVisibilityCollection> loadResult = null;

            // Mise en place du filtre de synchronisation
            DocumentVisibilityFilter filter = new DocumentVisibilityFilter()
            {
                FilterInfoLevels = FilterInfoLevels.Minimum, 
                SyncFilter = syncContext.Parameters
            };
            // Visibility in lists is not used to narrow the sync load, so rows are read whatever
            // that flag was in the incoming parameters.
            filter.SyncFilter.OnlyVisibleInList = false;

            // On renseigne le SyncContext pour le CurrentSyncContext pour le filtre des entités supprimées
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Chargement des contenu sur tâche ajoutés
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
            // The query that runs depends on the SyncAction set just above on the shared static
            // context, not on the filter, which is the same for both passes.
            loadResult = new DocumentVisibilityDalService().LoadDocumentVisibilities(filter);
            // Merge gathers any errors into businessResult, and IsSuccess is checked afterwards to
            // decide whether the loaded value is kept.
            businessResult.Merge(loadResult);
            if (businessResult.IsSuccess)
            {
                // On failure addedEntities keeps the empty collection set above, so callers never
                // receive null.
                addedEntities = loadResult.Value;
            }

            // Chargement des  contenu sur tâche modifiés
            if (businessResult.IsSuccess)
            {
                // The updated pass only runs if the added pass succeeded, so a first failure
                // leaves updatedEntities empty.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                loadResult = new DocumentVisibilityDalService().LoadDocumentVisibilities(filter);
                businessResult.Merge(loadResult);
                if (businessResult.IsSuccess)
                {
                    updatedEntities = loadResult.Value;
                }
            }

            // On supprime la valeur de la variable d'instance car elle est maintenant inutile et on pourrait rencontrer des comportements 
            if (businessResult.IsSuccess)
            {
                // LastDeletedEntityId is cleared only on success; this method returns no
                // deletions, so deletedEntityIds stays an empty list.
                syncContext.LastDeletedEntityId = null;
            }

            // The same syncContext instance that was passed in is returned, now carrying
            // SyncAction Updated if both passes ran.
            return syncContext;
        }

        /// <summary>
        /// Applies incoming visibilities, filtering them through existence checks before writing,
        /// and returns the counts of what was kept in the add and update lists.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities,
                                                        IEnumerable updatedEntities,
                                                        IEnumerable deletedEntityIds,
                                                        Dictionary<object, object> switchedEntityIds,
                                                        out BusinessResult businessResult)
        {
            // These checks run before any list is built, because each enumerable is cast and
            // copied below.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            // Creation du resultat et initialisation des parametres de la synchro
            businessResult = new BusinessResult();
            UpdateDataResult result = new UpdateDataResult();
            // Cast throws if an element is not a DocumentVisibility, and ToList makes new lists,
            // so the RemoveAll and AddRange calls below never touch the caller's enumerables.
            DocumentVisibilityCollection toAddList = new DocumentVisibilityCollection(addedEntities.Cast<DocumentVisibility>().ToList());
            DocumentVisibilityCollection toUpdateList = new DocumentVisibilityCollection(updatedEntities.Cast<DocumentVisibility>().ToList());

            // Mise en place du filtre de synchronisation
            DocumentVisibilityFilter filter = new DocumentVisibilityFilter()
            {
                FilterInfoLevels = FilterInfoLevels.Minimum,
                SyncFilter = syncContext.Parameters
            };
            // Uses the same list-visibility rule as LoadData, so writes are not limited to rows
            // visible in lists.
            filter.SyncFilter.OnlyVisibleInList = false;

            // Déclaration des variables
            List<Guid> existingDocumentVisibilityIds = null;
            BusinessResult checkExistingResult = null;
            List<Guid> errorIds = null;
            List<Guid> unexistingIds = null;

            // initialisation du CurrentSyncContext
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Contrôle des contenu sur tâche existants
            if (toAddList.IsNotNullOrEmpty())
            {
                // récupération des ids des contenus sur tâches à ajouter
                List<Guid> ids = toAddList.Select(item => item.DocumentTaskPVId).ToList();
                // chargement des ids existants
                checkExistingResult = new BusinessResult();
                existingDocumentVisibilityIds = null;
                // Looks up which incoming ids already exist in the DocumentVisibility table,
                // matched on its first primary key column; errors land in checkExistingResult and
                // are merged just below.
                existingDocumentVisibilityIds = new CommonRuleService().GetExistingIds(ids,
                                                        TableMetaData.Create<DocumentVisibility>().TableName, 
                                                        TableMetaData.Create<DocumentVisibility>().PrimaryKeyDefinitions[0].DataBaseFieldName,
                                                        DataKinds.PK, null, checkExistingResult);
                businessResult.Merge(checkExistingResult);
                // ajout des contenu sur tâche a modifier 
                if (businessResult.IsSuccess && existingDocumentVisibilityIds.IsNotNullOrEmpty())
                {
                    // Example: adds A, B and C, with B already in the table, leave toUpdateList
                    // gaining B and toAddList holding A and C. AddRange runs before RemoveAll, so
                    // B is copied before it is removed.
                    toUpdateList.AddRange(toAddList.Where(item => existingDocumentVisibilityIds.Contains(item.DocumentTaskPVId)));
                    toAddList.RemoveAll(item => existingDocumentVisibilityIds.Contains(item.DocumentTaskPVId));
                }
            }

            // contrôle des documents liées
            if (toAddList.IsNotNullOrEmpty())
            {
                // Each pending add is checked on its own against the Document table, so one
                // missing document only excludes its own visibility.
                errorIds = new List<Guid>();
                foreach (DocumentVisibility item in toAddList)
                {
                    checkExistingResult = new BusinessResult();
                    SyncDocumentRuleService syncService = new SyncDocumentRuleService();
                    List<Document> currentItems = new List<Document>();
                    // A throwaway Document is built whose Id is the visibility's DocumentTaskPVId,
                    // so that key is what gets looked up in the Document table.
                    currentItems.Add(new Document() { Id = item.DocumentTaskPVId });
                    syncService.CheckExistingData(
                        currentItems, (document) => document.Id,
                        new SyncDocumentMessageParameters()
                        {
                            MessageId = "Core.Printing.Document.Message.SyncDocumentVisibilityMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                        },
                        TableMetaData.Create<Document>().TableName, TableMetaData.Create<Document>().PrimaryKeyDefinitions[0].DataBaseFieldName,
                        DataKinds.PK, null,
                        checkExistingResult);
                    // This per-item result is not merged into businessResult here, so a missing
                    // document just drops the item from the add list.
                    if (checkExistingResult.HasViolations())
                        errorIds.Add(item.DocumentTaskPVId);
                }

                // Removal is done after the loop because removing from toAddList while enumerating
                // it with foreach would break the enumeration.
                foreach (Guid documentId in errorIds)
                    toAddList.RemoveAll(item => item.DocumentTaskPVId == documentId);
            }

            // The same document check is applied to updates, including adds moved into
            // toUpdateList above.
            if (toUpdateList.IsNotNullOrEmpty())
            {
                errorIds = new List<Guid>();
                foreach (DocumentVisibility item in toUpdateList)
                {
                    checkExistingResult = new BusinessResult();
                    SyncDocumentRuleService syncService = new SyncDocumentRuleService();
                    List<Document> currentItems = new List<Document>();
                    currentItems.Add(new Document() { Id = item.DocumentTaskPVId });
                    syncService.CheckExistingData(
                        currentItems, (document) => document.Id,
                        new SyncDocumentMessageParameters()
                        {
                            MessageId = "Core.Printing.Document.Message.SyncDocumentVisibilityMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                        },
                        TableMetaData.Create<Document>().TableName, TableMetaData.Create<Document>().PrimaryKeyDefinitions[0].DataBaseFieldName,
                        DataKinds.PK, null,
                        checkExistingResult);
                    if (checkExistingResult.HasViolations())
                        errorIds.Add(item.DocumentTaskPVId);
                }

                foreach (Guid documentId in errorIds)
                    toUpdateList.RemoveAll(item => item.DocumentTaskPVId == documentId);
            }
                
            // En mode synchro massive on ne controle pas l'existence des contenu sur tâche à supprimer
            // Mais nous devons remonter un message d'avertissement via le résultat métier (businessResult)
            if (!syncContext.IsUpdatingConflictedData)
            {
                // Contrôle de l'existance des contenu sur tâche à modifier
                if (toUpdateList.IsNotNullOrEmpty())
                {
                    List<Guid> toReactivateIds = new List<Guid>();

                    checkExistingResult = new BusinessResult();
                    // Returns the update ids that have no DocumentVisibility row, meaning rows
                    // deleted on this side that the incoming data tries to modify.
                    unexistingIds = new CommonRuleService().GetUnexistingIds(toUpdateList.Select(item => item.DocumentTaskPVId).ToList(),
                                                                            TableMetaData.Create<DocumentVisibility>().TableName,
                                                                            TableMetaData.Create<DocumentVisibility>().PrimaryKeyDefinitions[0].DataBaseFieldName,
                                                                            DataKinds.PK, null, checkExistingResult);

                    // Any error from this lookup is merged, so it blocks both writes below through
                    // HasViolations.
                    businessResult.Merge(checkExistingResult);

                    if (businessResult.IsSuccess && unexistingIds.IsNotNullOrEmpty())
                    {
                        toReactivateIds.AddRange(toUpdateList.Where(item => unexistingIds.Contains(item.DocumentTaskPVId)).Select(item => item.DocumentTaskPVId));

                        // On ajoute le message d'erreur
                        foreach (Guid unExistingDocumentCategoryId in unexistingIds)
                        {
                            // On recherche les éléments
                            DocumentVisibility documentVisibility = toUpdateList.First(item => item.DocumentTaskPVId == unExistingDocumentCategoryId);

                            // For each missing row a DeletedModified message is recorded in
                            // businessResult, and the row is then removed from the update list.
                            // First cannot throw here, because every id in unexistingIds came from
                            // toUpdateList.
                            SyncDocumentVisibilityRuleService syncService = new SyncDocumentVisibilityRuleService();
                            syncService.AddBusinessSyncMessage(documentVisibility,
                                new SyncDocumentVisibilityMessageParameters()
                                {
                                    MessageId = "Core.Printing.Document.Message.SyncDocumentVisibilityMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                                }, null, businessResult);
                        }

                        // Suppression du résultat
                        toUpdateList.RemoveAll(item => unexistingIds.Contains(item.DocumentTaskPVId));
                    }
                }
            }

            // Updates are written only when no violation has been recorded. The DAL result
            // replaces businessResult rather than being merged into it, so earlier messages are
            // discarded.
            if (!businessResult.HasViolations() && toUpdateList.Any())
            {
                businessResult = new DocumentVisibilityDalService().UpdateDocumentVisibilities(toUpdateList, filter);
            }

            if (!businessResult.HasViolations() && toAddList.Any())
            {
                // Adds run only if the update step left no violations, and this result again
                // replaces businessResult, so only the last write's outcome is returned.
                businessResult = new DocumentVisibilityDalService().AddDocumentVisibilities(toAddList, filter);
            }

            // calcul des entités synchronisées
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts come from the filtered lists whether or not the writes succeeded. Example:
            // three adds with one already existing and one missing its document give
            // AddedEntitiesCount 1.
            result.SynchronizedElementsInfos.AddedEntitiesCount = toAddList.Count;
            // deletedEntityIds is only checked for null and is not processed by this method, so
            // deletions are reported as zero.
            result.SynchronizedElementsInfos.DeletedEntitiesCount = 0;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = toUpdateList.Count;

            // Only counts are carried in the result; errors and messages reach the caller through
            // the out businessResult.
            return result;
        }
    }
}
