using System;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Contract of the reporting service: the data of a print, step by step, the report descriptions and the
    /// printing configuration.
    /// </summary>
    public interface IReportingService
    {
        GetIfmResponse GetIfm(GetIfmParameters parameters);

        DocumentReponseBase GetDocumentData(DocumentParametersBase documentParametersBase);

        PrintingConfigResponseBase LoadPrintingConfig(PrintingConfigParametersBase printingConfigParametersBase);

        ResponseBase SavePdfSettings(SavePdfSettingsParameters parameters);

        Guid GetCurrentGroupingConceptId();

        void InitDocumentIdsFromGroupingConceptIds();

        short GetUniqueFertiFieldData(string fieldDataName, Guid groupingConceptId);
    }
}
