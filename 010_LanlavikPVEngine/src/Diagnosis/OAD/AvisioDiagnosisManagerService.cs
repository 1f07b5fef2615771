/*
 * Runs the Avisio OAD diagnoses and turns the plot ids each one returns into warnings on a
 * business result. AvisioDiagnosis loads the diagnosis definitions, fills in plot ids from the
 * farm ids when needed, then runs each diagnosis's stored procedure through the base service.
 * CreateCommandParameters adds the plot list and the Avisio kind to each procedure call.
 * AddWarningInBR turns each returned row into a plot entity that carries property warnings, plus
 * tab or farm-level violations.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Diagnosis;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    public class AvisioDiagnosisManagerService : OADPhytoDiagnosisManagerService
    {
        /// <summary>
        /// Column names read from each stored-procedure row; only the first value is used
        /// afterwards, as the plot id.
        /// </summary>
        private static readonly string[] _storedProcFieldNames = { "Id" };
        /// <summary>
        /// Codes of diagnoses already reported as a farm-level violation; it lives as long as the
        /// instance and nothing here clears it, so a code is reported once across repeated calls on
        /// the same instance.
        /// </summary>
        private readonly HashSet<string> _addedViolation = new HashSet<string>();

        public void AvisioDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter, BusinessResult businessResult)
        {
            // The definitions are loaded before the flag check, so this query runs even when
            // OADAvisio is not requested.
            List<Diagnosis> diagnoses = GetDiagnoses(DiagnosisKind.OADAvisio).Value;

            // Plot ids are looked up only when farms are given and no plots are; an explicit plot
            // list is kept unchanged.
            if (!diagnosisFilter.FarmIds.IsNullOrEmpty() && diagnosisFilter.PlotIds.IsNullOrEmpty())
            {
                GetPlotIdsWithOAD(diagnosisFilter, Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind.Avisio, businessResult);
            }

            if (diagnosisKind.HasFlag(DiagnosisKind.OADAvisio))
            {
                foreach (Diagnosis diagnosis in diagnoses)
                {
                    // Each diagnosis gets its own result, which is merged into the caller's before
                    // its rows are turned into warnings.
                    BusinessResult localBr = new BusinessResult();
                    // execute the stored procedures of each diagnosis
                    List<DiagnosisErrorTarget> errorItems =
                    ExecuteStoredProcedure(diagnosis, diagnosisFilter, _storedProcFieldNames, null, localBr);

                    businessResult.Merge(localBr);

                    AddWarningInBR(diagnosis, errorItems, businessResult);

                }
            }
        }

        protected override void CreateCommandParameters(DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);
            // The plot ids of the filter are sent as a table parameter, and the Avisio kind as its
            // integer value.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
            command.SetParam("@OADPhytoKindId", (int)OADPhytoKind.Avisio);
        }

        #region method

        /// <summary>
        /// Adds the warning in BR, thanks to the identifiers returned by the sp.
        /// </summary>
        /// <param name="diagnosis">The diagnosis.</param>
        /// <param name="errorItems">The identifiers coming from the sp.</param>
        /// <param name="businessResult">The business result.</param>
        private void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            foreach (DiagnosisErrorTarget diagErrorTarget in errorItems)
            {
                // The first column of the row is taken as the plot id.
                Guid id = diagErrorTarget.Ids[0];
                Lanlavik.PV.Common.Parcels.Plot.Plot plot = new Lanlavik.PV.Common.Parcels.Plot.Plot { Id = id };
                // Empty child objects are attached so the property lambdas below name a full path,
                // such as plot.PlotCrop.CropId, on an entity keyed by this plot.
                plot.PlotCrop = new PlotCrop();
                plot.PlotDescription = new PlotDescription();
                BusinessViolationCollection violations = new BusinessViolationCollection();
                // The resource prefix is used only by the four property branches; the farm-level
                // branch below uses the bare diagnosis message.
                string message = Lanlavik.ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.FatalAlert") + diagnosis.Message;
                // Exact string match on the configured path; any other value, null included, falls
                // to the farm-level branch.
                if (string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.CropId"))
                {
                    int errorKind = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
                    businessResult.AddWarning(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                    violations.Add(errorKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropAvisioDiagnosisWarning");
                }
                else if (string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotDescription.SoilKindId"))
                {
                    int errorKind = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
                    businessResult.AddWarning(() => plot.PlotDescription.SoilKindId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                    violations.Add(errorKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabDescriptionAvisioDiagnosisWarning");

                }
                else if (string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.ObjectiveYield"))
                {
                    int errorKind = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
                    businessResult.AddWarning(() => plot.PlotCrop.ObjectiveYield, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                    violations.Add(errorKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropAvisioDiagnosisWarning");

                }
                else if (string.Equals(diagnosis.WarningEntityProperty, "Plot.PlotCrop.VarietyId"))
                {
                    int errorKind = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
                    businessResult.AddWarning(() => plot.PlotCrop.VarietyId, BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError, message);
                    violations.Add(errorKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropAvisioDiagnosisWarning");
                }
                else
                {
                    // Example: a code that returns rows for three plots gives one farm-level
                    // violation and three plot-level ones.
                    if (!_addedViolation.Contains(diagnosis.Code))
                    {
                        businessResult.Violations.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.Warning, diagnosis.Message);
                        _addedViolation.Add(diagnosis.Code);
                    }
                    violations.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.Warning, diagnosis.Message);
                }
                // Whichever branch ran, its tab or farm violation ends up on the entity of this
                // row's plot.
                businessResult.EntitiesRef[plot].Violations.Merge(violations);

            }
        }

        #endregion
    }
}
