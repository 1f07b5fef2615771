/*
 * Collects farm ids and current-year plot ids, then sends them for diagnosis in
 * LaunchDiagnosisAndSendDatas. It resolves the harvest year matching DateTime.Now.Year, loads plot
 * details through IMileosManagerService and sends them in batches of 50 under a cancellable wait
 * dialog. Batches that fail or report fatal alerts have their violations written to a
 * semicolon-separated CSV in a Mileos subfolder. On success that file is deleted; otherwise an
 * error dialog appears and the file is opened. A separate path refreshes technicians once, tracked
 * by IsTechniciansUpToDate, and both paths do nothing in ExportFarm mobility mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Core.IO;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.PVEnvironment.Helper;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Mileos
{
    internal class MileosUIHelper
    {
        private readonly LookupHarvestYearDataProvider _harvestYearDataProvider;
        private readonly IMileosManagerService _mileosManagerService;

        /// <summary>
        /// Only plots whose year equals the current calendar year reach this set; the HashSet drops
        /// duplicate ids.
        /// </summary>
        private readonly HashSet<Guid> _plotIds;
        private readonly string _resultFolderPath;
        private readonly HashSet<Guid> _farmIds;
        /// <summary>
        /// Farms whose farm-data violation row was already written, so each farm gets at most one
        /// such row. This class never clears it, so it spans every launch of the same instance.
        /// </summary>
        private readonly List<Guid> _farmIdsWithViolation = new List<Guid>();

        public MileosUIHelper(LookupHarvestYearDataProvider harvestYearDataProvider, IMileosManagerService mileosManagerService) :
            this(harvestYearDataProvider, mileosManagerService, SetupParameters.Default.Client.ApplicationParamsDirectoryPath)
        { }

        public MileosUIHelper(LookupHarvestYearDataProvider harvestYearDataProvider, IMileosManagerService mileosManagerService, string resultFolderPath)
        {
            _harvestYearDataProvider = harvestYearDataProvider;
            _mileosManagerService = mileosManagerService;
            _plotIds = new HashSet<Guid>();
            _farmIds = new HashSet<Guid>();
            _resultFolderPath = resultFolderPath;
        }

        /// <summary>
        /// Loads all harvest years and picks the first whose YearId equals the current calendar
        /// year; Value stays null when the load fails or no year matches.
        /// </summary>
        private BusinessResult<Guid?> GetCurrentHarvestYearId()
        {
            var businessResult = new BusinessResult<Guid?>();
            var result = _harvestYearDataProvider.GetEntities(new LookupHarvestYearFilter());

            businessResult.Merge(result);

            if (!businessResult.IsSuccess) return businessResult;

            var currentHarvesteYear = result.Value.FirstOrDefault(hy => hy.YearId.Equals(DateTime.Now.Year));

            businessResult.Value = currentHarvesteYear?.Id;

            return businessResult;
        }

        public BusinessResult LaunchDiagnosisAndSendDatas()
        {
            var businessResult = new BusinessResult();
            // With no collected ids, or in ExportFarm mode, nothing is sent and an empty result is
            // returned.
            if ((_plotIds.IsEmpty() && _farmIds.IsEmpty()) || OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ExportFarm)
                return businessResult;

            var crumbResult = ExecuteDiagnosisAndSendDatas();
            businessResult.Merge(crumbResult);

            // Ids are cleared after the run whatever its outcome, so the next launch starts from a
            // fresh set; an exception thrown above skips this.
            ClearIds();

            if (crumbResult.Value)
            {
                // Value is true when every batch succeeded or there was nothing to send; in that
                // case no CSV may have been created, hence the existence check.
                if (!string.IsNullOrEmpty(ResultFilePath) && File.Exists(ResultFilePath))
                    File.Delete(ResultFilePath);
            }
            else
            {
                DialogBox.Error("Core.Mileos.Message.DiagnosisAndSendDatasError", MessageBoxButton.OK);
                OpenResultFile();
            }

            return businessResult;
        }

        /// <summary>
        /// Chains the harvest-year lookup, the plot-detail load and the batched send. A failure at
        /// any step gives Value false. A missing current harvest year gives true, so no error
        /// dialog is shown.
        /// </summary>
        private BusinessResult<bool> ExecuteDiagnosisAndSendDatas()
        {
            var businessResult = new BusinessResult<bool>();
            var harvestYearId = GetCurrentHarvestYearId();

            businessResult.Merge(harvestYearId);


            if (!businessResult.IsSuccess)
            {
                businessResult.Value = false;
                return businessResult;
            }

            if (harvestYearId.Value.IsNullOrEmpty())
            {
                businessResult.Value = true;
                return businessResult;
            }

            // Both id sets go into one filter, so the service receives the plots and farms
            // together for the resolved harvest year.
            var filter = new PlotForMileosFilter() { PlotIds = _plotIds, FarmIds = _farmIds, HarvestYearId = harvestYearId.Value.Value };

            var detailsByPlotsResult = _mileosManagerService.LoadPlotDatasToSend(filter);

            businessResult.Merge(detailsByPlotsResult);

            if (!businessResult.IsSuccess)
            {
                businessResult.Value = false;
                return businessResult;
            }

            return ExecuteDiagnosisAndSendDatas(detailsByPlotsResult.Value, filter.HarvestYearId);
        }

        private BusinessResult<bool> ExecuteDiagnosisAndSendDatas(List<DetailsByPlot> detailsByPlots, Guid harvestYearId)
        {
            var businessResult = new BusinessResult<bool>();
            if (detailsByPlots.IsNullOrEmpty())
            {
                businessResult.Value = true;
                return businessResult;
            }

            var openSessionWaitMesage = ApplicationResources.Instance.GetString("Core.Mileos.Message.DiagnosisAndSendDatasInProgress");
            var isSuccess = true;

            // For example, 120 plots are sent as batches of 50, 50 and 20, and the wait position
            // advances by each batch count.
            const int batchSize = 50;

            CSVDataWriter dataWriter = null;
            try
            {
                // The writer and its header row are created before any batch runs; the finally
                // block closes it even if a send throws.
                dataWriter = InitCSVDataWriter();
                using (var wait = new Wait(detailsByPlots.Count, openSessionWaitMesage, true))
                {
                    foreach (var batch in detailsByPlots.CutList(batchSize))
                    {
                        var crumbResult = _mileosManagerService.ExecuteDiagnosisAndSendDatas(batch, harvestYearId, EnvironmentHelper.IsProdEnvironment);

                        // A failed call or fatal alerts mark the whole run as failed, but the loop
                        // continues with the remaining batches.
                        if (!crumbResult.IsSuccess || crumbResult.Value.HasFatalAlerts)
                        {
                            isSuccess = false;
                            WriteResults(crumbResult, dataWriter);
                        }

                        wait.Position += batch.Count;

                        // Cancelling stops after the current batch. isSuccess reflects only the
                        // batches already sent, so a cancelled run with no failures reports
                        // success.
                        if (wait.CheckCancel())
                            break;
                    }
                }
            }
            finally
            {
                CloseWriter(dataWriter);
            }

            businessResult.Value = isSuccess;
            return businessResult;
        }

        public void AddFarmId(Guid farmId)
        {
            _farmIds.Add(farmId);
        }

        /// <summary>
        /// A null yearId or one from another year is ignored; for example, yearId 2024 is dropped
        /// while the clock reads 2025.
        /// </summary>
        public void AddPlotId(Guid plotId, int? yearId)
        {
            if (yearId.HasValue)
                if (yearId.Value == DateTime.Now.Year)
                    _plotIds.Add(plotId);
        }

        public void AddPlotIds(IEnumerable<Guid> plotIds, int? yearId)
        {
            if (yearId.HasValue)
                if (yearId.Value == DateTime.Now.Year)
                    _plotIds.UnionWith(plotIds);
        }

        public void ClearPlotIds()
        {
            _plotIds.Clear();
        }

        private void ClearIds()
        {
            ClearPlotIds();
            _farmIds.Clear();
        }

        /// <summary>
        /// Returns the live set rather than a copy, so callers' changes alter what the next launch
        /// sends.
        /// </summary>
        internal HashSet<Guid> GetPlotIds()
        {
            return _plotIds;
        }

        private void OpenResultFile()
        {
            if (string.IsNullOrEmpty(ResultFilePath) || !File.Exists(ResultFilePath))
                return;

            // Starts a process whose FileName is the CSV path; Close releases the Process object
            // without ending the started program.
            var p = new Process { StartInfo = { FileName = ResultFilePath } };
            p.Start();
            p.Close();
        }

        /// <summary>
        /// Set to true after a successful refresh; resetting it to false makes the next
        /// UpdateMileosTechnicians call contact the service again.
        /// </summary>
        public bool IsTechniciansUpToDate { get; set; }

        public BusinessResult UpdateMileosTechnicians()
        {
            var businessResult = new BusinessResult();

            if (IsTechniciansUpToDate || OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ExportFarm)
                return businessResult;

            businessResult.Merge(_mileosManagerService.GetAndSaveTechnicians());

            // A failed refresh leaves the flag false, so the next call retries.
            if (businessResult.IsSuccess)
                IsTechniciansUpToDate = true;

            return businessResult;
        }

        public DateTime? GetTechniciansLastUpdatedDate()
        {
            DateTime? date = null;

            // Service violations are discarded: a failure or a missing date both give null, and a
            // present date is converted to local time.
            var result = _mileosManagerService.GetTechniciansLastUpdatedDate();

            if (result.IsSuccess)
                if (result.Value.HasValue)
                    date = result.Value.Value.ToLocalTime();

            return date;
        }

        /// <summary>
        /// For each entity reference carrying a Guid Id, finds the matching DetailsByPlot and
        /// writes rows in this order: the farm violation (once per farm), child property violations
        /// as plot rows, then action rows. References without a Guid Id or a matching plot are
        /// skipped.
        /// </summary>
        internal void WriteResults(BusinessResult<DiagnosisAndSendDatasResult> br, CSVDataWriter dataWriter)
        {
            if (br?.EntitiesRef == null)
                return;

            foreach (var domainEntityRef in br.EntitiesRef)
            {
                var id = domainEntityRef.IdEntity["Id"] as Guid?;

                if (!id.HasValue) continue;

                var details = br.Value.DetailsByPlots.FirstOrDefault(dbp => dbp.Id.Equals(id.Value));

                if (details is null) continue;

                WriteFarmViolation(domainEntityRef.Violations, details, dataWriter);

                var actionsLogs = new List<string[]>();
                foreach (var poh in domainEntityRef.PropertiesRef)
                {
                    if (poh.EntityChildRef == null) continue;

                    foreach (var domainEntityChildRef in poh.EntityChildRef)
                    {
                        if (domainEntityChildRef.PropertiesRef != null)
                        {
                            foreach (var pohActions in domainEntityChildRef.PropertiesRef)
                            {
                                WriteViolations(pohActions.Violations, details, dataWriter);
                            }
                        }

                        // Action rows are gathered across all children and written after the
                        // property violations, so a plot's action rows come last.
                        actionsLogs.AddRange(GetActionsLogs(domainEntityChildRef, details, br.Value.DetailsByActions));
                    }
                }
                WriteLines(actionsLogs, dataWriter);
            }
        }

        public string ResultFilePath { get; private set; }

        internal CSVDataWriter InitCSVDataWriter()
        {
            // Each call sets a new timestamped ResultFilePath, which later delete and open steps
            // use.
            InitResultFilePath();

            var farmColumnName = ApplicationResources.Instance.GetString("Core.Mileos.Message.FarmColumnName");
            var plotColumnName = ApplicationResources.Instance.GetString("Core.Mileos.Message.PlotColumnName");
            var actionColumnName = ApplicationResources.Instance.GetString("Core.Mileos.Message.ActionColumnName");
            var messageColumnName = ApplicationResources.Instance.GetString("Core.Mileos.Message.MessageColumnName");

            // The header has four localized columns (farm, plot, action, message). Fields use
            // invariant culture and ';' as the separator.
            return new CSVDataWriter(ResultFilePath, new[] { farmColumnName, plotColumnName, actionColumnName, messageColumnName }, CultureInfo.InvariantCulture) { FieldSeparator = ';' };
        }

        private void InitResultFilePath()
        {
            var dirPath = Path.Combine(_resultFolderPath, "Mileos");
            Directory.CreateDirectory(dirPath);
            // For example, 5 March 2025 at 14:07:09 gives
            // Resultats_diagnostics_250305_14.07.09.csv.
            ResultFilePath = Path.Combine(dirPath, "Resultats_diagnostics_" + DateTime.Now.ToString("yyMMdd_HH.mm.ss", CultureInfo.CurrentCulture) + ".csv");
        }

        private static void WriteViolations(BusinessViolationCollection violations, DetailsByPlot details, CSVDataWriter dataWriter)
        {
            if (violations == null)
                return;

            foreach (var businessViolation in violations)
            {
                // The action column is left empty because these rows describe the plot itself.
                dataWriter.Write(new[] { details.FarmName, details.Infos, "", businessViolation.Message });
            }
        }

        private void WriteFarmViolation(BusinessViolationCollection violations, DetailsByPlot details, CSVDataWriter dataWriter)
        {
            // Only the first violation of kind FarmDataError is used, and only the first time the
            // farm appears in this helper.
            var farmViolation = violations.FirstOrDefault(v => v.ErrorKind.Equals(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError));
            if (farmViolation == null || _farmIdsWithViolation.Contains(details.FarmId))
                return;

            _farmIdsWithViolation.Add(details.FarmId);
            dataWriter.Write(new[] { details.FarmName, "", "", farmViolation.Message });
        }

        private static List<string[]> GetActionsLogs(EntityRef entityRef, DetailsByPlot detailsByPlot, List<DetailsByAction> detailsByActions)
        {
            var lines = new List<string[]>();

            // Children without violations produce no rows; each violation gives one row with farm,
            // plot infos, action infos and message.
            if (entityRef.Violations.IsNullOrEmpty())
                return lines;

            var actionId = entityRef.IdEntity["Id"] as Guid?;

            if (!actionId.HasValue)
                return lines;


            // If no DetailsByAction matches the action Id, infos is null and the action column
            // stays empty.
            var infos = detailsByActions.FirstOrDefault(dba => dba.Id.Equals(actionId.Value))?.Infos;

            foreach (var brViolation in entityRef.Violations)
            {
                lines.Add(new[] { detailsByPlot.FarmName, detailsByPlot.Infos, infos, brViolation.Message });
            }
            return lines;
        }

        private static void WriteLines(List<string[]> lines, CSVDataWriter dataWriter)
        {
            foreach (var line in lines)
            {
                dataWriter.Write(line);
            }
        }

        internal static void CloseWriter(CSVDataWriter dataWriter)
        {
            // Close and Dispose run only for an open writer whose file exists; a null writer, left
            // when InitCSVDataWriter throws, is ignored.
            if (dataWriter != null && File.Exists(dataWriter.Path) && !dataWriter.IsClosed)
            {
                dataWriter.Close();
                dataWriter.Dispose();
            }
        }
    }
}
