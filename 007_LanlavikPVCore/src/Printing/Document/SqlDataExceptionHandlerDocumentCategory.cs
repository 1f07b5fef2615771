/*
 * An empty subclass that names the SqlDataExceptionHandler for DocumentCategory; all its behaviour
 * is inherited.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;

namespace Lanlavik.PV.Core.Printing.Document
{
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

    class SqlDataExceptionHandlerDocumentCategory : SqlDataExceptionHandler<DocumentCategory>
    {
    }
}
