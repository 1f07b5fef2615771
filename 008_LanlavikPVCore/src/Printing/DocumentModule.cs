using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Core.Printing.Document.InputDocument;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Printing
{
    using Document = Lanlavik.PV.Common.Printing.Document.Document;

    /// <summary>
    /// Binds the print document entity to its view through the common module base; no behaviour of
    /// its own.
    /// </summary>
    public class DocumentModule : PVModule<Document, DocumentView>
    {
        public DocumentModule() : base()
        {

        }
    }
}
