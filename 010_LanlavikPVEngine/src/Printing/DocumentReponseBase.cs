using System;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Answer of ReportingService.GetDocumentData for one step of a print: the document package (in Stream) and,
    /// when the step stopped before the end, the context to send back with the next step.
    /// </summary>
    public class DocumentReponseBase : ResponseBase
    {
        public ReportDataContextBase DataContext { get; set; }
    }
}
