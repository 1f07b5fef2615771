/*
 * Runs each islet-data diagnosis's stored procedure for the islets in the filter, and turns every
 * target it returns into notification violations on one result. IsletDataPACDiagnosis calls
 * GetErrors. GetErrors keeps only diagnoses of kind IsletData and runs each one with the
 * "@IsletIds" table parameter that CreateCommandParameters adds. It collects the diagnoses that
 * returned targets. AddWarningInBR then marks the islet property named by each diagnosis and may
 * add a tab-level notice. Problems reported by the procedure runs are merged into the same result
 * that receives the warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Engine.Diagnosis.PAC
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    public class IsletDataPACDiagnosisService : DiagnosisManagerServiceBase
    {

        /// <summary>
        /// The returned result holds what the procedure runs reported and the violations built from
        /// their targets. The violations are added in the order GetErrors found the diagnoses.
        /// </summary>
        public BusinessResult IsletDataPACDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> listOfErrors = GetErrors(diagnosisKind, diagnosisFilter, businessResult);

            foreach (Tuple<Diagnosis, List<DiagnosisErrorTarget>> item in listOfErrors)
            {
                AddWarningInBR(item.Item1, item.Item2, businessResult);
            }
            return businessResult;
        }

        /// <summary>
        /// Each diagnosis runs into its own BusinessResult, which is merged into br whether or not
        /// targets came back. A diagnosis with zero targets is left out of the returned list. Any
        /// diagnosis from GetDiagnoses whose kind is not IsletData is skipped by the filter,
        /// whatever diagnosisKind was passed.
        /// </summary>
        public List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> GetErrors(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter, BusinessResult br)
        {
            ICollection<Diagnosis> diagnoses = GetDiagnoses(diagnosisKind).Value;
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> listOfErrors = new List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>>();
            foreach (Diagnosis diagnosis in diagnoses.Where((Diagnosis diag) => diag.DiagnosisKind == DiagnosisKind.IsletData))
            {
                BusinessResult businessResult = new BusinessResult();
                List<DiagnosisErrorTarget> errorItems = ExecuteStoredProcedure(diagnosis, diagnosisFilter, StoredProcFieldNames, null, businessResult);
                if (errorItems.Count != 0)
                {
                    listOfErrors.Add(Tuple.Create(diagnosis, errorItems));
                }
                br.Merge(businessResult);
            }
            return listOfErrors;
        }
        protected override void CreateCommandParameters(Data.SqlClient.DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IsletIds", diagnosisFilter.IsletIds));
        }

        /// <summary>
        /// AddWarningInBR reads only Ids[0] of each target, and this list names a single field.
        /// </summary>
        private static readonly string[] StoredProcFieldNames = new string[1] { "Id" };

        private static void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            foreach (var errorItem in errorItems)
            {
                // A level other than FatalAlert or InformativeAlert leaves kind at 0 and the
                // message empty.
                int kind = 0;
                string message = "";

                bool descriptionWarning = false;
                bool pacCropWarning = false;
                if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.FatalAlert)
                {
                    kind = BusinessErrorKindsPV.PACDiagnosis.IsletDataError;
                    // The prefix is resolved from resources and the diagnosis's own message is
                    // appended to it.
                    message = ApplicationResources.Instance.GetString("Engine.Diagnosis.Pac.Message.FatalAlert") + diagnosis.Message;
                }
                else if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.InformativeAlert)
                {
                    kind = BusinessErrorKindsPV.PACDiagnosis.IsletDataWarning;
                    message = ApplicationResources.Instance.GetString("Engine.Diagnosis.Pac.Message.InformativeAlert") + diagnosis.Message;
                }

                // Only Id is set on this islet, and it serves as the entity key under which the
                // violations below are recorded.
                Islet islet = new Islet()
                {
                    Id = errorItem.Ids[0],
                };

                // WarningEntityProperty is compared as a whole string, so at most one of the five
                // property blocks matches for a diagnosis. For example, "Islet.Surface" marks
                // Surface and sets descriptionWarning, while "Islet.PACReferenceIsletNumber" sets
                // pacCropWarning.
                if (diagnosis.WarningEntityProperty == "Islet.PlanSurface")
                {
                    businessResult.EntitiesRef[islet].PropertiesRef["PlanSurface"].Violations.Add(
                        kind, BusinessViolationLevel.Notification, message);
                    descriptionWarning = true;
                }

                if (diagnosis.WarningEntityProperty == "Islet.Surface")
                {
                    businessResult.EntitiesRef[islet].PropertiesRef["Surface"].Violations.Add(
                        kind, BusinessViolationLevel.Notification, message);
                    descriptionWarning = true;
                }
                if (diagnosis.WarningEntityProperty == "Islet.PACMotivationJustification")
                {
                    businessResult.EntitiesRef[islet].PropertiesRef["PACMotivationJustification"].Violations.Add(
                                 kind, BusinessViolationLevel.Notification, message);
                    pacCropWarning = true;
                }

                if (diagnosis.WarningEntityProperty == "Islet.IsModifiedToExportOnTelepac")
                {
                    businessResult.EntitiesRef[islet].PropertiesRef["IsModifiedToExportOnTelepac"].Violations.Add(
                                 kind, BusinessViolationLevel.Notification, message);
                    pacCropWarning = true;
                }
                if (diagnosis.WarningEntityProperty == "Islet.PACReferenceIsletNumber")
                {
                    businessResult.EntitiesRef[islet].PropertiesRef["PACReferenceIsletNumber"].Violations.Add(
                                 kind, BusinessViolationLevel.Notification, message);
                    pacCropWarning = true;
                }

                // The tab notice is added only while the islet has no entity-level violation. The
                // result is shared across targets and diagnoses, so once an earlier pass has put a
                // notice on the same islet, later ones add none.
                if (businessResult.EntitiesRef[islet].Violations.IsNullOrEmpty())
                {
                    if (descriptionWarning)
                    {
                        // The tab notice is passed as the resource key string itself, not resolved
                        // through ApplicationResources as the messages above are.
                        businessResult.EntitiesRef[islet].Violations.Add(kind, BusinessViolationLevel.Notification, "Engine.Diagnosis.Pac.Message.IsletTabDescriptionDiagnosisWarning");
                    }
                }

                // This is read again because the block above may have just added a notice. Only
                // one property matches, so both flags are never true together; this check
                // therefore matters for notices left by earlier targets or diagnoses.
                if (businessResult.EntitiesRef[islet].Violations.IsNullOrEmpty())
                {
                    if (pacCropWarning)
                    {
                        businessResult.EntitiesRef[islet].Violations.Add(kind, BusinessViolationLevel.Notification, "Engine.Diagnosis.Pac.Message.IsletTabPACDiagnosisWarning");
                    }
                }
            }
        }

    }

}
