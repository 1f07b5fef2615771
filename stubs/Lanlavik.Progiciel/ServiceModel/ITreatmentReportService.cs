// Stand-in for the maker's framework contract Lanlavik.Progiciel.ServiceModel.ITreatmentReportService: the service
// keeping the reports of long treatments (see TreatmentReportService).
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.Progiciel.ServiceModel
{
    public interface ITreatmentReportService
    {
        StreamResponse Save(TreatmentReportParameters parameters);
    }
}
