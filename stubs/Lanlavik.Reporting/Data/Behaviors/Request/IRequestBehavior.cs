// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.IRequestBehavior: what the rendering engine asks the application while it
// renders a document: the document and report steps, the data of fields, occurrences and tiles, the styles. A behaviour answers
// the requests it knows and leaves the others as they are.
namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public interface IRequestBehavior
    {
        void NeedSchema(object sender, NeedSchemaEventArgs e);

        void NeedFileAttachment(object sender, NeedFileAttachmentEventArgs e);

        void NeedArrayOccurrenceData(object sender, NeedArrayOccurrenceDataEventArgs e);

        void NeedBackground(object sender, NeedBackgroundEventArgs e);

        void NeedDetailFieldsData(object sender, NeedDetailFieldsDataEventArgs e);

        void NeedDetailOccurrenceData(object sender, NeedDetailOccurrenceDataEventArgs e);

        void NeedDisplayFormatOverload(object sender, NeedDisplayFormatOverLoadEventArgs e);

        void NeedDisplayFormatStyles(object sender, NeedDisplayFormatStyleEventArgs e);

        void NeedGraphicStyles(object sender, NeedGraphicStyleEventArgs e);

        void NeedIterationOccurrenceData(object sender, NeedIterationOccurrenceDataEventArgs e);

        void NeedReport(object sender, NeedReportEventArgs e);

        void NeedUniqueFieldsData(object sender, NeedUniqueFieldsDataEventArgs e);

        void FinalizeDocument(object sender, DocumentEventArgs e);

        void FinalizeReport(object sender, ReportEventArgs e);

        void InitializeDocument(object sender, DocumentEventArgs e);

        void InitializeReport(object sender, ReportEventArgs e);

        void NeedTilesInfoField(object sender, NeedTilesInfoFieldEventArgs e);

        void NeedTileDataField(object sender, NeedTileDataFieldEventArgs e);
    }
}
