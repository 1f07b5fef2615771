/*
 * Declares the operations MileosManagerService implements, each answering a BusinessResult that
 * carries messages and, where typed, a value; the DetailsByPlot list from LoadPlotDatasToSend is
 * what ExecuteDiagnosisAndSendDatas takes.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    /// <summary>
    /// Exchanges with the Mileos crop-monitoring service: plots and their data sent, their indices fetched, plots
    /// deleted, stations and varieties checked.
    /// </summary>
    public interface IMileosManagerService
    {
        /// <summary>
        /// Null or empty plotIds give an empty result with no call.
        /// </summary>
        BusinessResult SendDatas(Guid harvestYearId, HashSet<Guid> plotIds, bool isProdEnvironment);

        /// <summary>
        /// The int counts the plots answered with indices, not the indices stored.
        /// </summary>
        BusinessResult<int> GetIndices(HashSet<Guid> plotsIdMileosEnabled);

        /// <summary>
        /// connect serves only the lookup of the plots' service ids.
        /// </summary>
        BusinessResult DeletePlots(HashSet<Guid> plotIds, ConnectBase connect);

        BusinessResult<bool> CheckWeatherStationExists(string constructor, string deviceCode);

        BusinessResult<List<MileosVariety>> GetVarieties();

        BusinessResult<List<DetailsByPlot>> LoadPlotDatasToSend(PlotForMileosFilter filter);

        BusinessResult<DateTime?> GetTechniciansLastUpdatedDate();
        /// <summary>
        /// HasFatalAlerts is set when diagnosis blocked the batch, which is then not sent.
        /// </summary>
        BusinessResult<DiagnosisAndSendDatasResult> ExecuteDiagnosisAndSendDatas(List<DetailsByPlot> detailsByPlots, Guid harvestYearId, bool isProdEnvironment);
        BusinessResult GetAndSaveTechnicians();
    }
}
