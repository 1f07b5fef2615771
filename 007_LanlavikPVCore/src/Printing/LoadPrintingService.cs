/*
 * Loads the list of printable documents for the current domain and the shared Lanlavik domain,
 * shaped by a LookupDocumentFilter whose LoadingLevel decides which SQL clauses and parameters are
 * added. A first query joins each document to its task, visibility and report links and counts its
 * reports, and each row becomes a LookupDocument entry. The list can then be narrowed by the
 * rights service and by a second visibility query. That query reads its rows from the current
 * domain or, when the current domain has none for these documents, from the Lanlavik domain. Both
 * queries share one open connection, and errors and warnings are gathered in the BusinessResult
 * returned through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.Right;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Classe permettant de charger les informations d'impression.
    /// </summary>
    public class LoadPrintingService : ServiceModel.ServiceBase, ILoadPrintingService
    {
        /// <summary>
        /// Charge la collection de documents filtrée par le document rempli en paramètre.
        /// </summary>
        /// <param name="lookupDocumentFilter">Filtre des Documents à charger.</param>
        /// <param name="businessResult">BusinessResult contenant la liste des erreurs bloquant la sauvegarde.</param>
        /// <returns>Collection de documents.</returns>
        public LookupDocumentCollection LoadDocuments(LookupDocumentFilter lookupDocumentFilter, out BusinessResult businessResult)
        {
            // Déclaration et initialisation des variables.
            string commandText;
            string queryForTaskPVVisibility;
            LookupDocumentCollection resultCollection = null;                                       // lookupDocument de sortie
            string provDocumentName;                                                                // Nom du document dans l'objet provLookupDocument
            Guid provLookupDocumentId;                                                              // Id du lookupDocument en cours dans la boucle de lecture
            LookupDocument targetLookupDocument = null;                                             // lookupDocument de sortie
            BusinessResult<List<int?>> loadDocumentComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();

            // Contrôles bloquants + initialisation des propriétés commune obligatoire.
            ParameterHelper.CheckNullParameter(lookupDocumentFilter, "lookupDocumentFilter");
            // Fails early on a missing filter or loading level, before any connection is opened;
            // ById then needs the id list, because its IN clause below reads the ids as a table
            // parameter.
            ParameterHelper.CheckNullParameter(lookupDocumentFilter.LoadingLevel, "LoadingLevel");

            if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
            {
                ParameterHelper.CheckNullParameter(lookupDocumentFilter.IdsToLoad, "Ids");
            }

            if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ByCode)
            {
                // For ByCode, ids and code are both handed to CheckNullAllParameters; the query
                // below copes with either one being null by appending only the clause whose value
                // is present.
                ParameterHelper.CheckNullAllParameters(new Dictionary<string, object> { { "Ids", lookupDocumentFilter.IdsToLoad }, { "Code", lookupDocumentFilter.CodeToLoad } });
            }

            businessResult = new BusinessResult();

            // One connection serves the main query, the rights check and the visibility query, and
            // it is released when this block ends, whichever path leaves it.
            using (Connect connect = new Connect())
            {
                // Ouverture de la connexion.
                connect.Open();

                // Commande SQL de chargement des lookupDocuments.
                commandText = @"SELECT
                                            PV.Document.Id,
                                            PV.Document.Name," + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "LocalName") + @",
                                            PV.Document.DocumentKindId,
                                            PV.Document.VersionId,
                                            PV.Document.Code,  
                                            PV.Document.ComputedRightId,
                                            PV.DocumentVisibility.IsVisible,
                                            COUNT(PV.Document_Report.ReportId) AS REPORT_NUMBER                                          
                                        FROM
                                            PV.Document
                                            INNER JOIN PV.TaskPV ON (PV.TaskPV.DomainId = PV.Document.DomainId AND PV.TaskPV.Id = PV.Document.Id)
                                            INNER JOIN PV.DocumentVisibility ON (PV.DocumentVisibility.DomainId = PV.Document.DomainId AND PV.DocumentVisibility.DocumentTaskPVId = PV.Document.Id)
                                            INNER JOIN PV.Document_Report ON (PV.Document_Report.DocumentId = PV.Document.Id AND PV.Document_Report.DomainId = PV.Document.DomainId)
                                        WHERE
                                            (PV.Document.DomainId = @LanlavikDomainId OR PV.Document.DomainId = @DomainId) ";

                // Hidden documents are dropped in SQL unless the filter comes from a document
                // category or asks for ids; in ById mode the document still comes back, and the
                // visibility pass below flags it instead of removing it.
                if (!lookupDocumentFilter.IsOpenFromDocumentCategory && lookupDocumentFilter.LoadingLevel != LoadingLevel.ById)
                {
                    commandText += " AND PV.DocumentVisibility.IsVisible = 1 ";
                }

                // Any number of ids travels as a single table-valued parameter.
                if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
                {
                    commandText += " AND PV.Document.Id IN (SELECT Id FROM @DocumentIds)";
                }

                // The kind filter applies only to SearchView and ById, and only when a kind list
                // is given; a null list leaves every kind in.
                if (lookupDocumentFilter.LoadingLevel == LoadingLevel.SearchView || lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
                {
                    if (lookupDocumentFilter.DocumentKinds != null)
                    {
                        commandText += "AND PV.Document.DocumentKindId IN (SELECT Id FROM @DocumentKinds) ";
                    }
                }

                if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ByCode)
                {
                    // Exact code match; with a null code no code clause is added and the ids, if
                    // any, are the only restriction.
                    if (lookupDocumentFilter.CodeToLoad != null)
                    {
                        commandText += " AND PV.Document.Code = @Code ";
                    }

                    // The id filter in ByCode mode is applied when exactly one id is given, or when
                    // no code is given. With several ids and a code, only the code restricts the result.
                    if (lookupDocumentFilter.IdsToLoad != null && (lookupDocumentFilter.IdsToLoad.Count == 1 || lookupDocumentFilter.CodeToLoad == null))
                    {
                        commandText += " AND PV.Document.Id IN (SELECT id FROM @Ids) ";
                    }
                }

                // Grouping on every selected column turns the report join into one row per
                // document, with REPORT_NUMBER as its report count; because all joins are INNER, a
                // document with no report link, no task row or no visibility row in its own domain
                // never appears.
                commandText += @"
                                        GROUP BY 
                                            PV.Document.Id,
                                            PV.Document.Name,
                                            PV.TaskPV.NameResourceId,
                                            PV.Document.DocumentKindId,
                                            PV.Document.VersionId,
                                            PV.Document.Code,  
                                            PV.Document.ComputedRightId,
                                            PV.DocumentVisibility.IsVisible";
                // Only the search view is sorted, by the localized name; other levels come back in
                // whatever order the server returns.
                if (lookupDocumentFilter.LoadingLevel == LoadingLevel.SearchView)
                {
                    commandText += " ORDER BY LocalName ";
                }

                commandText += ";";

                try
                {
                    // Each parameter below is added under the same condition as the clause that
                    // names it; changing one condition without the other leaves the SQL referring
                    // to an undeclared parameter or sends one it never uses.
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        // Mise à jour de l'objet SqlCommand.
                        command.Parameters.Clear();
                        // The WHERE clause matches documents of either domain, so both the current
                        // domain id and the Lanlavik domain id are bound.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // GetLanlavikDomain overwrites businessResult through its out parameter, so
                        // errors recorded in it before this call are lost.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DocumentIds", lookupDocumentFilter.IdsToLoad));
                        }

                        if (lookupDocumentFilter.LoadingLevel == LoadingLevel.SearchView || lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
                        {
                            if (lookupDocumentFilter.DocumentKinds != null)
                            {
                                // Kinds are cast to int to fit the integer table parameter.
                                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DocumentKinds", lookupDocumentFilter.DocumentKinds.Cast<int>()));
                            }
                        }

                        if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ByCode)
                        {
                            if (lookupDocumentFilter.CodeToLoad != null)
                            {
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", lookupDocumentFilter.CodeToLoad));
                            }

                            if (lookupDocumentFilter.IdsToLoad != null && (lookupDocumentFilter.IdsToLoad.Count == 1 || lookupDocumentFilter.CodeToLoad == null))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupDocumentFilter.IdsToLoad));
                            }
                        }

                        // Execution de la requete.
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // Created only once the reader opens, so a SqlException from
                            // ExecuteReader leaves the method through the rethrow below without
                            // any collection being returned.
                            resultCollection = new LookupDocumentCollection();
                            
                            // Each row is compared only with the last created entry: a row whose
                            // Id equals that entry's Id adds nothing, so the first row's values
                            // are the ones kept.
                            while (dataReader.Read())
                            {
                                // Récupération de l'id du provLookupDocument en cours de lecture.
                                provLookupDocumentId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");

                                // S'assure que l'on ne charge pas le même provLookupDocument plusieurs fois.
                                // (Si un provLookupDocument a plusieurs rapports, il est récupérer plusieurs fois dans dataReader.
                                //  Il faut donc fusionner les informations : suppression des doublons et cumul des informations).
                                if ((targetLookupDocument == null) || (targetLookupDocument.Id != provLookupDocumentId))
                                {
                                    // Création de l'objet de sortie.
                                    targetLookupDocument = new LookupDocument();

                                    // Assignation des propriétés communes des providers.
                                    targetLookupDocument.Id = provLookupDocumentId;

                                    // Nom du provLookupDocument.
                                    provDocumentName = SqlQueryService.GetStringFromDataReader(dataReader, "LocalName");

                                    // The localized task name is preferred; when it is null or
                                    // empty the document's own Name is used, and either one is
                                    // passed through FormatRule.SanitizeFileName.
                                    if (string.IsNullOrEmpty(provDocumentName))
                                    {
                                        targetLookupDocument.Name = FormatRule.SanitizeFileName(SqlQueryService.GetStringFromDataReader(dataReader, "Name"));
                                    }
                                    else
                                    {
                                        targetLookupDocument.Name = FormatRule.SanitizeFileName(provDocumentName);
                                    }

                                    // Assignation des propriétés communes de fichiers.
                                    targetLookupDocument.DocumentKindId = SqlQueryService.GetIntFromDataReader(dataReader, "DocumentKindId");
                                    targetLookupDocument.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");

                                    // Nombre de rapport du provLookupDocument
                                    if (SqlQueryService.GetIntFromDataReader(dataReader, "REPORT_NUMBER") > 1)
                                    {
                                        // IsMultiForm is 1 when the document has two or more
                                        // reports; for example, REPORT_NUMBER 3 gives 1 and
                                        // REPORT_NUMBER 1 gives 0, and the inner join to the
                                        // report links keeps the count at 1 or more.
                                        targetLookupDocument.IsMultiForm = 1;
                                    }
                                    else
                                    {
                                        targetLookupDocument.IsMultiForm = 0;
                                    }

                                    // Visibilité de l'utilisation du fichier.
                                    targetLookupDocument.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");

                                    // Ajout du provLookupDocument à la collection de document.
                                    resultCollection.Add(targetLookupDocument);

                                    // Droit du provLookupDocument
                                    targetLookupDocument.ComputedRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "ComputedRightId");
                                }
                            }
                        }

                        // Contrôle des droits
                        if (lookupDocumentFilter.ApplyRights && resultCollection != null && resultCollection.Any())
                        {
                            // Nulls are included, so a document without a right id survives the
                            // filter only if the returned list also holds null.
                            List<int?> ownDocumentComputedRightIds = resultCollection.Select(item => item.ComputedRightId).ToList();
                            loadDocumentComputedRightIdsBusinessResult = new RightRuleService().GetAuthorizedComputedRights(ownDocumentComputedRightIds, connect);
                            businessResult.Merge(loadDocumentComputedRightIdsBusinessResult);
                            // The filter runs only when the merged result is successful and a list
                            // came back; since businessResult already holds the domain lookup
                            // result, a failed lookup also leaves the list unfiltered. Example:
                            // right ids [5, 7, null] with an authorized list of [5] keep only the
                            // document with 5.
                            if (businessResult.IsSuccess && loadDocumentComputedRightIdsBusinessResult.Value != null)
                            {
                                resultCollection.RemoveAll(item => !loadDocumentComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                            }
                        }
                    }
                }
                catch (SqlException)
                {
                    throw ;
                }

                // Attribution du statut de visibilité du type de document.
                // Utilisé lors de l'ouverture des documents et impressions provenant des listes de liens externes
                // Récupération du lookupDocument sans DomainId
                // Si le lookupDocument n'a pas de visibilité propre pour le Domain courant
                // Alors la visibilité est celle du lookupDocument standard.

                if (lookupDocumentFilter.GetVisibleDocument || lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
                {
                    // tous les lookupDocuments du resultCollection
                    var documentIds = resultCollection.Select(provLookupDocument => provLookupDocument.Id).ToList();
                    // Ids read with IsVisible 0 collect here; they drive the final pass, which
                    // overwrites the IsVisible taken from the first query for every entry still in
                    // the list.
                    var documentIdsToNotBeDisplayed = new List<Guid>();

                    // If the current domain has no visibility row for the loaded documents, the
                    // visibility rows of the Lanlavik domain apply. Otherwise only the current
                    // domain's rows are read.
                    queryForTaskPVVisibility =
                        @"IF((SELECT COUNT(*) AS DocumentVisibilityCount
                                                      FROM PV.DocumentVisibility
                                                      WHERE DomainId = @DomainId
                                                      AND PV.DocumentVisibility.DocumentTaskPVId in (SELECT id FROM @Ids)) = 0 )
                                                        SELECT 
                                                        PV.DocumentVisibility.IsVisible,
                                                        PV.DocumentVisibility.DocumentTaskPVId
                                                        FROM PV.DocumentVisibility
                                                        WHERE DomainId = @LanlavikDomainId
                                                    ELSE
                                                        SELECT 
                                                        PV.DocumentVisibility.IsVisible,
                                                        PV.DocumentVisibility.DocumentTaskPVId
                                                        FROM PV.DocumentVisibility
                                                        WHERE  DomainId = @DomainId";

                    // The selected rows are not limited to @Ids, so every visibility row of the
                    // chosen domain is read; ids absent from the collection only land in the
                    // hidden list and change nothing.
                    using (SqlCommand command = connect.CreateSqlCommand(queryForTaskPVVisibility))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The result of this call is merged into businessResult, so the violations
                        // merged from the rights check above are kept.
                        BusinessResult lanlavikDomainBusinessResult;
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out lanlavikDomainBusinessResult)));
                        businessResult.Merge(lanlavikDomainBusinessResult);
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", documentIds));

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                if (SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible") == 0)
                                {
                                    documentIdsToNotBeDisplayed.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "DocumentTaskPVId"));

                                    // A hidden document is removed at once, except in ById mode,
                                    // where the caller asked for it by id and gets it back marked
                                    // IsVisible 0.
                                    if (lookupDocumentFilter.LoadingLevel != LoadingLevel.ById)
                                    {
                                        // The lambda reads the reader's current row for each
                                        // entry; the reader stays on that row until the next Read,
                                        // so every comparison uses the same id.
                                        resultCollection.RemoveAll(item => item.Id == SqlQueryService.GetGuidFromDataReader(dataReader, "DocumentTaskPVId"));
                                    }
                                }
                            }
                        }
                    }

                    // Outside ById the hidden entries are already gone, so every remaining entry
                    // ends with IsVisible 1; in ById, two ids of which one is hidden give one
                    // entry with 0 and one with 1.
                    foreach (LookupDocument provLookupDocument in resultCollection)
                    {
                        if (documentIdsToNotBeDisplayed.Contains(provLookupDocument.Id))
                        {
                            provLookupDocument.IsVisible = 0;
                        }
                        else
                        {
                            provLookupDocument.IsVisible = 1;
                        }
                    }
                }
            }
            // An empty ById result is reported as a warning, not an error, and the empty
            // collection is still returned.
            if (lookupDocumentFilter.LoadingLevel == LoadingLevel.ById)
            {
                if (resultCollection.Count <= 0)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Printing.Message.DocumentIdRequired");
                }
            }
            else if (lookupDocumentFilter.NeedsNoneLabel)
            {
                // The None entry is added after the rights and visibility filtering, so it is
                // never removed, and in SearchView it comes after the sorted entries; ById never
                // gets it.
                resultCollection.Add(new LookupDocument() { Id = LookupFilterBase.NoneValueGuidId, Name = ResourcesString.GetString("Core.Printing.Document.Document.None") });
            }

            return resultCollection;
        }
    }
}
