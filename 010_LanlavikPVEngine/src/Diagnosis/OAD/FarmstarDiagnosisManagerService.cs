/*
 * Runs the Farmstar fertilizing and OAD diagnoses and maps the ids each one returns onto fertiplot
 * entities in a business result. The public FertiPlotsDiagnosis reduces the requested kind to the
 * two Farmstar flags and loads the matching definitions. The internal overload runs each
 * definition's stored procedure, reading one or three id columns depending on its code.
 * AddWarningInBR builds a skeleton fertiplot from each row and attaches property warnings, chosen
 * from the configured property path or from the diagnosis code. It also attaches tab-level
 * violations, found by looking the numeric part of the code up in a fixed table built by the
 * constructor.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.Fertilizing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    public class FarmstarDiagnosisManagerService : OADPhytoDiagnosisManagerService
    {
        /// <summary>
        /// Column list for most diagnoses: only the fertiplot id.
        /// </summary>
        private static readonly string[] _storedProcFieldNames1 = { "Id" };
        /// <summary>
        /// Column list for the codes in _diagWithThreeParam; the second and third values are used
        /// as action id and previous-input fertilizer id.
        /// </summary>
        private static readonly string[] _storedProcFieldNames3 = { "Id", "ActionId", "PreviousInputFertilizerId" };

        /// <summary>
        /// Maps a tab message key suffix to the numeric diagnosis codes whose warnings point the
        /// user to that tab.
        /// </summary>
        private readonly Dictionary<string, List<int>> tabMessageDictionary = new Dictionary<string, List<int>>();
        /// <summary>
        /// Codes whose procedures return the three columns of _storedProcFieldNames3.
        /// </summary>
        private readonly HashSet<string> _diagWithThreeParam = new HashSet<string>() { "P21", "P22", "P25", "P51", "P55", "P56", "P57", "P58", "P59", "P60", "P41" };

        public FarmstarDiagnosisManagerService()
            : base()
        {
            // Past intake 
            tabMessageDictionary.Add("TabHistoryDiagnosisWarning", new List<int>() { 11, 12, 13, 26, 27, 28, 29, 30, 31, 38, 45, 46, 50 });

            // Crop
            tabMessageDictionary.Add("TabCropDiagnosisWarning", new List<int>() { 2, 40, 5, 10, 23, 24, 67, 68, 69 });

            // OAD
            tabMessageDictionary.Add("TabOADDiagnosisWarning", new List<int>() { 1, 3, 4, 6, 7, 9, 33, 34 });

            // Description
            tabMessageDictionary.Add("TabDescriptionDiagnosisWarning", new List<int>() { 8, 37, 47, 48 });

            // Analysis
            tabMessageDictionary.Add("TabAnalysisDiagnosisWarning", new List<int>() { 16 });

            // Previous intake
            tabMessageDictionary.Add("TabPreviousIntakeDiagnosisWarning", new List<int>() { 15, 49, 21, 22, 25, 51, 55, 56, 57, 58, 59, 60 });

            // Residues
            tabMessageDictionary.Add("TabResidueDiagnosisWarning", new List<int>() { 39, 52, 53 });

            // Actions
            tabMessageDictionary.Add("TabActionsDiagnosisWarning", new List<int>() { 41 });
        }

        /// <summary>
        /// Launch the diagnosis execution on fertiplots.
        /// </summary>
        /// <param name="diagnosisKind">Kind of diagnosis.</param>
        /// <param name="diagnosisFilter">The diagnosis filter.</param>
        public BusinessResult FertiPlotsDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            // Only these two flags are carried over; any other flag in diagnosisKind is dropped.
            DiagnosisKind kind = DiagnosisKind.None;
            if (diagnosisKind.HasFlag(DiagnosisKind.FarmstarFertiDiagnosis))
            {
                kind |= DiagnosisKind.FarmstarFertiDiagnosis;
            }

            if (diagnosisKind.HasFlag(DiagnosisKind.OADFarmstar))
            {
                kind |= DiagnosisKind.OADFarmstar;
            }
            // Neither Farmstar flag requested: an empty result is returned without loading
            // definitions.
            if (kind == DiagnosisKind.None)
            {
                return businessResult;
            }

            List<Diagnosis> diagnoses = GetDiagnoses(kind).Value;

            return this.FertiPlotsDiagnosis(diagnoses, diagnosisFilter);
        }

        /// <summary>
        /// Launch the diagnosis execution on fertiplots.
        /// </summary>
        /// <param name="diagnoses">list of diagnosis</param>
        /// <param name="diagnosisFilter">The diagnosis filter.</param>
        internal BusinessResult FertiPlotsDiagnosis(List<Diagnosis> diagnoses, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            foreach (Diagnosis diagnosis in diagnoses)
            {
                // Example: "P41" is in the set, so its rows are read as id, action id and
                // fertilizer id; "P16" is read as the id only.
                string[] storedProcFieldNames = _diagWithThreeParam.Contains(diagnosis.Code) ? _storedProcFieldNames3 : _storedProcFieldNames1;
                // execute the stored procedures of each diagnosis
                BusinessResult localBr = new BusinessResult();
                List<DiagnosisErrorTarget> errorItems =
                    ExecuteStoredProcedure(diagnosis, diagnosisFilter, storedProcFieldNames, null, localBr);

                // Each procedure writes to its own result, which is merged before its rows are
                // turned into warnings.
                businessResult.Merge(localBr);

                AddWarningInBR(diagnosis, errorItems, diagnosisFilter, businessResult);
            }
            return businessResult;
        }

        #region method

        /// <summary>
        /// Sets DataAccessCommand parameters. Adds the PlotIds parameter in the case of diagnoses concerned.
        /// </summary>
        /// <param name="command">The stored procedure command</param>
        /// <param name="diagnosis">The diagnosis.</param>
        /// <param name="diagnosisFilter">The diagnosis filter.</param>
        protected override void CreateCommandParameters(DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);
            // Compared by exact value, not by flag, so a definition whose kind combines several
            // flags does not get @PlotIds.
            if ((int)diagnosis.DiagnosisKind == (int)DiagnosisKind.FarmstarFertiDiagnosis || ((int)diagnosis.DiagnosisKind == (int)DiagnosisKind.OADFarmstar))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
            }
        }

        /// <summary>
        /// Adds the warning in BR, thanks to the identifiers returned by the sp.
        /// </summary>
        /// <param name="diagnosis">The diagnosis.</param>
        /// <param name="errorItems">The identifiers coming from the sp.</param>
        /// <param name="diagnosisFilter">The diagnosis filter.</param>
        /// <param name="businessResult">The business result.</param>
        private void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, DiagnosisFilter diagnosisFilter, BusinessResult businessResult)
        {
            foreach (DiagnosisErrorTarget diagErrorTarget in errorItems)
            {
                int errorKind = BusinessErrorKindsPV.FarmstarDiagnosis.FertiPlotDataError;
                // True only for a FertiDiagnosisFilter with FarmstarDiagnosisOnly set; it selects
                // the OAD or the Fertilizing resource keys.
                bool isFarmstarDiagnosis = diagnosisFilter is FertiDiagnosisFilter && (diagnosisFilter as FertiDiagnosisFilter).FarmstarDiagnosisOnly;
                string message = diagnosis.Message;
                // The fertiplot is only a key carrying ids; the first column is its id.
                FertiPlot fertiPlot = new FertiPlot { Id = diagErrorTarget.Ids[0] };
                // Optional ids fill the first action and the first previous-input fertilizer,
                // which the code-specific warnings below point at.
                if (diagErrorTarget.Ids.Length >= 2)
                {
                    fertiPlot.Actions = new ActionCollection { new Lanlavik.PV.Common.Action.Action { Id = diagErrorTarget.Ids[1] } };
                    if (diagErrorTarget.Ids.Length >= 3)
                    {
                        fertiPlot.PreviousInputDescription = new PreviousInputDescription { PreviousInputFertilizers = new PreviousInputFertilizerCollection { new PreviousInputFertilizer { PreviousInputFertilizerId = diagErrorTarget.Ids[2] } } };
                    }
                }

                if (diagnosis.WarningEntityProperty != null)
                {
                    // Example: "FertiPlotDescription.X" splits into two parts and is handled here;
                    // "PreviousInputDescription.view.PreviousInputFertilizers" splits into three
                    // and is skipped here, then handled in AddWarningInBrByDiagnosisCode.
                    string[] entityProperties = diagnosis.WarningEntityProperty.Split('.');

                    // there are cases when WarningEntityProperty cannot be found as a property of the business result entity, so we don't want to add the error to the business
                    if (entityProperties.Count() == 2)
                    {
                        object entityToAddError = null;

                        switch (entityProperties[0])
                        {
                            case "FertiPlotDescription":
                                // A new empty child replaces any child set earlier on this
                                // skeleton, and becomes the reference the warning is attached to.
                                fertiPlot.FertiPlotDescription = new FertiPlotDescription();
                                entityToAddError = fertiPlot.FertiPlotDescription;
                                break;
                            case "OADDescription":
                                fertiPlot.OADDescription = new OADDescription();
                                entityToAddError = fertiPlot.OADDescription;
                                break;
                            case "PreviousInputDescription":
                                fertiPlot.PreviousInputDescription = new PreviousInputDescription();
                                entityToAddError = fertiPlot.PreviousInputDescription;
                                break;
                        }

                        // this method uses empty objects created for each error thrown by sp to make exploring bus for alerts easier
                        // we then just change the property we need, and add the error
                        businessResult.EntitiesRef[fertiPlot].PropertiesRef[entityProperties[0]].EntityChildRef[entityToAddError].PropertiesRef[entityProperties[1]].Violations.Add(errorKind, BusinessViolationLevel.Warning, message);
                    }
                }

                // Code- and path-specific property warnings are added after the generic path
                // handling, and may replace its child objects.
                AddWarningInBrByDiagnosisCode(diagnosis, businessResult, errorKind, message, fertiPlot);

                BusinessViolationCollection violations = GetBusinessViolationOnFertiPlot(diagnosis, errorKind, message, isFarmstarDiagnosis);

                // Tab violations and the P17, P19 or P32 message are merged onto the fertiplot
                // entity itself.
                businessResult.EntitiesRef[fertiPlot].Violations.Merge(violations);
            }
        }

        /// <summary>
        /// Get Alerts given error Code and pass it to the BusinessViolationCollection
        /// </summary>
        /// <param name="diagnosis">The diagnosis.</param>
        /// <param name="errorKind">The error kind.</param>
        /// <param name="message">The message.</param>
        /// <param name="isFarmstarDiagnosis">Y if it is a farmstar Diagnosis</param>
        /// <returns>BusinessViolationCollection</returns>
        private BusinessViolationCollection GetBusinessViolationOnFertiPlot(Diagnosis diagnosis, int errorKind, string message, bool isFarmstarDiagnosis)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            int diagnosisCode;
            // The first character is dropped and the rest parsed as an integer: "P21" becomes 21.
            // A code whose remainder is not numeric makes Int32.Parse throw.
            diagnosisCode = Int32.Parse(diagnosis.Code.Remove(0, 1), CultureInfo.InvariantCulture);
            foreach (var kvp in tabMessageDictionary)
            {
                // Example: code 21 is in the "TabPreviousIntakeDiagnosisWarning" list, so the key
                // "Engine.Diagnosis.OAD.Message.TabPreviousIntakeDiagnosisWarning" is added for a
                // Farmstar-only filter.
                if (kvp.Value.Contains(diagnosisCode))
                {
                    if (isFarmstarDiagnosis)
                    {
                        violations.Add(errorKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message." + kvp.Key);
                    }
                    else
                    {
                        violations.Add(errorKind, BusinessViolationLevel.Warning, "Engine.Diagnosis.Fertilizing.Message." + kvp.Key);
                    }
                }
            }

            // These three codes are in no tab list; instead the diagnosis message itself, with a
            // resource prefix, becomes the plot-level violation.
            if (diagnosis.Code == "P17" || diagnosis.Code == "P19" || diagnosis.Code == "P32")
            {
                if (isFarmstarDiagnosis)
                {
                    // The parameter is reassigned locally, so the caller's message, already used
                    // for property warnings, keeps no prefix.
                    message = Lanlavik.ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.FarmstarWarning") + message;
                }
                else
                {
                    message = Lanlavik.ApplicationResources.Instance.GetString("Engine.Diagnosis.Fertilizing.Message.FertilizingWarning") + message;
                }

                violations.Add(errorKind, BusinessViolationLevel.Warning, message);
            }
            return violations;

        }

        private static void AddWarningInBrByDiagnosisCode(Diagnosis diagnosis, BusinessResult businessResult, int errorKind, string message, FertiPlot fertiPlot)
        {
            // A new OADDescription replaces any built from the property path, and both variety
            // properties get the same warning.
            if (diagnosis.Code == "P33" || diagnosis.Code == "P34" )
            {
                fertiPlot.OADDescription = new OADDescription();
                businessResult.AddWarning(() => fertiPlot.OADDescription.OADFarmstarVariety, errorKind, message);
                businessResult.AddWarning(() => fertiPlot.OADDescription.OADVarietyOutletId, errorKind, message);
            }
            else if (diagnosis.Code == "P53")
            {
                // The description may already exist from the path handling above; it is kept, and
                // a one-item analysis collection is attached so the warning can name NO3 at index
                // 0.
                if (fertiPlot.FertiPlotDescription == null)
                    fertiPlot.FertiPlotDescription = new FertiPlotDescription();

                fertiPlot.FertiPlotDescription.ResiduAnalysisDatas = new ResiduAnalysisDataCollection();
                fertiPlot.FertiPlotDescription.ResiduAnalysisDatas.Add(new ResiduAnalysisData());
                businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.ResiduAnalysisDatas[0].NO3, errorKind, message);
            }

            // Points at the first fertilizer, which exists on the skeleton only when the row
            // carried a third id.
            if (diagnosis.WarningEntityProperty == "PreviousInputDescription.view.PreviousInputFertilizers")
            {
                businessResult.AddWarning(() => fertiPlot.PreviousInputDescription.PreviousInputFertilizers[0], errorKind, message);
                // The return skips the action check below, since a diagnosis has only one path.
                return;
            }

            if (diagnosis.WarningEntityProperty == "ActionPlot.view.WorkedSurface")
            {
                // Points at the first action, built from the second id of the row.
                businessResult.AddWarning(() => fertiPlot.Actions[0], errorKind, message);
            }
        }

        #endregion

    }

}
