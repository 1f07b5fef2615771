using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.OAD;
using Lanlavik.PV.Engine.Mileos.Entities;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Engine.Mileos
{
    /// <summary>
    /// Exchanges with the Mileos crop-monitoring service. The local data come through MileosLoader and
    /// MileosDalService; the service is called through the IMileosAPIClient the host serves, asked for only when a
    /// call to the service is needed.
    /// </summary>
    public class MileosManagerService : ServiceBase, IMileosManagerService
    {
        private readonly ConnectBase _conn;
        private IMileosAPIClient _apiClient;

        public MileosManagerService()
        {
        }

        /// <param name="conn">Connection the local loads use (null lets them open their own).</param>
        public MileosManagerService(ConnectBase conn)
        {
            _conn = conn;
        }

        internal MileosManagerService(ConnectBase conn, IMileosAPIClient apiClient)
        {
            _conn = conn;
            _apiClient = apiClient;
        }

        private IMileosAPIClient ApiClient => _apiClient ??= ServiceProviderHelper<IMileosAPIClient>.Instance;

        private MileosLoader CreateLoader(ConnectBase conn) => new MileosLoader { Conn = conn };

        /// <summary>
        /// Sends the plots of the harvest year to the service (new plots get the service's id stored), then their
        /// advisors, treatments, irrigations and rain corrections. Plots the service has no id for are left out of
        /// the later sends.
        /// </summary>
        public BusinessResult SendDatas(Guid harvestYearId, HashSet<Guid> plotIds, bool isProdEnvironment)
        {
            BusinessResult result = new();
            if (plotIds == null || plotIds.Count == 0)
                return result;

            MileosLoader loader = CreateLoader(_conn);
            BusinessResult<List<MileosPlotParam>> plots = loader.LoadMileosPlots(harvestYearId, plotIds, isProdEnvironment);
            result.Merge(plots);
            if (!result.IsSuccess || plots.Value == null || plots.Value.Count == 0)
                return result;

            result.Merge(ApiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            BusinessResult<List<MileosSendPlotResult>> sent = ApiClient.SendPlots(plots.Value);
            result.Merge(sent);
            List<Tuple<Guid, int>> createdIds = (sent.Value ?? [])
                .Where(item => item.CreatedMileosPlotId.HasValue)
                .Select(item => Tuple.Create(item.PlotId, item.CreatedMileosPlotId.Value))
                .ToList();
            if (createdIds.Count > 0)
                result.Merge(MileosDalService.UpdateMileosPlotIds(createdIds));
            if (!result.IsSuccess)
                return result;

            BusinessResult<Dictionary<Guid, int>> mileosPlotIds = loader.LoadMileosPlotsIds(plotIds);
            result.Merge(mileosPlotIds);
            if (!result.IsSuccess || mileosPlotIds.Value == null || mileosPlotIds.Value.Count == 0)
                return result;

            Dictionary<Guid, int> ids = mileosPlotIds.Value;
            Send(result, loader.LoadMileosPlotAdvisors(ids), ApiClient.SendPlotAdvisors);
            Send(result, loader.LoadMileosTreatments(ids), ApiClient.SendTreatments);
            Send(result, loader.LoadMileosIrrigations(ids), ApiClient.SendIrrigations);
            Send(result, loader.LoadMileosRainCorrections(ids), ApiClient.SendRainCorrections);
            return result;
        }

        private static void Send<T>(BusinessResult result, BusinessResult<List<T>> loaded, Func<List<T>, BusinessResult> send)
        {
            result.Merge(loaded);
            if (loaded.IsSuccess && loaded.Value != null && loaded.Value.Count > 0)
                result.Merge(send(loaded.Value));
        }

        /// <summary>
        /// Fetches from the service the indices of the plots it knows (those with a service id) and stores them per plot
        /// and result date; gives the number of plots the service answered with indices. Its per-plot messages come
        /// back in the result.
        /// </summary>
        public BusinessResult<int> GetIndices(HashSet<Guid> plotsIdMileosEnabled)
        {
            BusinessResult<int> result = new();
            if (plotsIdMileosEnabled == null || plotsIdMileosEnabled.Count == 0)
                return result;

            BusinessResult<Dictionary<Guid, int>> mileosPlotIds = CreateLoader(_conn).LoadMileosPlotsIds(plotsIdMileosEnabled);
            result.Merge(mileosPlotIds);
            if (!result.IsSuccess || mileosPlotIds.Value == null || mileosPlotIds.Value.Count == 0)
                return result;

            result.Merge(ApiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            BusinessResult<Dictionary<Guid, MileosIndicesResult>> indices = ApiClient.GetIndices(mileosPlotIds.Value, null, null);
            result.Merge(indices);
            Dictionary<Guid, List<MileosIndices>> indicesByPlot = (indices.Value ?? [])
                .Where(item => item.Value?.Data != null && item.Value.Data.Count > 0)
                .ToDictionary(item => item.Key, item => item.Value.Data);
            result.Merge(MileosDalService.SaveMileosPlotResults(indicesByPlot));
            result.Value = indicesByPlot.Count;
            return result;
        }

        /// <summary>
        /// Deletes from the service the plots it knows (those with a service id); plots never sent need no call.
        /// </summary>
        public BusinessResult DeletePlots(HashSet<Guid> plotIds, ConnectBase connect)
        {
            BusinessResult result = new();
            if (plotIds == null || plotIds.Count == 0)
                return result;

            BusinessResult<Dictionary<Guid, int>> mileosPlotIds = MileosDalService.LoadMileosPlotsIds(plotIds, connect);
            result.Merge(mileosPlotIds);
            if (!result.IsSuccess || mileosPlotIds.Value == null || mileosPlotIds.Value.Count == 0)
                return result;

            result.Merge(ApiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            result.Merge(ApiClient.DeletePlots(new HashSet<int>(mileosPlotIds.Value.Values)));
            return result;
        }

        public BusinessResult<bool> CheckWeatherStationExists(string constructor, string deviceCode)
        {
            BusinessResult<bool> result = new();
            result.Merge(ApiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            BusinessResult<bool> exists = ApiClient.CheckWeatherStationExists(constructor, deviceCode);
            result.Merge(exists);
            result.Value = exists.Value;
            return result;
        }

        public BusinessResult<List<MileosVariety>> GetVarieties()
        {
            BusinessResult<List<MileosVariety>> result = new();
            result.Merge(ApiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            BusinessResult<List<MileosVariety>> varieties = ApiClient.GetVarieties();
            result.Merge(varieties);
            result.Value = varieties.Value;
            return result;
        }

        public BusinessResult<List<DetailsByPlot>> LoadPlotDatasToSend(PlotForMileosFilter filter)
        {
            return CreateLoader(_conn).LoadPlotDatasToSend(filter);
        }

        public BusinessResult<DateTime?> GetTechniciansLastUpdatedDate()
        {
            return MileosDalService.GetTechniciansLastUpdatedDate();
        }

        /// <summary>
        /// Runs the Mileos diagnosis of the plots given (a batch of those to send) and sends the batch when it blocks none;
        /// gives back the plots and their actions for the report of its messages (the result's entities, by plot id),
        /// fatal when a plot was blocked (nothing is then sent).
        /// </summary>
        public BusinessResult<DiagnosisAndSendDatasResult> ExecuteDiagnosisAndSendDatas(List<DetailsByPlot> detailsByPlots, Guid harvestYearId, bool isProdEnvironment)
        {
            BusinessResult<DiagnosisAndSendDatasResult> result = new();
            List<Guid> plotIds = (detailsByPlots ?? []).Select(item => item.Id).ToList();

            BusinessResult<List<DetailsByAction>> actions = MileosDalService.LoadActionDatasToSend(new HashSet<Guid>(plotIds), _conn);
            result.Merge(actions);

            BusinessResult<bool> diagnosis = new MileosDiagnosisManagerService().MileosDiagnosis(
                DiagnosisKind.MIL_CReseauMileos_Release | DiagnosisKind.MIL_EDataMileosAPI_Checking,
                new DiagnosisFilter { PlotIds = plotIds, HarvestYearId = harvestYearId, IsProdEnvironment = isProdEnvironment });
            result.Merge(diagnosis);
            if (diagnosis.Value)
                result.Merge(SendDatas(harvestYearId, new HashSet<Guid>(plotIds), isProdEnvironment));

            result.Value = new DiagnosisAndSendDatasResult
            {
                DetailsByPlots = detailsByPlots ?? [],
                DetailsByActions = actions.Value ?? [],
                HasFatalAlerts = !diagnosis.Value
            };
            return result;
        }

        /// <summary>
        /// Fetches the technicians from the service and stores them (the list is the service's whole: those no longer
        /// in it are hidden).
        /// </summary>
        public BusinessResult GetAndSaveTechnicians()
        {
            BusinessResult result = new();
            result.Merge(ApiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            BusinessResult<MileosTechniciansResult> technicians = ApiClient.GetTechnicians();
            result.Merge(technicians);
            if (result.IsSuccess && technicians.Value?.Technicians != null)
                result.Merge(MileosDalService.SaveTechnicians(technicians.Value.Technicians, true));
            return result;
        }
    }
}
