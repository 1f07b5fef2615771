/*
 * Loads, adds, updates, deletes and checks printing documents. Loading can be restricted to the
 * customer domain by a flag, and the check also hands back a document name through out.
 */
using IW;
using Lanlavik;
using IC;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Printing.Document;
using System.Collections.Generic;
using System;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Contrat du service InputDocumentService
    /// </summary>
    public interface IInputDocumentService
    {
        BusinessResult<DocumentCollection> LoadDocuments(bool onlyLoadFromCustomerDomain);

        BusinessResult AddDocument(Lanlavik.PV.Common.Printing.Document.Document document);

        BusinessResult DeleteDocuments(List<Guid> documentIds);

        BusinessResult UpdateDocument(Lanlavik.PV.Common.Printing.Document.Document document);

        BusinessResult CheckDocument(Lanlavik.PV.Common.Printing.Document.Document document, out string documentName);
    }
}
