// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.TreatmentReportParameters: the treatment
// reports handed to the treatment report service.
using System.Collections.Generic;
using Lanlavik.Progiciel.Data.Treatment;

namespace Lanlavik.Progiciel.ServiceModel
{
    public class TreatmentReportParameters
    {
        /// <summary>The reports to save; null until the caller makes the list.</summary>
        public List<TreatmentReport> TreatmentReports { get; set; }
    }
}
