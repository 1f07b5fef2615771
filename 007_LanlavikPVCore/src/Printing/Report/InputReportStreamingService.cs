/*
 * Exposes report add, update, delete and load operations as stream-based service calls. Add and
 * update deserialize a report collection from the incoming stream, run ReportRuleService checks,
 * and call ReportDalService only when those checks succeed. Delete first drops the reports that
 * the rule service reports as in use, and load wraps the DAL result in a ReportStream. Each
 * outcome reaches the caller through a merged BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class InputReportStreamingService : ServiceBase, IInputReportStreamingService
    {
        public StreamResponse AddReport(ReportStreamParameters reportStreamParameters)
        {
            StreamResponse streamResponse = new StreamResponse();
            // The returned stream is always an empty MemoryStream; only Br carries the outcome of
            // the call.
            streamResponse.Stream = new System.IO.MemoryStream();

            var add = ReportSerializer.Deserialize(reportStreamParameters.Stream);

            // Persistence is skipped entirely when the rule check fails, so the response then
            // holds only the rule violations.
            streamResponse.Br = new ReportRuleService().CheckReports(add);
            if (streamResponse.Br.IsSuccess)
            {
                streamResponse.Br.Merge(ReportDalService.AddReports(add, new ReportFilter()).Br);
            }

            return streamResponse;
        }

        public StreamResponse DeleteReports(ReportIdsParametersBases reportIdsParametersBases)
        {
          BusinessResult brUsing = new BusinessResult();
          brUsing.Merge(new ReportRuleService().CheckReportUsed(reportIdsParametersBases.Ids));

          // delete refers to the same Ids collection the caller passed in, so removing in-use ids
          // below also changes the caller's list.
          var delete = reportIdsParametersBases.Ids;

          if (brUsing.HasViolations())
          {
            // Example: Ids {A, B, C} with B in use gives B removed, A and C deleted, and B's
            // UsingError violation merged into the returned result at the end.
            foreach ( var v in brUsing.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError ))
            {
              delete.Remove((Guid)v.EntityRefKey["Id"]);
            }
          }

          var result = ReportDalService.DeleteReports(new ReportIdsParametersBases()
          {
            Ids = delete
          },
            new ReportFilter());
          result.Br.Merge(brUsing);

          return result; 
        }

        public ReportReponseBase LoadReports(RequestReportParameters parameters)
        {
            ReportReponseBase result = new ReportReponseBase();
            result.Br = new BusinessResult();
            var br = ReportDalService.LoadReports(parameters.Filter, parameters.InfoLevel);

            result.Stream = new ReportStream(br.Value);
            // HasData depends only on the count of loaded reports; an empty collection still
            // yields a ReportStream.
            result.HasData = br.Value.Count > 0;

            result.Br.Merge(br);

            return result;
        }

        public StreamResponse UpdateReports(ReportStreamParameters reportStreamParameters)
        {
            StreamResponse streamResponse = new StreamResponse();
            streamResponse.Stream = new System.IO.MemoryStream();

            var obj = ReportSerializer.Deserialize(reportStreamParameters.Stream);

            // Same gate as AddReport: a failed rule check leaves the stored reports untouched.
            streamResponse.Br = new ReportRuleService().CheckReports(obj);
            if (streamResponse.Br.IsSuccess)
            {
                streamResponse.Br.Merge(ReportDalService.UpdateReports(obj, new ReportFilter()).Br);
            }

            return streamResponse;
        }
    }
}
