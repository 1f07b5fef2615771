/*
 * Runs the Previlis plot diagnoses and turns each plot returned by a procedure into warnings
 * attached to that plot in the result. PrevilisDiagnosis loads the Previlis definitions, narrows a
 * farm-only filter to plots that have Previlis, and runs each definition through the base
 * ExecuteStoredProcedure. The CreateCommandParameters override adds the plot ids to every command.
 * AddWarningInBR then sorts each flagged plot by the definition's target property or info level. A
 * per-instance set of diagnosis codes keeps farm-level violations from being added to the
 * top-level list more than once.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Entities;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Class to manage methods to manage previlis diagnosis
    /// </summary>
    public class PrevilisDiagnosisManagerService : OADPhytoDiagnosisManagerService
    {
        /// <summary>
        /// Previlis diagnosis
        /// </summary>
        /// <param name="diagnosisKind">DiagnosisKind</param>
        /// <param name="diagnosisFilter">Diagnosis filter</param>
        /// <param name="businessResult">The business result</param>
        public void PrevilisDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter, BusinessResult businessResult)
        {
            // Definitions are always loaded for PrevilisPlot, whatever other flags the requested
            // kind carries.
            var diagnosesResult = GetDiagnoses(DiagnosisKind.PrevilisPlot);
            List<Diagnosis> diagnoses = diagnosesResult.Value;

            // The plot list is derived only when farms are given and no plots are; an explicit
            // plot list is left untouched.
            if (!(diagnosisFilter.FarmIds.IsNullOrEmpty()) && diagnosisFilter.PlotIds.IsNullOrEmpty())
            {
                GetPlotIdsWithOAD(diagnosisFilter, OADPhytoKind.Previlis, businessResult);
            }

            // The PlotDiagnosis dispatcher calls this only with the flag set, but a direct caller
            // without it gets only the plot lookup above.
            if (diagnosisKind.HasFlag(DiagnosisKind.PrevilisPlot))
            {
                foreach (Diagnosis diagnosis in diagnoses)
                {
                    BusinessResult returnResult = new BusinessResult();
                    // The single row field "Id" makes the first id of each error item the plot id.
                    List<DiagnosisErrorTarget> errorItems = ExecuteStoredProcedure(diagnosis, diagnosisFilter, _storedProcFieldNames, null, returnResult);
                    businessResult.Merge(returnResult);
                    AddWarningInBR(diagnosis, errorItems, businessResult);
                }
            }
        }

        protected override void CreateCommandParameters(Data.SqlClient.DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);

            // Added after the base parameters, so every Previlis procedure also receives the
            // filter's plots as a Guid table parameter.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
        }

        private void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            foreach (DiagnosisErrorTarget errorItem in errorItems)
            {
                Guid plotId = errorItem.Ids[0];
                // A stub plot with only its id and empty crop and description parts lets the
                // property lambdas below point at the right field without loading the plot.
                Plot plot = new Plot { Id = plotId };
                plot.PlotCrop = new PlotCrop();
                plot.PlotDescription = new PlotDescription();

                int errorType;
                BusinessViolationCollection warningCollection = new BusinessViolationCollection();
                // The property warnings carry the resource prefix plus the diagnosis message,
                // while the farm and other violations below use the plain message.
                string message = ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.FatalAlert") + diagnosis.Message;
                // Only these five property paths count as plot data errors; any other value,
                // including null, falls to the info-level branch.
                if (string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.CropId") ||
                    string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.VarietyId") ||
                    string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.SowingDate") ||
                    string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotDescription.SoilKindId") ||
                    string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotDescription.PreviousPlotId"))
                {
                    errorType = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
                    switch (diagnosis.WarningEntityProperty)
                    {
                        case "Plot.PlotCrop.CropId":
                            businessResult.AddWarning(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                            // Crop, variety and sowing date share the crop tab message; soil kind
                            // and previous plot each use their own tab message.
                            warningCollection.Add(errorType, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropPrevilisDiagnosisWarning");
                            break;
                        case "Plot.PlotCrop.VarietyId":
                            businessResult.AddWarning(() => plot.PlotCrop.VarietyId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                            warningCollection.Add(errorType, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropPrevilisDiagnosisWarning");
                            break;
                        case "Plot.PlotCrop.SowingDate":
                            businessResult.AddWarning(() => plot.PlotCrop.SowingDate, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                            warningCollection.Add(errorType, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropPrevilisDiagnosisWarning");
                            break;
                        case "Plot.PlotDescription.SoilKindId":
                            businessResult.AddWarning(() => plot.PlotDescription.SoilKindId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                            warningCollection.Add(errorType, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabSoilPrevilisDiagnosisWarning");
                            break;
                        case "Plot.PlotDescription.PreviousPlotId":
                            businessResult.AddWarning(() => plot.PlotDescription.PreviousPlotId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                            warningCollection.Add(errorType, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabHistoryPrevilisDiagnosisWarning");
                            break;
                    }
                }
                else
                {
                    // Farm-level diagnoses go to the top-level violations once per code, but every
                    // flagged plot still gets its own entry. For example, three plots flagged by
                    // one farm-level code give one top-level violation and three plot entries.
                    if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.Farm)
                    {
                        if (!_addedViolation.Contains(diagnosis.Code))
                        {
                            businessResult.Violations.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.Warning, diagnosis.Message);
                            _addedViolation.Add(diagnosis.Code);
                        }
                        warningCollection.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.Warning, diagnosis.Message);
                    }
                    else
                    {
                        // Diagnoses that are neither plot-property nor farm-level are recorded
                        // only on the plot, as OtherWarning.
                        warningCollection.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.OtherWarning, BusinessViolationLevel.Warning, diagnosis.Message);
                    }
                }
                // The plot's entity reference in the result receives the collected violations,
                // whichever branch filled them.
                businessResult.EntitiesRef[plot].Violations.Merge(warningCollection);
            }
        }

        /// <summary>
        /// The set lives as long as the instance; PlotDiagnosis creates a new instance per call, so
        /// there the deduplication spans one call.
        /// </summary>
        private readonly HashSet<string> _addedViolation = new HashSet<string>();

        /// <summary>
        /// The one field read from each row, the plot id used by AddWarningInBR.
        /// </summary>
        private readonly static string[] _storedProcFieldNames = new string[]
        {
            "Id"
        };
    }
}
