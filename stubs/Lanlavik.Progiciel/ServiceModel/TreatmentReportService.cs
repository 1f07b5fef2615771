// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.TreatmentReportService: the service keeping
// the reports of long treatments, here kept in this process (by id, a report saved again replaces the former one).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Treatment;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.Progiciel.ServiceModel
{
    public class TreatmentReportService : ITreatmentReportService
    {
        private static readonly ConcurrentDictionary<Guid, TreatmentReport> _reports = new ConcurrentDictionary<Guid, TreatmentReport>();

        /// <summary>The report saved under that id; null when none was.</summary>
        public static TreatmentReport GetReport(Guid id) => _reports.TryGetValue(id, out TreatmentReport report) ? report : null;

        /// <summary>The reports saved under a grouping, oldest first.</summary>
        public static List<TreatmentReport> GetReports(string grouping) => _reports.Values.Where(item => item.Grouping == grouping).OrderBy(item => item.StartDate).ToList();

        /// <summary>Saves the reports given (a report without id gets one); an error when no report is given.</summary>
        public StreamResponse Save(TreatmentReportParameters parameters)
        {
            var result = new BusinessResult();
            if (parameters == null || parameters.TreatmentReports == null || parameters.TreatmentReports.Count == 0 || parameters.TreatmentReports.Any(item => item == null))
            {
                result.AddError(BusinessErrorKinds.Empty, "No treatment report to save.");
                return new StreamResponse { Br = result };
            }
            foreach (TreatmentReport report in parameters.TreatmentReports)
            {
                if (report.Id == Guid.Empty)
                    report.Id = Guid.NewGuid();
                _reports[report.Id] = report;
            }
            return new StreamResponse { Br = result };
        }
    }
}
