/*
 * Checks printing documents, either as a whole collection or as the code uniqueness of a single
 * document.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Contrat du service DocumentRuleService
    /// </summary>
    public interface IDocumentRuleService
    {
        BusinessResult CheckDocuments(DocumentCollection documents);

        BusinessResult CheckDocumentCodeUnicity(Lanlavik.PV.Common.Printing.Document.Document document);

        /// <summary>
        /// Overload that also returns a document name through out alongside the result.
        /// </summary>
        BusinessResult CheckDocumentCodeUnicity(Lanlavik.PV.Common.Printing.Document.Document document, out string documentName);
    }
}
