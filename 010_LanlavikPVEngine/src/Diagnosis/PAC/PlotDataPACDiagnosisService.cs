/*
 * Runs each plot-data diagnosis's stored procedure for the plots in the filter, turns the returned
 * targets into field notifications on a result, and reports how long the procedures took.
 * PlotDataPACDiagnosis calls GetErrors. GetErrors keeps only PlotData diagnoses, times each run
 * (CreateCommandParameters adds "@PlotIds"), and sends one metric at the end through
 * AddProcedureTraces. AddWarningInBR lets AddDescriptionWarning and AddPacCropWarning flag the
 * plot fields named in each diagnosis's ';'-separated WarningEntityProperty, then adds one notice
 * for each tab that got a flag. GetErrorKind and GetErrorMessage supply the shared kind and text
 * from the diagnosis level.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Diagnosis.PAC
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    public class PlotDataPACDiagnosisService : DiagnosisManagerServiceBase
    {
        /// <summary>
        /// Problems from the procedure runs and the field warnings end up in the same returned
        /// result.
        /// </summary>
        public BusinessResult PlotDataPACDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> listOfErrors = GetErrors(diagnosisKind, diagnosisFilter, businessResult);
            foreach (Tuple<Diagnosis, List<DiagnosisErrorTarget>> item in listOfErrors)
            {
                AddWarningInBR(item.Item1, item.Item2, businessResult);
            }
            return businessResult;
        }

        public List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> GetErrors(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter, BusinessResult br)
        {
            // start spans the whole loop, and this total is what the metric reports. Each entry in
            // procedureTimes is one procedure's own duration.
            DateTime start = DateTime.Now;
            Dictionary<Diagnosis, int> procedureTimes = new Dictionary<Diagnosis, int>();
            ICollection<Diagnosis> diagnoses = GetDiagnoses(diagnosisKind).Value;
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> listOfErrors = new List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>>();
            foreach (Diagnosis diagnosis in diagnoses.Where((Diagnosis diag) => diag.DiagnosisKind == DiagnosisKind.PlotData))
            {
                DateTime procedureStart = DateTime.Now;
                BusinessResult businessResult = new BusinessResult();
                // Each run gets a fresh result that is merged into br, so problems reported by a
                // procedure stay in the output even when it returns no targets.
                List<DiagnosisErrorTarget> errorItems = ExecuteStoredProcedure(diagnosis, diagnosisFilter, StoredProcFieldNames, null, businessResult);
                if (errorItems.Count != 0)
                {
                    listOfErrors.Add(Tuple.Create(diagnosis, errorItems));
                }
                br.Merge(businessResult);
                // The cast drops fractions, so 12.9 ms is stored as 12. Dictionary.Add throws on a
                // key already present, so the same diagnosis appearing twice in the filtered set
                // raises an exception here.
                procedureTimes.Add(diagnosis, (int)(DateTime.Now - procedureStart).TotalMilliseconds);
            }
            // Runs after the loop, so the metric is sent once for all diagnoses and not once per
            // procedure.
            AddProcedureTraces(diagnosisKind, procedureTimes, diagnosisFilter, start);
            return listOfErrors;
        }

        private static readonly string[] StoredProcFieldNames = new string[1] { "Id" };

        /// <summary>
        /// Sends one "Diag_Plot_PAC_Procedure" metric whose value is the total milliseconds elapsed
        /// since start. Its properties give the kind, its categories, the plot count and each
        /// procedure time. Nothing is sent when no diagnosis ran or when the filter has no plot
        /// ids; a null filter or null PlotIds also skips it through the null-conditional checks.
        /// </summary>
        private static void AddProcedureTraces(DiagnosisKind diagnosisKind, Dictionary<Diagnosis, int> diagnosisTimes, DiagnosisFilter diagnosisFilter, DateTime start)
        {
            // On envoie les traces que si on traite au moins une parcelle.
            if (diagnosisTimes is { Count: > 0 } && diagnosisFilter?.PlotIds?.Count > 0)
            {
                TraceMetricParameters traceMetricParameters = new TraceMetricParameters();
                List<DiagnosisCategory> catégories = EnumHelperPV.MasterLongEnumValuesOf<DiagnosisCategory, DiagnosisKind>(diagnosisKind).ToList();
                traceMetricParameters.SetProperty("Alertes", diagnosisKind.ToString());
                // The categories returned for this kind are joined with commas.
                traceMetricParameters.SetProperty("Types_Alertes", string.Join<DiagnosisCategory>(",", catégories.ToArray()));
                traceMetricParameters.SetProperty("Nombre_Parcelles", $"{diagnosisFilter.PlotIds.Count}");
                // Writes one line per procedure as code:milliseconds. For example, codes A1 and B2
                // taking 120 and 45 ms give "A1:120" and "B2:45", separated by CRLF.
                traceMetricParameters.SetProperty("Temps_Procedures", string.Join("\r\n", diagnosisTimes.Select(item => item.Key.Code + ":" + item.Value)));
                Lanlavik.Diagnostics.Trace.TrackMetric("Diag_Plot_PAC_Procedure", (DateTime.Now - start).TotalMilliseconds, traceMetricParameters);
            }
        }

        protected override void CreateCommandParameters(DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
        }

        /// <summary>
        /// For every target of a diagnosis, this builds a plot keyed by the target's first id,
        /// flags its fields and then adds the tab notices for the tabs that were touched.
        /// </summary>
        private static void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            foreach (var errorItem in errorItems)
            {
                // Besides Id, the nested objects are filled in so the warning lambdas in
                // AddDescriptionWarning and AddPacCropWarning have non-null parts to reach
                // through.
                Plot plot = new Plot()
                {
                    Id = errorItem.Ids[0],
                    PlotSurfaces = new PlotSurfaces(),
                    PlotDescription = new PlotDescription(),
                    PlotPAC = new PlotPAC()
                };
                bool descriptionWarning = AddDescriptionWarning(plot, diagnosis, businessResult);
                bool pacCropWarning = AddPacCropWarning(plot, diagnosis, businessResult);
                // Tab notices gather in a separate collection that is merged once at the end. A
                // plot flagged on both tabs by one diagnosis therefore gets both notices.
                BusinessViolationCollection businessViolations = new();
                if (descriptionWarning)
                {
                    // The tab notice is passed as the resource key string itself, not resolved as
                    // GetErrorMessage does.
                    businessViolations.Add(GetErrorKind(diagnosis), BusinessViolationLevel.Notification, "Engine.Diagnosis.Pac.Message.TabDescriptionDiagnosisWarning");
                }

                if (pacCropWarning)
                {
                    businessViolations.Add(GetErrorKind(diagnosis), BusinessViolationLevel.Notification, "Engine.Diagnosis.Pac.Message.TabPACDiagnosisWarning");
                }

                businessResult.EntitiesRef[plot].Violations.Merge(businessViolations);
            }
        }

        /// <summary>
        /// Any level other than FatalAlert or InformativeAlert yields kind 0.
        /// </summary>
        private static int GetErrorKind(Diagnosis diagnosis)
        {
            if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.FatalAlert)
            {
                return BusinessErrorKindsPV.PACDiagnosis.PlotDataError;
            }
            else if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.InformativeAlert)
            {
                return BusinessErrorKindsPV.PACDiagnosis.PlotDataWarning;
            }

            return 0;
        }

        /// <summary>
        /// Returns the resolved prefix for the level followed by the diagnosis message, or an empty
        /// string for any other level.
        /// </summary>
        private static string GetErrorMessage(Diagnosis diagnosis)
        {
            if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.FatalAlert)
            {
                return ApplicationResources.Instance.GetString("Engine.Diagnosis.Pac.Message.FatalAlert") + diagnosis.Message;
            }
            else if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.InformativeAlert)
            {
                return ApplicationResources.Instance.GetString("Engine.Diagnosis.Pac.Message.InformativeAlert") + diagnosis.Message;
            }


            return string.Empty;
        }

        private static bool AddDescriptionWarning(Plot plot, Diagnosis diag, BusinessResult br)
        {
            // Names are split on ';' and matched exactly. For example,
            // "Field.PlotSurfaces.PlanSurface;Field.PlotPAC.PACNumber" flags PlanSurface here and
            // PACNumber in AddPacCropWarning, and AddWarningInBR then adds both tab notices.
            HashSet<string> warningEntityProperties = new HashSet<string>(diag.WarningEntityProperty.Split(';'));
            bool added = false;
            if (warningEntityProperties.Contains("Field.PlotSurfaces.PlanSurface"))
            {
                br.AddWarning(() => plot.PlotSurfaces.PlanSurface, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotDescription.IsletId"))
            {
                br.AddWarning(() => plot.PlotDescription.IsletId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            return added;
        }
        private static bool AddPacCropWarning(Plot plot, Diagnosis diag, BusinessResult br)
        {
            // This gets the same set of names as AddDescriptionWarning, so one diagnosis can flag
            // fields on both tabs.
            HashSet<string> warningEntityProperties = new HashSet<string>(diag.WarningEntityProperty.Split(';'));
            bool added = false;
            if (warningEntityProperties.Contains("Field.PlotPAC.PACSpecificationId"))
            {
                br.AddWarning(() => plot.PlotPAC.PACSpecificationId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.PACAssociatedPlotSpecificationId"))
            {
                br.AddWarning(() => plot.PlotPAC.PACAssociatedPlotSpecificationId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            // ThreeCropsInterplanting enters both this block and the next one: it flags crops 1
            // and 2 here and crop 3 below. TwoCropsInterplanting flags only crops 1 and 2.
            if (warningEntityProperties.Contains("TwoCropsInterplanting") || warningEntityProperties.Contains("ThreeCropsInterplanting"))
            {
                int errorKind = GetErrorKind(diag);
                string errorMessage = GetErrorMessage(diag);
                br.AddWarning(() => plot.PlotPAC.InterplantingPACCrop1Id, errorKind, errorMessage);
                br.AddWarning(() => plot.PlotPAC.InterplantingPACCrop2Id, errorKind, errorMessage);
                added = true;
            }

            if (warningEntityProperties.Contains("ThreeCropsInterplanting"))
            {
                br.AddWarning(() => plot.PlotPAC.InterplantingPACCrop3Id, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.PACCropId"))
            {
                br.AddWarning(() => plot.PlotPAC.PACCropId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            // MAEC flags all three MAEC fields with the same kind and message, which are computed
            // once for the block.
            if (warningEntityProperties.Contains("MAEC"))
            {
                int errorKind = GetErrorKind(diag);
                string errorMessage = GetErrorMessage(diag);
                br.AddWarning(() => plot.PlotPAC.MAEC1, errorKind, errorMessage);
                br.AddWarning(() => plot.PlotPAC.MAEC2, errorKind, errorMessage);
                br.AddWarning(() => plot.PlotPAC.MAEC3, errorKind, errorMessage);
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.PACNumber"))
            {
                br.AddWarning(() => plot.PlotPAC.PACNumber, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.HempCultivationDestinationId"))
            {
                br.AddWarning(() => plot.PlotPAC.HempCultivationDestinationId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.OrchardPlantingDateId"))
            {
                br.AddWarning(() => plot.PlotPAC.OrchardPlantingDateId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.InterplantingCoverId"))
            {
                br.AddWarning(() => plot.PlotPAC.InterplantingCoverId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            if (warningEntityProperties.Contains("Field.PlotPAC.PloughingPeriodId"))
            {
                br.AddWarning(() => plot.PlotPAC.PloughingPeriodId, GetErrorKind(diag), GetErrorMessage(diag));
                added = true;
            }

            // Returns true when any name matched. A name matched by neither method adds no field
            // warning and no tab notice.
            return added;
        }
    }
}
