/*
 * Adds, updates, deletes and loads reports. Add, update and delete all return a StreamResponse,
 * while loading takes request parameters and returns a report response.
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
    /// <summary>
    /// Contrat du service InputReportStreamingService
    /// </summary>
    public interface IInputReportStreamingService
    {
        StreamResponse AddReport(ReportStreamParameters reportStreamParameters);

        StreamResponse DeleteReports(ReportIdsParametersBases reportIdsParametersBases);

        ReportReponseBase LoadReports(RequestReportParameters parameters);

        StreamResponse UpdateReports(ReportStreamParameters reportStreamParameters);
    }
}
