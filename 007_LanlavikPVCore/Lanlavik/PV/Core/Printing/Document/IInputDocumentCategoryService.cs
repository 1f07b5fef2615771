/*
 * Loads, adds, updates and deletes printing document categories. Each call returns a
 * BusinessResult, and deletion works by a list of category ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Core.Printing.DocumentCategory;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Contrat du service InputDocumentCategoryService
    /// </summary>
    public interface IInputDocumentCategoryService
    {
        BusinessResult<DocumentCategoryCollection> LoadDocumentCategories();

        BusinessResult AddDocumentCategories(DocumentCategoryCollection categories);

        BusinessResult DeleteDocumentCategories(List<Guid> documentCategoryIds);

        BusinessResult UpdateDocumentCategories(DocumentCategoryCollection categories);
    }
}
