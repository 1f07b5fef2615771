/*
 * Concrete fertilizer delivery note report request. Its two overrides only call the base methods,
 * so all parameter, iteration and selection setup comes from
 * FertilizerDeliveryNoteSelectionReportingRequest.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FertilizerDeliveryNoteSelection
{
    public class FertilizerDeliveryNoteReportingRequest : FertilizerDeliveryNoteSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
        }
    }
}
