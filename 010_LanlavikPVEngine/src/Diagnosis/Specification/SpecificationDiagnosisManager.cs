using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.SpecificationDiagnosis;
using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Engine.Diagnosis.Specification
{
    /// <summary>
    /// Execute specification diagnosis core algorithms encapsulation
    /// Il faut que le service dispose d'un réseau d'accès web pour fonctionner
    /// </summary>
    public class SpecificationDiagnosisManager
    {
        /// <summary>
        /// API Client used to send and monitor Specification Diagnoses Jobs
        /// </summary>
        private readonly SpecificationDiagnosisAPIClient _apiClient;

        /// <summary>
        /// Data loader to fetch needed information for the job
        /// </summary>
        private readonly ISpecificationDiagnosisLoader _dataLoader;

        /// <summary>
        /// Bearer token
        /// </summary>
        private string _apiToken;


        /// <summary>
        /// Gets the list of plots used as input of the specification diagnosis
        /// </summary>
        public List<SpecificationDiagnosisPlot> Plots { get; private set; }

        /// <summary>
        /// Gets the list of specifications available on the API SpecificationDiagnosis service core
        /// </summary>
        public List<SpecificationResult> Specifications { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificationDiagnosisManager" /> class
        /// </summary>
        /// <param name="dataLoader">The data loader used to fetch needed informations in BD</param>
        /// <param name="settings">Settings for API access</param>
        public SpecificationDiagnosisManager(ISpecificationDiagnosisLoader dataLoader, SpecificationDiagnosisSettings settings)
        {
            _apiClient = new SpecificationDiagnosisAPIClient(settings);
            _dataLoader = dataLoader;
        }

        /// <summary>
        /// Gets the data about specifications according to sent plot ids and done actions
        /// </summary>
        /// <param name="plotIds">Plot ids of interest</param>
        /// <param name="originKind">How the specification diagnosis was triggered</param>
        /// <param name="br">Information about the action.</param>
        /// <returns>An encapsulation of all needed information for the specification diagnosis</returns>
        public SpecificationDiagnosisData GetData(HashSet<Guid> plotIds, SpecificationDiagnosisOriginKinds originKind, BusinessResult br)
        {
            // Reset output variables
            Plots = null;
            Specifications = null;

            // Initialize the var to avoid the execution if the API dosn't exist (Settings = null)
            if (_apiClient.Settings is null)
            {
                // Null is the only signal that the API has no settings; Execute turns it into
                // ServiceHasNoSettings, so no other path may return null.
                return null;
            }

            SpecificationDiagnosisData data = new SpecificationDiagnosisData();
            data.Global = new SpecificationDiagnosisGlobal();
            data.Global.AppVersion = ConfigurationDeployment.ApplicationInformations.Version;
            data.Global.DiagOrigin = (int)originKind;
            data.Plots = new List<SpecificationDiagnosisPlot>();
            data.Farms = new List<SpecificationDiagnosisFarm>();
            data.Actions = new List<SpecificationDiagnosisAction>();

            var loadedPlots = _dataLoader.LoadSpecificationDiagnosisPlots(plotIds);

            br.Merge(loadedPlots);

            if (br.IsSuccess == false)
            {
                // Early returns hand back the partly filled data object, not null; the caller
                // tells these apart from a missing API through the BusinessResult state.
                return data;
            }

            Plots = loadedPlots.Value;

            var tokenResult = _apiClient.GetToken();
            br.Merge(tokenResult);
            _apiToken = tokenResult.Value;

            // The token is read even when GetToken reported a failure; the success check after the
            // specification call stops the run in that case.
            var taskGetSpecifications = Task.Run(() => _apiClient.GetSpecificationsAsync(_apiToken));
            // Task.Run moves the async call onto the thread pool before blocking on Result, so the
            // wait does not capture the caller's synchronization context.
            var getSpecificationsResut = taskGetSpecifications.Result;

            br.Merge(getSpecificationsResut);

            if (br.IsSuccess == false)
            {
                return data;
            }

            Specifications = getSpecificationsResut.Value;

            // Must run after Specifications is set: the filter compares each plot's specification
            // codes with the codes the API returned, and would fail on a null list.
            RemovePlotsWithoutSpecifications();

            if (Plots.Count == 0)
            {
                return data;
            }

            // Need ids after removal of useless plots with no specifications
            plotIds = Plots.Select(item => item.Id).ToHashSet();

            var secondaryAndPrevUndersPlotIds = _dataLoader.LoadSpecificationSecondaryAndPreviousUndersownPlotIds(plotIds);
            br.Merge(secondaryAndPrevUndersPlotIds);

            if (br.IsSuccess == false)
            {
                return data;
            }

            // Filter this still unknown list with ids of main plots because for a given implantation:
            // ... 1st plot of the list is a main plot
            // ... 2nd plot of the list is the same plot but considered as secondary with specifications other than main ones
            secondaryAndPrevUndersPlotIds.Value.RemoveAll(item => plotIds.Contains(item));

            loadedPlots = _dataLoader.LoadSpecificationDiagnosisPlots(secondaryAndPrevUndersPlotIds.Value.ToHashSet());
            br.Merge(loadedPlots);

            if (br.IsSuccess == false)
            {
                return data;
            }

            // Plots now holds the main plots first, then their secondary and previous undersown
            // plots; the action load that follows covers both groups.
            Plots.AddRange(loadedPlots.Value);

            var actions = _dataLoader.LoadSpecificationDiagnosisActions(Plots.Select(item => item.Id).ToHashSet());
            br.Merge(actions);

            if (br.IsSuccess == false)
            {
                return data;
            }

            data.Actions.AddRange(actions.Value);

            var farms = _dataLoader.LoadSpecificationDiagnosisFarms(plotIds);
            br.Merge(farms);

            if (br.IsSuccess == false)
            {
                return data;
            }

            data.Farms.AddRange(farms.Value);

            // History is requested for the main plots only, with 3 as the depth argument of the
            // loader.
            var plotsHistory = _dataLoader.LoadSpecificationDiagnosisPlotsHistory(plotIds, 3);
            br.Merge(plotsHistory);

            if (br.IsSuccess == false)
            {
                return data;
            }

            // Merge of two lists and removal of possible duplicates
            data.Plots.AddRange(Plots.Concat(plotsHistory.Value).Distinct(new SpecificationDiagnosisPlotComparer()));

            return data;
        }

        /// <summary>
        /// Execute the call to the API with the given data
        /// </summary>
        /// <param name="data">All informations on plots to give to the API</param>
        /// <returns>The results about the call to the API. Contains an internal code and external data about job.</returns>
        public SpecificationDiagnosisResult Execute(SpecificationDiagnosisData data)
        {
            var task = Task.Run(() => _apiClient.LaunchSpecificationDiagnosisAsync(data, _apiToken));
            // Uses the token stored by the last GetData call, so this overload depends on GetData
            // having run first on the same instance.
            return task.Result;
        }

        /// <summary>
        /// Get the data about specifications according to the sent plot ids
        /// </summary>
        /// <param name="plotIds">Plot ids of interest</param>
        /// <param name="originKind">Describes the trigger context of the diagnosis</param>
        /// <returns>Errros and warnings information</returns>
        public BusinessResult<SpecificationDiagnosisManagerResult> Execute(HashSet<Guid> plotIds, SpecificationDiagnosisOriginKinds originKind)
        {
            BusinessResult<SpecificationDiagnosisManagerResult> businessResult = new BusinessResult<SpecificationDiagnosisManagerResult>();

            if (plotIds.Count == 0)
            {
                return businessResult;
            }

            // Start chrono to get time to sendData and time to specifications diagnosis in API
            Stopwatch chrono = Stopwatch.StartNew();

            // The same BusinessResult is passed in and filled by every load step, so its success
            // state after this call covers data loading, token and specifications.
            var data = GetData(plotIds, originKind, businessResult);

            // Captured before the API call so the metrics can split the total time into loading
            // time and diagnosis time, for example 2.5 s loading out of 9 s total gives 6.5 s of
            // diagnosis.
            double timeToGetData = chrono.Elapsed.TotalSeconds;

            if (data == null)
            {
                // Service is not launched because there is no API.
                businessResult.Value = new SpecificationDiagnosisManagerResult { APIResult = SpecificationAPIResult.ServiceHasNoSettings };
                return businessResult;
            }

            if (businessResult.IsSuccess == false)
            {
                return businessResult;
            }

            if (data.Plots.Count == 0)
            {
                // Specification diagnosis is not launched because there is no plot to diagnose
                businessResult.Value = new SpecificationDiagnosisManagerResult { APIResult = SpecificationAPIResult.NowReadyToWork };
                return businessResult;
            }

            var specificationDiagnosisResult = Execute(data);

            // Plots.Count here still includes the secondary plots added during loading, so it is
            // at least the number of main plots that were sent.
            LogInAppInsight(timeToGetData, chrono, data, Specifications, Plots.Count);

            businessResult.Value = ToSpecificationDiagnosisManagerResult(specificationDiagnosisResult, _apiClient.Settings.Url);

            if (businessResult.Value.APIResult == SpecificationAPIResult.APIHasError)
            {
                businessResult.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError, "Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm.APIHasProblem");
            }

            return businessResult;
        }

        /// <summary>
        /// Converts the {SpecificationDiagnosisResult} into a {SpecificationDiagnosisManagerResult}.
        /// </summary>
        /// <param name="specificationDiagnosisResult">The diagnosis result from API.</param>
        /// <param name="apiBaseUrl">The api base URL used to generate diagnosis URLs.</param>
        /// <returns>The SpecificationDiagnosisManagerResult.</returns>
        public static SpecificationDiagnosisManagerResult ToSpecificationDiagnosisManagerResult(SpecificationDiagnosisResult specificationDiagnosisResult, string apiBaseUrl)
        {
            // Only HTTP 201 (Created) counts as success; any other code, or no response at all, is
            // reported as an API error.
            if (specificationDiagnosisResult is null || specificationDiagnosisResult.Code != 201)
            {
                return new SpecificationDiagnosisManagerResult { APIResult = SpecificationAPIResult.APIHasError };
            }

            SpecificationDiagnosisManagerResult specificationDiagnosisManagerResult = new SpecificationDiagnosisManagerResult();
            specificationDiagnosisManagerResult.APIResult = SpecificationAPIResult.ServiceExecutedSuccessfully;

            // Response was good but no results, so no action to perform
            if (specificationDiagnosisResult.Data.Count == 0)
            {
                return specificationDiagnosisManagerResult;
            }

            specificationDiagnosisManagerResult.PlotResults = new Dictionary<Guid, List<SpecificationDiagnosisManagerResultUrl>>();

            foreach (var resultPlot in specificationDiagnosisResult.Data)
            {
                // A plot id that appears a second time in the response is ignored; only its first
                // entry is turned into URLs.
                if (specificationDiagnosisManagerResult.PlotResults.ContainsKey(resultPlot.PlotId) == false)
                {
                    List<SpecificationDiagnosisManagerResultUrl> urlList = new List<SpecificationDiagnosisManagerResultUrl>();

                    // Different specifications are possible for a given plot
                    foreach (var result in resultPlot.Specifications)
                    {
                        SpecificationDiagnosisManagerResultUrl resultUrl = new SpecificationDiagnosisManagerResultUrl();
                        resultUrl.SpecificationCode = result.Code;
                        resultUrl.IsSpecificationCodeKnown = true;

                        // A specification without a results id keeps a null Url, and the overall
                        // result stays ServiceExecutedSuccessfully unless another specification
                        // has one.
                        if (!string.IsNullOrWhiteSpace(result.ResultsId))
                        {
                            // A specification can have one control, if not, it's a big error from service
                            if (result.Controls.First().Code == "SPECIFICATION_CODE_NOT_EXIST")
                            {
                                resultUrl.IsSpecificationCodeKnown = false;
                            }

                            resultUrl.Url = string.Create(CultureInfo.InvariantCulture, $"{apiBaseUrl}result/details/{result.ResultsId}");
                            // A single specification with a results id is enough to mark the whole
                            // response as DiagnosesCreated.
                            specificationDiagnosisManagerResult.APIResult = SpecificationAPIResult.DiagnosesCreated;
                        }

                        urlList.Add(resultUrl);
                    }

                    specificationDiagnosisManagerResult.PlotResults.Add(resultPlot.PlotId, urlList);
                }
            }

            return specificationDiagnosisManagerResult;
        }

        /// <summary>
        /// Log the team metrics in Azure App Insight
        /// </summary>
        /// <param name="timeToGetData">Time to get all informations to send to the API</param>
        /// <param name="chrono">Chronometer used for the full diagnosis</param>
        /// <param name="data">All informations about the diagnosis</param>
        /// <param name="aPISpecifications">Overall specifications managed by the API</param>
        /// <param name="mainPlotsNumber">Number of main plots in the sent data</param>
        private static void LogInAppInsight(double timeToGetData, Stopwatch chrono, SpecificationDiagnosisData data, List<SpecificationResult> aPISpecifications, int mainPlotsNumber)
        {
            // Stopping here fixes the elapsed time, so TimeToDiag and TotalTime use the same value
            // and the three timings add up.
            chrono.Stop();
            Lanlavik.Diagnostics.Tracing.TraceMetricParameters mp = new Lanlavik.Diagnostics.Tracing.TraceMetricParameters();
            mp.SetProperty("TimeToGetData", timeToGetData.ToString(CultureInfo.InvariantCulture));
            mp.SetProperty("TimeToDiag", (chrono.Elapsed.TotalSeconds - timeToGetData).ToString(CultureInfo.InvariantCulture));
            mp.SetProperty("TotalTime", chrono.Elapsed.TotalSeconds.ToString(CultureInfo.InvariantCulture));
            mp.SetProperty("NbOfPlots", mainPlotsNumber.ToString());
            mp.SetProperty("NbOfPlotsWithHistory", data.Plots.Count.ToString());
            mp.SetProperty("NbOfActions", data.Actions.Count.ToString());
            // Counts distinct specification codes across all sent plots that the API also lists;
            // plots with null Specifications are skipped.
            mp.SetProperty("NbOfUsedSpecifications", data.Plots
                .Where(p => p.Specifications is not null)
                .SelectMany(p => p.Specifications)
                .Select(s => s.Code)
                .Distinct()
                .Intersect(aPISpecifications.Select(x => x.SpecificationCode))
                .Count().ToString());

            Lanlavik.Diagnostics.Trace.TrackMetric("PV_SpecificationDiagnosisManagerExecution", chrono.Elapsed.TotalSeconds, mp);
        }

        /// <summary>
        /// Remove plots which hasn't a specification which is known by the API SpecificationDiagnosis
        /// </summary>
        private void RemovePlotsWithoutSpecifications()
        {
            var specificationCodes = Specifications.Select(item => item.SpecificationCode).ToHashSet();

            // A plot is kept if at least one of its codes is known to the API; a plot with no
            // specifications is removed, and a null Specifications list would throw.
            Plots.RemoveAll(p => !p.Specifications.Any(s => specificationCodes.Contains(s.Code)));
        }
    }
}
