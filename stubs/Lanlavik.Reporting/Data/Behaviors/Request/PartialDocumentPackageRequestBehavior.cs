// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.PartialDocumentPackageRequestBehavior: the behaviour through which the
// renderer takes a document's data package by package from the application (NeedDocumentPackage), each answer handing back the
// context of the next; it answers no other request.
using System;
using System.Collections.Generic;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class PartialDocumentPackageRequestBehavior : IRequestBehavior
    {
        /// <summary>Raised for each package of the document.</summary>
        public event EventHandler<NeedDocumentPackageEventArgs> NeedDocumentPackage;

        /// <summary>
        /// Asks the packages of the document one after the other, handing each answer's context to the next request,
        /// until an answer gives no context (the last package) or no package.
        /// </summary>
        public List<DocumentPackage> RequestPackages()
        {
            var packages = new List<DocumentPackage>();
            object context = null;
            do
            {
                var e = new NeedDocumentPackageEventArgs { Context = context };
                NeedDocumentPackage?.Invoke(this, e);
                if (e.Package == null)
                {
                    break;
                }
                packages.Add(e.Package);
                context = e.Context;
            }
            while (context != null);
            return packages;
        }

        public void NeedSchema(object sender, NeedSchemaEventArgs e) { }

        public void NeedFileAttachment(object sender, NeedFileAttachmentEventArgs e) { }

        public void NeedArrayOccurrenceData(object sender, NeedArrayOccurrenceDataEventArgs e) { }

        public void NeedBackground(object sender, NeedBackgroundEventArgs e) { }

        public void NeedDetailFieldsData(object sender, NeedDetailFieldsDataEventArgs e) { }

        public void NeedDetailOccurrenceData(object sender, NeedDetailOccurrenceDataEventArgs e) { }

        public void NeedDisplayFormatOverload(object sender, NeedDisplayFormatOverLoadEventArgs e) { }

        public void NeedDisplayFormatStyles(object sender, NeedDisplayFormatStyleEventArgs e) { }

        public void NeedGraphicStyles(object sender, NeedGraphicStyleEventArgs e) { }

        public void NeedIterationOccurrenceData(object sender, NeedIterationOccurrenceDataEventArgs e) { }

        public void NeedReport(object sender, NeedReportEventArgs e) { }

        public void NeedUniqueFieldsData(object sender, NeedUniqueFieldsDataEventArgs e) { }

        public void FinalizeDocument(object sender, DocumentEventArgs e) { }

        public void FinalizeReport(object sender, ReportEventArgs e) { }

        public void InitializeDocument(object sender, DocumentEventArgs e) { }

        public void InitializeReport(object sender, ReportEventArgs e) { }

        public void NeedTilesInfoField(object sender, NeedTilesInfoFieldEventArgs e) { }

        public void NeedTileDataField(object sender, NeedTileDataFieldEventArgs e) { }
    }
}
