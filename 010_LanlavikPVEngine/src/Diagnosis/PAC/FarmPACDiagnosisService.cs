/*
 * Runs the stored procedure of every farm PAC diagnosis and merges each run's outcome into one
 * BusinessResult, which is returned to the caller.
 */
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Diagnosis.PAC
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    internal class FarmPACDiagnosisService : DiagnosisManagerServiceBase
    {
        /// <summary>
        /// The single field name passed to ExecuteStoredProcedure for every diagnosis.
        /// </summary>
        private static readonly string[] _storedProcFieldNames = new string[] { "Id" };

        public BusinessResult FarmPACDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult result = new BusinessResult();
            foreach (Diagnosis diagnosis in GetDiagnoses(diagnosisKind, null).Value.Where(diag => diag.DiagnosisKind == DiagnosisKind.FarmPAC))
            {
                // Each diagnosis gets a fresh result, so each run's messages stay apart until
                // merged. The loop goes on after a failing run.
                BusinessResult brCurrentDiagnosis = new BusinessResult();
                ExecuteStoredProcedure(diagnosis, diagnosisFilter, _storedProcFieldNames, null, brCurrentDiagnosis);
                result.Merge(brCurrentDiagnosis);
            }

            return result;
        }
    }
}
