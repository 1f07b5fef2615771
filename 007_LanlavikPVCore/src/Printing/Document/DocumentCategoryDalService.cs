/*
 * Reads and writes print document categories for the current domain, across the tables
 * PV.DocumentCategory, PV.DocumentCategoryVisibility and PV.DocumentCategory_Document. Loading
 * builds the category list filtered by domain or by sync ids, can drop entries through
 * RightRuleService, then fills each category's documents through LoadDocumentsFromDocumentCategory
 * and reads its visibility and order, falling back to the Lanlavik domain's row. Add, update and
 * delete run their statements inside a DataAccessSession and call Complete only while the shared
 * BusinessResult is still successful. The private helpers compute order numbers and insert
 * document links, and they report into the caller's result. Nested calls receive the same connect
 * or session.Connection.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Printing.DocumentCategory;
using Lanlavik.PV.Core.Right;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Static and stateless: every method builds its own sessions and queries, and reads the
    /// current domain id through SqlQueryService each time it sets a parameter.
    /// </summary>
    public static class DocumentCategoryDalService
    {
        #region Chargement

        /// <summary>
        /// Permet de charger une catégorie d'édition ou des catégories d'éditions.
        /// </summary>
        /// <param name="documentCategoryFilter">Critères de filtrage pour la récupération des catégories d'éditions</param>
        /// <param name="connect">Connexion</param>
        /// <returns>Résultat métier contenant la collection des catégories d'éditions.</returns>
        public static BusinessResult<DocumentCategoryCollection> LoadDocumentCategories(
                DocumentCategoryFilter documentCategoryFilter,
                Connect connect = null)
        {
            // The filter is dereferenced right after this check, so it must be non-null.
            ParameterHelper.CheckNullParameter(documentCategoryFilter, nameof(documentCategoryFilter));
            // Receives only whether the SynchronizationMode flag is set among the filter's info
            // levels.
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronizationMode));

            //Résultat métier
            var result = new BusinessResult<DocumentCategoryCollection>();

            //Variable de résultat
            DocumentCategoryCollection resultCategory = null;
            // Declared once and reassigned for each row read, so each added item is a new
            // instance.
            Common.Printing.Document.DocumentCategory documentCategory;

            // The Lanlavik domain id is fetched through the context, and its result is merged into
            // the returned result. A failure there skips the whole database block.
            int lanlavikDomainId = PVContextService.GetLanlavikDomain(out BusinessResult patternResult);
            // A failed domain lookup makes result.IsSuccess false, and then resultCategory stays
            // null.
            result.Merge(patternResult);

            // Both start as empty results so that they are never null, even when rights are not
            // applied; they are replaced by the rights service's answers below.
            var loadCategoryComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();
            var loadDocumentComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();

            // Read once for the whole call; SyncAction.Delete makes the loop read only the Id of
            // each category and skips documents and visibility.
            var syncAction = SyncSqlQueryService.GetSyncAction();
            // One instance serves the category check and every per-category document check.
            var rightRuleService = new RightRuleService();
            if (result.IsSuccess)
            {
                // A using declaration, so the session is disposed at the end of this if block; the
                // writes and reads only become final through Complete near the end.
                using var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, result);
                //Récupère de la table DocumentCategory les l'id, le nom et l'order des catégories d'éditions
                var selectQuery = "@SELECT \r\n" +
                                            "PV.DocumentCategory.Id,\r\n" +
                                            "PV.DocumentCategory.DomainId,\r\n" +
                                            "PV.DocumentCategory.Name," + SqlQueryService.GetResourceStringFromTarget("PV.DocumentCategory.NameResourceId", "LocalName") + ",\r\n" +
                                            "PV.DocumentCategory.ComputedRightId,\r\n" +
                                            "PV.DocumentCategory.Code\r\n" +
                                        "@FROM\r\n" +
                                            "PV.DocumentCategory ";

                // An equality test, not HasFlag: a level that combines SynchronizationMode with
                // another flag still takes this domain branch. Only the exact SynchronizationMode
                // value reaches the sync-id branch, and with no ids it adds no WHERE, so every row
                // of the table is read.
                if (documentCategoryFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationMode)
                {
                    //Filtrage des catégories d'éditions pour ne voir que les référentiels et celles créées par l'utilisateur.
                    selectQuery += " @WHERE PV.DocumentCategory.DomainId = @DomainId\r\n" +
                                        "OR PV.DocumentCategory.DomainId = @LanlavikDomainId ";
                }
                // Dans le cas d'une gestion de workspace via le MWC, on peut avoir une liste d'ids (le workspace en cours et sa référence), 
                // de fait on ne rajoute pas le filtre par domainId, de ce fait il ne faut pas l'utiliser en cas de liste d'id non vide.
                else if (documentCategoryFilter.SyncFilter.IdsToLoad != null && documentCategoryFilter.SyncFilter.IdsToLoad.Count > 0)
                {
                    // Limits the rows to the ids of the sync filter, with no domain condition.
                    selectQuery += " @WHERE PV.DocumentCategory.Id IN (SELECT Id FROM @IdsToLoad) ";
                }

                // Ends the statement after whichever WHERE clause was appended, or after the FROM
                // when none was.
                selectQuery += "; ";

                using var documentCategoryCommand = session.CreateSqlCommand(selectQuery);
                // Both domain parameters are set even on the sync path, where the query text does
                // not use them.
                documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                documentCategoryCommand.SetParam("@LanlavikDomainId", lanlavikDomainId);

                // Gets the table name, the key column and the filter, and works on the command
                // already holding the query and its parameters.
                SqlQueryService.CompleteQuery(documentCategoryCommand, "PV.DocumentCategory", "Id", documentCategoryFilter);

                // The reader is disposed before the rights and document queries run on the same
                // session.
                using (DataAccessReaderResult documentCategoryReader = documentCategoryCommand.ExecuteReader())
                {
                    //Créé une liste de DocumentCategory 
                    resultCategory = new DocumentCategoryCollection();
                    while (documentCategoryReader.Read())
                    {
                        //Instanciation des objets DocumentCategory qui doivent être retournés
                        documentCategory = new Common.Printing.Document.DocumentCategory();

                        // The Id goes through SyncSqlQueryService.GetEntityId, while the
                        // planification method reads it with GetGuidValue.
                        documentCategory.Id = SyncSqlQueryService.GetEntityId(documentCategoryReader, nameof(Common.Printing.Document.DocumentCategory.Id));
                        //On ne charge le reste que s'il ne s'agit pas d'une sync
                        if (syncAction != SyncAction.Delete)
                        {
                            // The localized name wins; a null or empty LocalName falls back to the
                            // Name column.
                            string localName = documentCategoryReader.GetStringValue("LocalName");
                            if (string.IsNullOrEmpty(localName))
                            {
                                documentCategory.Name = documentCategoryReader.GetStringValue(nameof(Common.Printing.Document.DocumentCategory.Name));
                            }
                            else
                            {
                                documentCategory.Name = localName;
                            }

                            // IsReferential is 1 only for rows owned by the Lanlavik domain. Rows
                            // of the current domain get 0.
                            if (documentCategoryReader.GetValue<int>(nameof(Common.Printing.Document.DocumentCategory.DomainId)) == lanlavikDomainId)
                            {
                                documentCategory.IsReferential = 1;
                            }
                            else
                            {
                                documentCategory.IsReferential = 0;
                            }
                            // Read as nullable; a null ComputedRightId is kept and also sent to
                            // the rights check.
                            documentCategory.ComputedRightId = documentCategoryReader.GetNullableValue<int>(nameof(Common.Printing.Document.DocumentCategory.ComputedRightId));
                            // Code is the last field filled; in delete sync mode every field but
                            // Id keeps its default.
                            documentCategory.Code = documentCategoryReader.GetStringValue(nameof(Common.Printing.Document.DocumentCategory.Code));
                        }

                        //Ajoute l'objet à la liste retournée
                        resultCategory.Add(documentCategory);
                    }
                }

                // Categories are filtered by their ComputedRightId, and null ids are passed along
                // too. An empty authorized list removes every category; a null one removes nothing.
                if (documentCategoryFilter.ApplyRights && resultCategory != null && resultCategory.Any())
                {
                    // One entry per category in list order, nulls and duplicates included.
                    var categoryComputedRightIdsToCheck = resultCategory.Select(item => item.ComputedRightId).ToList();
                    // Runs on the session's connection; if that connection is not a Connect, the
                    // as cast passes null.
                    loadCategoryComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(categoryComputedRightIdsToCheck, session.Connection as Connect);
                    result.Merge(loadCategoryComputedRightIdsBusinessResult);
                    // A null authorized list means no category is removed.
                    if (result.IsSuccess && loadCategoryComputedRightIdsBusinessResult.Value != null)
                    {
                        // Keeps only categories whose ComputedRightId is in the authorized list.
                        // Example: rights [5, null, 7] with authorized [5] leave the first
                        // category only; a null right survives only if null is in the list.
                        resultCategory.RemoveAll(item => !loadCategoryComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                    }
                }

                // A failed rights check or a delete sync skips documents and visibility for every
                // category.
                if (result.IsSuccess && syncAction != SyncAction.Delete)
                {
                    foreach (var cat in resultCategory)
                    {
                        //Charge les documents propres à la catégorie courante
                        var loadDocumentsResult = LoadDocumentsFromDocumentCategory(cat.Id, session.Connection, documentCategoryFilter.FilterInfoLevels);
                        // A failing document load marks the whole result as failed, which also
                        // blocks Complete at the end.
                        result.Merge(loadDocumentsResult);

                        // Assigned whatever the load's outcome, before any rights filtering of
                        // documents.
                        cat.Documents = loadDocumentsResult.Value;

                        // As for categories, an empty authorized list removes every document of
                        // the category.
                        if (documentCategoryFilter.ApplyRights && cat.Documents != null && cat.Documents.Any())
                        {
                            // One right id per document, taken from its DocumentDescription, nulls
                            // included.
                            var documentComputedRightIdsToCheck = cat.Documents.Select(item => item.DocumentDescription.ComputedRightId).ToList();

                            loadDocumentComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(documentComputedRightIdsToCheck, session.Connection as Connect);
                            result.Merge(loadDocumentComputedRightIdsBusinessResult);
                            if (result.IsSuccess)
                            {
                                // Runs whenever the merged result is still successful, using the
                                // authorized list of this category's check.
                                cat.Documents.RemoveAll(item => !loadDocumentComputedRightIdsBusinessResult.Value.Contains(item.DocumentDescription.ComputedRightId));
                            }
                        }

                        //Récupère les paramètres d'affichage (visibilité + ordre) spécifiques à l'utilisateur
                        var selectVisibilityQuery = "if((SELECT COUNT(*)   FROM PV.DocumentCategoryVisibility\r\n" +
                                                                                        "WHERE DocumentCategoryId = @DocumentCategoryId\r\n" +
                                                                                        "AND DomainId = @DomainId) = 0 )\r\n" +
                        "	                                                	SELECT \r\n" +
                        "	                                                		PV.DocumentCategoryVisibility.IsVisible,\r\n" +
                        "	                                                		PV.DocumentCategoryVisibility.DocumentCategoryOrder\r\n" +
                        "	                                                	FROM PV.DocumentCategoryVisibility\r\n" +
                        "	                                                	WHERE DocumentCategoryId = @DocumentCategoryId AND DomainId = @LanlavikDomainId\r\n" +
                        "                                                    else\r\n" +
                        "	                                                	SELECT \r\n" +
                        "	                                                		PV.DocumentCategoryVisibility.IsVisible,\r\n" +
                        "	                                                		PV.DocumentCategoryVisibility.DocumentCategoryOrder\r\n" +
                        "	                                                	FROM PV.DocumentCategoryVisibility\r\n" +
                        "	                                                	WHERE DocumentCategoryId = @DocumentCategoryId and DomainId = @DomainId;";

                        // A new command per category; the using declaration disposes it at the end
                        // of each loop turn.
                        using var permissionCommand = session.CreateSqlCommand(selectVisibilityQuery);
                        // Clears any parameters before the three used by the visibility query are
                        // set.
                        permissionCommand.ClearParams();
                        permissionCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        permissionCommand.SetParam("@LanlavikDomainId", lanlavikDomainId);
                        permissionCommand.SetParam("@DocumentCategoryId", cat.Id);

                        using DataAccessReaderResult permissionReader = permissionCommand.ExecuteReader();
                        // If several rows come back, the last one read wins; with none, IsVisible
                        // and Order keep their defaults.
                        while (permissionReader.Read())
                        {
                            // IsVisible is read as a short, matching the 0/1 values stored in the
                            // visibility table.
                            cat.IsVisible = permissionReader.GetValue<short>("IsVisible");
                            cat.Order = permissionReader.GetValue<int>("DocumentCategoryOrder");
                        }
                    }
                }

                // Only a fully successful load completes the session; any merged failure leaves it
                // uncompleted.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            //J'ordonne les catégories par la colonne order
            result.Value = resultCategory == null ? null : new DocumentCategoryCollection(resultCategory.OrderBy(i => i.Order));

            // The result can carry both a value and failures, since Value is set regardless of
            // IsSuccess.
            return result;
        }
        #endregion

        #region plannification

        /// <summary>
        /// Chargement d'une catégorie d'éditions avec planification.
        /// </summary>
        /// <param name="id">Id de la catégorie d'editions</param>
        /// <param name="connect">Connexion</param>
        /// <returns>Résultat métier de la plannification de la category.</returns>
        public static BusinessResult<Common.Printing.Document.DocumentCategory> LoadDocumentCategoryWithPlanification(System.Guid id, Connect connect = null)
        {
            // The Id parameter is used as given, with no check for an empty value.
            var result = new BusinessResult<Common.Printing.Document.DocumentCategory>();
            // This method gets the Lanlavik domain id from SqlQueryService, not from the context,
            // so no business result comes with it.
            var lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

            // Created before the session so it is returned even when no row matches; it then keeps
            // its defaults and the later queries use its default Id.
            var documentCategory = new Common.Printing.Document.DocumentCategory();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, result))
            {
                // Same columns as the list query but plain SQL, always limited to the current or
                // Lanlavik domain and to the given Id.
                var selectQuery = "SELECT \r\n" +
                                        "PV.DocumentCategory.Id,\r\n" +
                                        "PV.DocumentCategory.DomainId,\r\n" +
                                        "PV.DocumentCategory.Name," + SqlQueryService.GetResourceStringFromTarget("PV.DocumentCategory.NameResourceId", "LocalName") + ",\r\n" +
                                        "PV.DocumentCategory.ComputedRightId,\r\n" +
                                        "PV.DocumentCategory.Code\r\n" +
                                    "FROM PV.DocumentCategory\r\n" +
                                    "WHERE (DomainId = @DomainId\r\n" +
                                    "OR DomainId = @LanlavikDomainId)\r\n" +
                                    "AND Id = @DocumentCategoryId";

                using (var documentCategoryCommand = session.CreateSqlCommand(selectQuery))
                {
                    // The current domain id is read from SqlQueryService for this query and again
                    // for the visibility query.
                    documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    documentCategoryCommand.SetParam("@LanlavikDomainId", lanlavikDomainId);
                    documentCategoryCommand.SetParam("@DocumentCategoryId", id);

                    // Only the first row is read. Id is the key, and the domain filter limits it
                    // to the current or Lanlavik domain.
                    using (var documentCategoryReader = documentCategoryCommand.ExecuteReader())
                    {
                        //Instanciation des objets DocumentCategory
                        if (documentCategoryReader.Read())
                        {
                            // Read with GetGuidValue here, unlike the list loader, which uses
                            // SyncSqlQueryService.GetEntityId.
                            documentCategory.Id = documentCategoryReader.GetGuidValue(nameof(Common.Printing.Document.DocumentCategory.Id));


                            // Same name rule as the list loader: a null or empty localized name
                            // falls back to Name.
                            var localName = documentCategoryReader.GetStringValue("LocalName");
                            if (string.IsNullOrEmpty(localName))
                            {
                                documentCategory.Name = documentCategoryReader.GetStringValue(nameof(Common.Printing.Document.DocumentCategory.Name));
                            }
                            else
                            {
                                documentCategory.Name = localName;
                            }

                            // IsReferential is 1 when the row's DomainId equals the Lanlavik
                            // domain id from SqlQueryService, otherwise 0.
                            if (documentCategoryReader.GetValue<int>(nameof(Common.Printing.Document.DocumentCategory.DomainId)) == lanlavikDomainId)
                            {
                                documentCategory.IsReferential = 1;
                            }
                            else
                            {
                                documentCategory.IsReferential = 0;
                            }
                            // ComputedRightId is read as nullable and kept, but no rights check is
                            // made in this method.
                            documentCategory.ComputedRightId = documentCategoryReader.GetNullableValue<int>(nameof(Common.Printing.Document.DocumentCategory.ComputedRightId));
                            documentCategory.Code = documentCategoryReader.GetStringValue(nameof(Common.Printing.Document.DocumentCategory.Code));
                        }
                    }
                }

                // Documents and visibility are only read when the category query left the result
                // successful.
                if (result.IsSuccess)
                {
                    // Passes 0 as the filter level; the detail fields are read because that value
                    // differs from FilterInfoLevels.SynchronizationMode. No rights filter is
                    // applied to these documents.
                    var loadDocumentsResult = LoadDocumentsFromDocumentCategory(documentCategory.Id, session.Connection, 0);
                    result.Merge(loadDocumentsResult);

                    // Assigned whatever the document load's outcome, since its failure is already
                    // merged into the result.
                    documentCategory.Documents = loadDocumentsResult.Value;

                    // Same fallback as the list loader: the Lanlavik domain's visibility row is
                    // used only when the current domain has none for this category.
                    var selectVisibilityQuery = "if((SELECT COUNT(*)   FROM PV.DocumentCategoryVisibility\r\n" +
                                                                                    "WHERE DocumentCategoryId = @DocumentCategoryId\r\n" +
                                                                                    "AND DomainId = @DomainId) = 0 )\r\n" +
                    "	                                                	SELECT \r\n" +
                    "	                                                		PV.DocumentCategoryVisibility.IsVisible,\r\n" +
                    "	                                                		PV.DocumentCategoryVisibility.DocumentCategoryOrder\r\n" +
                    "	                                                	FROM PV.DocumentCategoryVisibility\r\n" +
                    "	                                                	WHERE DocumentCategoryId = @DocumentCategoryId AND DomainId = @LanlavikDomainId\r\n" +
                    "                                                    else\r\n" +
                    "	                                                	SELECT \r\n" +
                    "	                                                		PV.DocumentCategoryVisibility.IsVisible,\r\n" +
                    "	                                                		PV.DocumentCategoryVisibility.DocumentCategoryOrder\r\n" +
                    "	                                                	FROM PV.DocumentCategoryVisibility\r\n" +
                    "	                                                	WHERE DocumentCategoryId = @DocumentCategoryId and DomainId = @DomainId;";
                    // Reuses the variable name in a new scope; the earlier command was already
                    // disposed.
                    using (var documentCategoryCommand = session.CreateSqlCommand(selectVisibilityQuery))
                    {
                        documentCategoryCommand.ClearParams();
                        documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        documentCategoryCommand.SetParam("@LanlavikDomainId", lanlavikDomainId);
                        documentCategoryCommand.SetParam("@DocumentCategoryId", documentCategory.Id);

                        using (var permissionReader = documentCategoryCommand.ExecuteReader())
                        {
                            // The last row read sets IsVisible and Order; with no row they stay at
                            // their defaults.
                            while (permissionReader.Read())
                            {
                                documentCategory.IsVisible = permissionReader.GetValue<short>("IsVisible");
                                documentCategory.Order = permissionReader.GetValue<int>("DocumentCategoryOrder");
                            }
                        }
                    }
                }

                // Completes only if both the category query and the document and visibility reads
                // succeeded.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Called after the session block has ended, with null as the first argument and the
            // category id.
            var settingsResult = AsyncPrintingSettingsDalService.Load(null, documentCategory.Id);
            // A settings failure is merged but does not stop the category from being returned.
            result.Merge(settingsResult);
            // Planification fields are only filled when settings loaded and a value exists;
            // otherwise they keep their defaults.
            if (settingsResult.IsSuccess && settingsResult.Value != null)
            {
                var planificationSettings = settingsResult.Value;

                // Without a scheduled task setting, PlanificationHour and IsPlanificationActive
                // keep their defaults.
                if (planificationSettings.ScheduledTaskSetting != null)
                {
                    // The planification hour is the task's BeginDate, and the active flag is the
                    // inverse of IsDisabled.
                    documentCategory.PlanificationHour = planificationSettings.ScheduledTaskSetting.BeginDate;
                    documentCategory.IsPlanificationActive = !planificationSettings.ScheduledTaskSetting.IsDisabled;
                }

                // A null or empty concept list leaves PlanificationHarvestYearId at its default.
                if (planificationSettings.Concepts != null && planificationSettings.Concepts.Count > 0)
                {
                    // Takes the ValueId of the first HarvestYear concept; with none,
                    // FirstOrDefault gives the default value.
                    documentCategory.PlanificationHarvestYearId =
                        planificationSettings.Concepts.Where(c => c.Concept == Concept.HarvestYear).Select(c => c.ValueId).FirstOrDefault();
                }
            }


            // Set even when the result holds failures, so callers must check IsSuccess.
            result.Value = documentCategory;
            // Returns a single category object, never a collection.
            return result;
        }
        #endregion

        #region Chargement des documents associés à une catégorie d'éditions
        /// <summary>
        /// Permet de charger les documents d'une catégories d'éditions.
        /// </summary>
        /// <param name="documentCategoryId">Id de la catégories d'éditions</param>
        /// <param name="connect">Connexion</param>
        /// <param name="filterLevels">Niveaux d'information du filtre</param>
        /// <returns>Résultat métier de la collection des éditions.</returns>
        public static BusinessResult<DocumentCollection> LoadDocumentsFromDocumentCategory(System.Guid documentCategoryId, ConnectBase connect, FilterInfoLevels filterLevels)
        {
            // Value stays unset until the reader is open.
            var result = new BusinessResult<DocumentCollection>();

            // Uses the Document exception handler, unlike the category methods, and runs on the
            // connection given by the caller.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerDocument>(connect, result))
            {
                // The link table ties documents to the category, TaskPV supplies the name resource
                // on the same domain and id, and DocumentKind supplies ConceptId. Because the
                // joins are inner, a document lacking a TaskPV or DocumentKind row is left out.
                // Rows come sorted by DocumentOrder.
                var selectQuery = @"SELECT    PV.Document.Id,
                                                                            PV.Document.DomainId,
                                                                            PV.Document.DocumentKindId,
                                                                            PV.Document.Name,
                                                                            PV.Document.VersionId,
                                                                            PV.Document.Code,
                                                                            PV.DocumentCategory_Document.DocumentOrder,
                                                                            " + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "NameResource") + @",
                                                                            PV_System.DocumentKind.ConceptId,
                                                                            PV.Document.ComputedRightId
                                                                    FROM PV.Document
                                                                    INNER JOIN PV.DocumentCategory_Document ON PV.DocumentCategory_Document.DocumentTaskPVId = PV.Document.Id
                                                                    INNER JOIN PV.TaskPV ON (PV.TaskPV.DomainId = PV.Document.DomainId 
                                                                                            AND PV.TaskPV.Id = PV.Document.Id )
                                                                    INNER JOIN PV_System.DocumentKind ON PV_System.DocumentKind.Id = PV.Document.DocumentKindId
                                                                    WHERE   (PV.Document.DomainId = @DomainId OR  PV.Document.DomainId = @LanlavikDomainId)
                                                                            AND PV.DocumentCategory_Document.DocumentCategoryId = @DocumentCategoryId
                                                                    ORDER BY PV.DocumentCategory_Document.DocumentOrder;";

                using (var documentCategoryCommand = session.CreateSqlCommand(selectQuery))
                {
                    // Clears the parameter list before the three values are set.
                    documentCategoryCommand.ClearParams();
                    //Récupère les éditions créé par l'utilisateur, personnalisé pour l'établissement + les éditions de pv.
                    documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The document can belong to the current domain or the Lanlavik domain. The
                    // category link itself is matched on the category id only, not on its domain.
                    documentCategoryCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // The category id is matched against the link table only, never against the
                    // category table.
                    documentCategoryCommand.SetParam("@DocumentCategoryId", documentCategoryId);

                    using (var documentReader = documentCategoryCommand.ExecuteReader())
                    {
                        //Créé une liste de Document
                        result.Value = new Common.Printing.Document.DocumentCollection();
                        while (documentReader.Read())
                        {
                            //Instanciation des objets Document qui doivent être retournés
                            var document = new Common.Printing.Document.Document();
                            // The description object is always created, so callers can dereference
                            // DocumentDescription even in sync mode.
                            document.DocumentDescription = new Common.Printing.Document.DocumentDescription();

                            // Id, Order and Name are read in every mode; the other fields only
                            // outside exact SynchronizationMode.
                            document.Id = documentReader.GetValue<System.Guid>("Id");
                            document.Order = documentReader.GetValue<int>("DocumentOrder");
                            document.DocumentDescription.Name = documentReader.GetStringValue("Name");

                            // An equality test like the category loader's, so combined flags still
                            // read the full description.
                            if (filterLevels != FilterInfoLevels.SynchronizationMode)
                            {
                                document.DocumentDescription.DocumentKindId = documentReader.GetValue<int>("DocumentKindId");
                                // The name resource is a fallback only outside sync mode; in sync
                                // mode an empty Name stays empty.
                                if (document.DocumentDescription.Name.IsNullOrEmpty())
                                {
                                    document.DocumentDescription.Name = documentReader.GetStringValue("NameResource");
                                }
                                document.DocumentDescription.Version = documentReader.GetStringValue("VersionId");
                                document.DocumentDescription.Code = documentReader.GetStringValue("Code");
                                // ConceptId from DocumentKind is read as a non-nullable int.
                                document.DocumentDescription.DocumentKindConceptId = documentReader.GetValue<int>("ConceptId");
                                // Read as nullable; the list loader filters documents on this
                                // value when rights apply.
                                document.DocumentDescription.ComputedRightId = documentReader.GetNullableValue<int>("ComputedRightId");
                            }

                            //Ajoute l'objet à la liste retournée
                            result.Value.Add(document);
                        }
                    }
                }

                // Completes this session only when nothing failed.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Returned for the caller to merge; it does not touch the caller's result directly.
            return result;
        }
        #endregion

        #region Ajout
        /// <summary>
        /// Méthode permettant d'ajouter une ou plusieurs catégories d'éditions lors d'une première connexion.
        /// </summary>
        /// <param name="categories">Catégories d'éditions à ajouter, avec les documents à ajouter à l'intérieur.</param>
        /// <param name="documentCategoryFilter">Critères de filtrage pour le document catégorie</param>
        /// <param name="connect">Connexion</param>
        /// <returns>Résultat métier</returns>
        public static BusinessResult AddDocumentCategories(
            DocumentCategoryCollection categories,
            DocumentCategoryFilter documentCategoryFilter,
            Connect connect = null)
        {
            // Checks the collection and the filter; null entries inside the collection are skipped
            // later.
            ParameterHelper.CheckNullParameter(categories, "catégories d'éditions");
            ParameterHelper.CheckNullParameter(documentCategoryFilter, nameof(documentCategoryFilter));
            // Passes only whether the SynchronizationMode flag is set.
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronizationMode));

            var result = new BusinessResult();

            //1 pour les categories visibles
            System.Nullable<int> categoryOrder = GetLastDocumentCategoryOrder(1, connect, result);
            // Read once and not updated while categories are inserted, so every category in the
            // loop sees the same count.
            System.Nullable<int> visibleCategoryNb = GetVisibleCategoriesNumber(connect, result);

            // Either helper can fail the shared result, and then nothing is inserted.
            if (result.IsSuccess)
            {
                // Like the other methods, this session is built on the connect argument.
                using var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, result);

                //Query pour ajouter une catégorie d'éditions dans la DocumentCategory.
                var queryInsert = @"INSERT INTO PV.DocumentCategory
                                            (Id, DomainId, Name, Code)
                                        VALUES
                                            (@Id, @DomainId, @Name, @Code);";
                // Every added category gets a visibility row for the current domain.
                var insertIntoDocumentCategoryVisibilityQuery = @"INSERT INTO PV.DocumentCategoryVisibility
                                                    (DocumentCategoryId, DomainId, IsVisible, DocumentCategoryOrder)
                                                VALUES
                                                    (@DocumentCategoryId, @DomainId, @IsVisible, @DocumentCategoryOrder)";

                //Boucle sur la liste des catégories d'éditions pour ajouter les données
                foreach (var category in categories)
                {
                    // Null entries are skipped without an error.
                    if (category != null)
                    {
                        // An empty id is replaced and written back into the caller's object, so
                        // callers can read the new Id afterwards.
                        if (GuidHelper.IsNullOrEmpty(category.Id))
                        {
                            category.Id = System.Guid.NewGuid();
                        }

                        using (var categoryCommand = session.CreateSqlCommand(queryInsert))
                        {
                            categoryCommand.SetParam("@Id", category.Id);
                            categoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            categoryCommand.SetParam("@Name", category.Name);
                            categoryCommand.SetParam("@Code", category.Code);
                            // Adds the sync context for the DocumentCategory concept to the
                            // insert.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentCategory, categoryCommand);

                            categoryCommand.ExecuteNonQuery();
                        }

                        using (var categoryPermissionCommand = session.CreateSqlCommand(insertIntoDocumentCategoryVisibilityQuery))
                        {
                            // Only a visible category with Order 0 is renumbered. Example: max
                            // visible order 4 and 3 visible categories; two new visible categories
                            // with Order 0 get 5 and 6. With a count of 0 or 1 they get 0. Any
                            // other category keeps its own Order, which becomes the running value.
                            if (category.Order == 0 && category.IsVisible == 1)
                            {
                                if (visibleCategoryNb <= 1)
                                {
                                    categoryPermissionCommand.SetParam("@DocumentCategoryOrder", category.Order);
                                    // Resets the running order to 0, so a later renumbered
                                    // category continues from 0.
                                    categoryOrder = category.Order;
                                }
                                else
                                {
                                    // Continues after the last order used, whether it came from
                                    // the database or from an earlier category in this loop.
                                    categoryPermissionCommand.SetParam("@DocumentCategoryOrder", categoryOrder + 1);
                                    categoryOrder++;
                                }
                            }
                            else
                            {
                                // Example: a category with Order 3 followed by a visible one with
                                // Order 0 and a count above 1 gives 3 then 4.
                                categoryPermissionCommand.SetParam("@DocumentCategoryOrder", category.Order);
                                categoryOrder = category.Order;
                            }

                            categoryPermissionCommand.SetParam("@DocumentCategoryId", category.Id);
                            categoryPermissionCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // IsVisible is cast to int for the parameter.
                            categoryPermissionCommand.SetParam("@IsVisible", (int)category.IsVisible);

                            categoryPermissionCommand.ExecuteNonQuery();
                        }

                        // Inserts this category's documents through a helper that opens its own
                        // session on this session's connection and reports into the same result.
                        AddDocumentCategoryDocuments(category.Id, category.Documents, session.Connection as Connect, result);
                    }
                }

                // One failure anywhere in the loop leaves the whole session uncompleted.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
        #endregion

        #region Suppression

        /// <summary>
        /// Méthode permettant de supprimer une catégorie d'éditions, et les documents à l'intérieur, en fonction d'un domainId.
        /// </summary>
        /// <param name="documentCategoryIds">Liste des Id des catégories d'éditions à supprimer.</param>
        /// <param name="documentCategoryFilter">Critères de filtrage pour le document catégorie</param>
        /// <returns>Résultat métier</returns>
        public static BusinessResult DeleteDocumentCategories(List<System.Guid> documentCategoryIds, DocumentCategoryFilter documentCategoryFilter)
        {
            // Both arguments must be non-null; the filter is only used for the sync check.
            ParameterHelper.CheckNullParameter(documentCategoryIds, nameof(documentCategoryIds));
            ParameterHelper.CheckNullParameter(documentCategoryFilter, nameof(documentCategoryFilter));
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronizationMode));

            var result = new BusinessResult();
            // An empty list returns a successful result without opening a session.
            if (documentCategoryIds.Count == 0)
                return result;
            // Built from the result alone, with no connect argument, unlike the other methods.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(result))
            {
                // Child rows go first: collapsed state, document links and visibility, and the
                // category row last. Every statement is limited to the current domain, so
                // Lanlavik-domain rows and other domains' rows stay untouched.
                var deleteDocumentCategoryQuery = @"
DELETE FROM PV.GroupPrintingSettings_CollapsedDocumentCategory
WHERE DomainId = @DomainId AND DocumentCategoryId IN (SELECT Id FROM @Ids);

DELETE FROM PV.DocumentCategory_Document
WHERE
    PV.DocumentCategory_Document.DocumentCategoryId IN (SELECT Id FROM @Ids)
    AND PV.DocumentCategory_Document.DomainId = @DomainId;

DELETE FROM PV.DocumentCategoryVisibility
WHERE 
    PV.DocumentCategoryVisibility.DocumentCategoryId IN (SELECT Id FROM @Ids)
    AND PV.DocumentCategoryVisibility.DomainId = @DomainId;

DELETE FROM PV.DocumentCategory
WHERE
    PV.DocumentCategory.Id IN (SELECT Id FROM @Ids)
    AND PV.DocumentCategory.DomainId = @DomainId;";

                using (var deleteDocumentCategoryCommand = session.CreateSqlCommand(deleteDocumentCategoryQuery))
                {
                    // The domain parameter comes from SqlQueryService.CreateDomainIdParameter
                    // rather than SetParam.
                    deleteDocumentCategoryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The ids are sent as one table-valued parameter, so any number of categories
                    // goes in one batch.
                    deleteDocumentCategoryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", documentCategoryIds));
                    // Adds the sync context for DocumentCategory to the delete batch.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentCategory, deleteDocumentCategoryCommand);
                    // All four statements run in one batch within the session.
                    deleteDocumentCategoryCommand.ExecuteNonQuery();
                }
                // Completes only if the batch left the result successful.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
        #endregion

        #region Modification
        /// <summary>
        /// Méthode permettant de modifier une catégorie d'éditions et les documents qu'il contient.
        /// </summary>
        /// <param name="categories">Catégorie à modifier.</param>
        /// <param name="documentCategoryFilter">Critères de filtrage pour le document catégorie</param>
        /// <param name="connect">Connexion</param>
        /// <returns>Résultat métier</returns>
        public static BusinessResult UpdateDocumentCategories(
            DocumentCategoryCollection categories,
            DocumentCategoryFilter documentCategoryFilter,
            Connect connect = null)
        {
            // Both arguments must be non-null; null entries in the collection are skipped.
            ParameterHelper.CheckNullParameter(categories, nameof(categories));
            ParameterHelper.CheckNullParameter(documentCategoryFilter, nameof(documentCategoryFilter));
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SynchronizationMode));

            var result = new BusinessResult();
            // Only passed as a parameter to the update command below.
            int lanlavikDomain = PVContextService.GetLanlavikDomain(out BusinessResult patternResult);
            result.Merge(patternResult);

            if (result.IsSuccess)
            {
                // The session ends with the if block; an early return leaves it uncompleted.
                using var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, result);
                //Query pour modifier la catégorie d'éditions dans la DocumentCategory.
                var queryUpdate = @"UPDATE
                                                PV.DocumentCategory
                                            SET
                                                PV.DocumentCategory.Name = @Name,
                                                PV.DocumentCategory.Code = @Code
                                            WHERE
                                                PV.DocumentCategory.Id = @Id
                                                AND PV.DocumentCategory.DomainId = @DomainId ;";


                //Query pour modifier la visibilité et l'ordre de la catégorie d'éditions pour un utilisteur
                var insertIntoDocumentCategoryVisibilityQuery = @"if( (SELECT COUNT(*) FROM PV.DocumentCategoryVisibility 
                                                            WHERE PV.DocumentCategoryVisibility.DocumentCategoryId = @DocumentCategoryId 
                                                                  AND PV.DocumentCategoryVisibility.DomainId = @DomainId) = 0)
                                                        INSERT INTO PV.DocumentCategoryVisibility (DocumentCategoryId, DomainId, IsVisible, DocumentCategoryOrder) 
                                                                    VALUES (@DocumentCategoryId, @DomainId, @IsVisible, @DocumentCategoryOrder)
                                                    else
                                                        UPDATE
                                                            PV.DocumentCategoryVisibility
                                                        SET
                                                            PV.DocumentCategoryVisibility.IsVisible = @IsVisible,
                                                            PV.DocumentCategoryVisibility.DocumentCategoryOrder = @DocumentCategoryOrder
                                                        WHERE
                                                            PV.DocumentCategoryVisibility.DocumentCategoryId = @DocumentCategoryId
                                                            AND DocumentCategoryVisibility.DomainId = @DomainId;
                                                    ";

                // Removes only the current domain's links, so Lanlavik-domain links remain while
                // this domain's set is rebuilt.
                var deleteDocumentQuery = @"DELETE FROM PV.DocumentCategory_Document
                                                    WHERE DomainId = @DomainId
                                                        AND DocumentCategoryId = @DocumentCategoryId";

                //Boucle sur la liste des catégories d'éditions pour en modifier les données
                //et leur document.
                //S'il y a un conflit d'identifiants, on écrase les données à l'identifiant concerné.s
                foreach (var category in categories)
                {
                    // Null entries are skipped without an error.
                    if (category != null)
                    {
                        // The update matches Id and the current domain. A Lanlavik-domain category
                        // is therefore not renamed, while its visibility and document links for
                        // this domain are still written.
                        using (var categoryCommand = session.CreateSqlCommand(queryUpdate))
                        {
                            categoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            categoryCommand.SetParam("@Id", category.Id);
                            categoryCommand.SetParam("@Name", category.Name);
                            // Not referenced by the update text, which filters on Id and the
                            // current domain only.
                            categoryCommand.SetParam("@LanlavikDomainId", lanlavikDomain);
                            categoryCommand.SetParam("@Code", category.Code);
                            // Adds the sync context for DocumentCategory to the update.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentCategory, categoryCommand);

                            categoryCommand.ExecuteNonQuery();
                        }

                        using (var categoryPermissionCommand = session.CreateSqlCommand(insertIntoDocumentCategoryVisibilityQuery))
                        {
                            // Visibility and order are written exactly as given; no renumbering
                            // happens here, unlike the add method.
                            categoryPermissionCommand.SetParam("@DocumentCategoryId", category.Id);
                            categoryPermissionCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            categoryPermissionCommand.SetParam("@IsVisible", (int)category.IsVisible);
                            categoryPermissionCommand.SetParam("@DocumentCategoryOrder", category.Order);

                            categoryPermissionCommand.ExecuteNonQuery();
                        }

                        // Returns before the link rewrite and before Complete, so the session is
                        // disposed uncompleted.
                        if (result.HasViolations())
                            return result;

                        // The current domain's links are deleted first and then rebuilt from
                        // category.Documents, which replaces the set.
                        using (var deleteDocumentCommand = session.CreateSqlCommand(deleteDocumentQuery))
                        {
                            deleteDocumentCommand.Parameters.Clear();
                            deleteDocumentCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            deleteDocumentCommand.SetParam("@DocumentCategoryId", category.Id);

                            deleteDocumentCommand.ExecuteNonQuery();
                        }

                        // Re-adds the links from the caller's list through the shared helper.
                        AddDocumentCategoryDocuments(category.Id, category.Documents, session.Connection as Connect, result);
                    }
                }

                // Completes only when every category was written without failure.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;

        }
        #endregion

        #region Methodes privées

        /// <summary>
        /// Permet de récupérer le dernier order d'une catégorie d'éditions.
        /// </summary>
        /// <param name="isVisible">1 pour les catégories visibles, 0 pour les catégories cachées.</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Objet résultat métier</returns>
        private static int? GetLastDocumentCategoryOrder(int isVisible, Connect connect, BusinessResult businessResult)
        {
            // isVisible is an int, compared against the visibility table's IsVisible column.
            ParameterHelper.CheckNullParameter(isVisible, nameof(isVisible));

            // Stays null if no row is read.
            int? lastCategoryOrder = null;

            // A null result is replaced by a local one, and failures in it then do not reach the
            // caller.
            if (businessResult is null)
            {
                businessResult = new BusinessResult();
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, businessResult))
            {
                //Query pour récupérer le dernier ordre lors de l'ajout d'une catégorie
                var selectLastOrderQuery = @"SELECT MAX(DocumentCategoryOrder) AS LastDocumentCategoryOrder
                                                    FROM PV.DocumentCategoryVisibility
                                                    WHERE
                                                        PV.DocumentCategoryVisibility.DomainId = @DomainId
                                                        and PV.DocumentCategoryVisibility.IsVisible = @IsVisible;";

                using (var documentCategoryCommand = session.CreateSqlCommand(selectLastOrderQuery))
                {
                    // Only the current domain's visibility rows are considered.
                    documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    documentCategoryCommand.SetParam("@IsVisible", isVisible);

                    using (var documentCategoryReader = documentCategoryCommand.ExecuteReader())
                    {
                        // MAX yields a single row, so this loop reads at most one value.
                        while (documentCategoryReader.Read())
                        {
                            lastCategoryOrder = documentCategoryReader.GetNullableValue<int>("LastDocumentCategoryOrder");
                        }
                    }
                }

                // Completes the session only when the shared result has no failure.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return lastCategoryOrder;
        }

        /// <summary>
        /// Permet de récupérer le nombre de catégories d'éditions pour déterminer si on a 0 ou une seule.
        /// </summary>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Objet résultat métier</returns>
        private static int? GetVisibleCategoriesNumber(Connect connect, BusinessResult businessResult)
        {
            // Stays null only if the code before the reader does not run.
            int? visibleCategoriesNumber = null;

            // Same as the order helper: a null result is replaced by a local one.
            if (businessResult is null)
            {
                businessResult = new BusinessResult();
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, businessResult))
            {
                //Query pour compter le nombre de catégories d'éditions visible lors de l'ajout de categories.
                var selectLastOrderQuery = @"SELECT
                                                    COUNT(Id) AS VisibleCategoriesNumber
                                                FROM
                                                    PV.DocumentCategory
                                                INNER JOIN PV.DocumentCategoryVisibility ON PV.DocumentCategory.Id = PV.DocumentCategoryVisibility.DocumentCategoryId
                                                WHERE
                                                    PV.DocumentCategory.DomainId = @DomainId
                                                    AND PV.DocumentCategoryVisibility.IsVisible = 1;";

                using (var documentCategoryCommand = session.CreateSqlCommand(selectLastOrderQuery))
                {
                    // Clears the parameter list before the domain id is set.
                    documentCategoryCommand.Parameters.Clear();
                    documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Set to 0 before the reader runs, so an empty read gives 0 rather than null.
                    visibleCategoriesNumber = 0;

                    using (var documentCategoryReader = documentCategoryCommand.ExecuteReader())
                    {
                        while (documentCategoryReader.Read())
                        {
                            // COUNT always returns one row, so this reads the single count.
                            visibleCategoriesNumber = documentCategoryReader.GetValue<int>("VisibleCategoriesNumber");
                        }
                    }
                }

                // Completes the session only when the shared result has no failure.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }

            }

            return visibleCategoriesNumber;
        }

        /// <summary>
        /// Permet de mettre à jour l'ordre des catégories d'éditions.
        /// </summary>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat métier.</param>
        public static void UpdateCategoriesOrder(Connect connect, BusinessResult businessResult)
        {
            // A null result is replaced by a local one, so the caller does not see failures
            // reported into it.
            if (businessResult is null)
            {
                businessResult = new BusinessResult();
            }

            // Starts from the highest visible order; if no visible row exists, the highest hidden
            // order is used.
            System.Nullable<int> newOrderNb = GetLastDocumentCategoryOrder(1, connect, businessResult);
            // A failed lookup stops the method before any session is opened here.
            if (businessResult.HasViolations())
            {
                return;
            }
            else if (!newOrderNb.HasValue)
            {
                // Fallback used only when no visible category has an order.
                newOrderNb = GetLastDocumentCategoryOrder(0, connect, businessResult);
            }

            // Checks again because the fallback lookup can fail too.
            if (businessResult.HasViolations())
            {
                return;
            }

            // The session ends with the method; it is only completed at the end.
            using var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, businessResult);
            // Lists current-domain categories joined to a hidden visibility row; without ORDER BY,
            // the numbering follows the order the rows come back.
            var selectCategoryVisibilityToUpdateQuery = @"SELECT
                                                    Id
                                                FROM
                                                    PV.DocumentCategory
                                                INNER JOIN PV.DocumentCategoryVisibility ON PV.DocumentCategory.Id = PV.DocumentCategoryVisibility.DocumentCategoryId
                                                WHERE
                                                    PV.DocumentCategory.DomainId = @DomainId
                                                    AND PV.DocumentCategoryVisibility.IsVisible = 0 ;";

            System.Collections.Generic.List<System.Guid> DocumentCategoryIds = null;
            using (var documentCategoryCommand = session.CreateSqlCommand(selectCategoryVisibilityToUpdateQuery))
            {
                documentCategoryCommand.Parameters.Clear();
                documentCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                // Ids are gathered first and the reader is closed before the updates run on the
                // same session.
                DocumentCategoryIds = new List<System.Guid>();

                using (var documentCategoryReader = documentCategoryCommand.ExecuteReader())
                {
                    while (documentCategoryReader.Read())
                    {
                        DocumentCategoryIds.Add(documentCategoryReader.GetValue<System.Guid>("Id"));
                    }
                }
            }

            //Query pour modifier l'ordre des catégories cachées
            var updateInvisibleCategoriesOrderQuery = @"UPDATE   PV.DocumentCategoryVisibility
                                                        SET DocumentCategoryOrder = @Order
                                                        WHERE
                                                            DocumentCategoryId = @Id
                                                            AND
                                                            DomainId = @DomainId;";

            // Each hidden category gets the next number after the starting value. Example: max
            // visible order 7 and three hidden categories give 8, 9 and 10. If both lookups
            // returned null, newOrderNb stays null through the increments.
            foreach (var documentCategoryId in DocumentCategoryIds)
            {
                // A new command per hidden category, disposed after its update.
                using (var documentCategoryPermissionCommand = session.CreateSqlCommand(updateInvisibleCategoriesOrderQuery))
                {
                    // Incremented before use, so the first hidden category never reuses the
                    // starting value.
                    newOrderNb++;
                    documentCategoryPermissionCommand.Parameters.Clear();
                    documentCategoryPermissionCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    documentCategoryPermissionCommand.SetParam("@Id", documentCategoryId);
                    // The update only touches the current domain's visibility row for that
                    // category.
                    documentCategoryPermissionCommand.SetParam("@Order", newOrderNb);

                    documentCategoryPermissionCommand.ExecuteNonQuery();
                }
            }

            // Completes only when every update succeeded.
            if (businessResult.IsSuccess)
            {
                session.Complete();
            }
        }

        /// <summary>
        /// Permet d'ajouter des documents dans une catégorie d'éditions
        /// </summary>
        /// <param name="documentCategoryId">Identifiant de la catégorie d'éditions.</param>
        /// <param name="documents">Liste des documents à insérer. La liste contient les Ids des éditions à insérer et leur ordre dans le groupe.</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat métier</param>
        private static void AddDocumentCategoryDocuments(
            System.Guid documentCategoryId,
            DocumentCollection documents,
            Connect connect,
            BusinessResult businessResult)
        {
            // The category id, document list and connection are each checked before use.
            ParameterHelper.CheckNullParameter(documentCategoryId, nameof(documentCategoryId));
            ParameterHelper.CheckNullParameter(documents, nameof(documents));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            // A null result is replaced by a local one; the callers in this file always pass their
            // own.
            if (businessResult is null)
            {
                businessResult = new BusinessResult();
            }

            // The Lanlavik domain id comes from the context, and a lookup failure blocks all
            // inserts.
            var lanlavikDomain = PVContextService.GetLanlavikDomain(out BusinessResult patternResult);
            businessResult.Merge(patternResult);

            if (businessResult.IsSuccess)
            {
                // Runs on the connection passed in by the add and update methods.
                using var session = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, businessResult);
                //Query pour ajouter les documents d'une catégorie
                var insertIntoDocumentCategoryDocumentQuery = @"if( (SELECT COUNT(*) FROM PV.DocumentCategory_Document
                                                             WHERE DocumentTaskPVId = @DocumentTaskPVId
                                                                    AND DocumentCategoryId = @DocumentCategoryId
                                                                    AND DomainId = @LanlavikDomainId) = 0)
                                        INSERT INTO PV.DocumentCategory_Document (DocumentTaskPVId, DocumentCategoryId, DomainId, DocumentOrder)
                                            VALUES (@DocumentTaskPVId, @DocumentCategoryId, @DomainId, @DocumentOrder);";

                // Documents are inserted in list order, each with its own Order value.
                foreach (var document in documents)
                {
                    using (var insertDocumentInCategoryCommand = session.CreateSqlCommand(insertIntoDocumentCategoryDocumentQuery))
                    {
                        //Lors de la MAJ on ne passe pas par le flex, l'user est sélectionné automatiquement sur son domaine.
                        insertDocumentInCategoryCommand.Parameters.Clear();
                        // The link row is written under the current domain id.
                        insertDocumentInCategoryCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        insertDocumentInCategoryCommand.SetParam("@DocumentTaskPVId", document.Id);
                        insertDocumentInCategoryCommand.SetParam("@DocumentCategoryId", documentCategoryId);
                        // The document's Order is stored as given, without renumbering.
                        insertDocumentInCategoryCommand.SetParam("@DocumentOrder", document.Order);
                        // Used only by the existence check on Lanlavik-domain links.
                        insertDocumentInCategoryCommand.SetParam("@LanlavikDomainId", lanlavikDomain);

                        // Each statement either inserts one link row or does nothing.
                        insertDocumentInCategoryCommand.ExecuteNonQuery();
                    }
                }

                // Completes only if every insert left the shared result successful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
        #endregion
    }
}
