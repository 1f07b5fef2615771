/*
 * Service entry points for documents, passing load, add, update and delete on to
 * DocumentDalService with a null connection, so the DAL resolves its own. Add and update first run
 * DocumentRuleService.CheckDocuments on the single document and call the DAL only when that check
 * succeeds. Adding also asks for the kind's default settings row. A separate method checks that a
 * code is unique and returns a document name through an out parameter.
 */
namespace Lanlavik.PV.Core.Printing.Document
{
    using IW;
    using Lanlavik;
    using IC;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Contracts;
    using Lanlavik.PV.Common.Printing.Document;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Service de gestion des documents en entrée
    /// </summary>
    public class InputDocumentService : Lanlavik.ServiceModel.ServiceBase, IInputDocumentService
    {

        #region Methods

        /// <summary>
        /// Charge les documents
        /// </summary>
        /// <returns>La collection des documents</returns>
        public BusinessResult<DocumentCollection> LoadDocuments(bool onlyLoadFromCustomerDomain)
        {
            // The customer-domain flag is the only criterion set on the filter.
            return DocumentDalService.LoadDocuments(new DocumentFilter() { OnlyLoadFromCustomerDomain = onlyLoadFromCustomerDomain }, null);
        }

        /// <summary>
        /// Ajoute un Document
        /// </summary>
        /// <param name="document">document à ajouter</param>
        public BusinessResult AddDocument(Document document)
        {
            BusinessResult businessResult = new BusinessResult();

            // A null document skips the rule check, so the DAL then receives a collection holding
            // only null. AddDocuments skips that entry, and nothing is written.
            if (document != null)
            {
                DocumentRuleService documentRule = new DocumentRuleService();
                businessResult = documentRule.CheckDocuments(new DocumentCollection { document });
            }

            if (businessResult.IsSuccess)
            {
                // AddDocumentSettings = true makes AddDocuments insert the default settings row
                // for the document's kind.
                businessResult.Merge(DocumentDalService.AddDocuments(new DocumentCollection { document }, new DocumentFilter() { AddDocumentSettings = true }, null));
            }

            return businessResult;
        }

        /// <summary>
        /// Supprime des documents
        /// </summary>
        /// <param name="documentIds">ids des documents à supprimer</param>
        public BusinessResult DeleteDocuments(List<Guid> documentIds)
        {
            return DocumentDalService.DeleteDocuments(documentIds, null);
        }

        /// <summary>
        /// Met à jour un document
        /// </summary>
        /// <param name="document">document à mettre à jour</param>
        public BusinessResult UpdateDocument(Document document)
        {
            BusinessResult businessResult = new BusinessResult();

            if (document != null)
            {
                DocumentRuleService documentRule = new DocumentRuleService();
                businessResult = documentRule.CheckDocuments(new DocumentCollection { document });
            }


            if (businessResult.IsSuccess)
            {
                businessResult.Merge(DocumentDalService.UpdateDocuments(new DocumentCollection { document }, null));
            }

            return businessResult;
        }

        public BusinessResult CheckDocument(Document document, out string documentName)
        {
            // documentName is whatever the rule service sets; this method adds no logic of its
            // own.
            return new DocumentRuleService().CheckDocumentCodeUnicity(document, out documentName);
        }
        #endregion
    }
}
