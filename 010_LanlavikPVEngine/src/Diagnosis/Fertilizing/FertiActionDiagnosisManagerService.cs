/*
 * Runs the fertilizing action diagnoses for one requested kind and gathers every outcome into one
 * BusinessResult. ActionDiagnosis loads the diagnosis definitions, runs those whose kind equals
 * the request through the base ExecuteStoredProcedure, and turns each returned row into an
 * efficiency-coefficient warning. Definitions of kind 268435456 or 536870912 are kept out of that
 * generic pass. When the matching flag is set, they go to two private readers that call the
 * procedure themselves and report per-row restriction reasons. The CreateCommandParameters
 * override adds domain, action and action-status parameters for four kind values, and both private
 * readers call it directly.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Class to manage methods for fertilizing diagnosis module
    /// </summary>
    public class FertiActionDiagnosisManagerService : DiagnosisManagerServiceBase
    {
        /// <summary>
        /// Action diagnosis
        /// </summary>
        /// <param name="diagnosisKind">Diagnosis to execute</param>
        /// <param name="diagnosisFilter">Diagnosis filter to apply</param>
        public BusinessResult ActionDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            // Definitions are fetched through the base static method for the requested kind; the
            // loops below only filter this list and never query definitions again.
            var resultDiag = DiagnosisManagerServiceBase.GetDiagnoses(diagnosisKind);
            List<Diagnosis> diagnoses = resultDiag.Value;

            //Use this condition (!((long)diag.DiagnosisKind == 268435456L) && !((long)diag.DiagnosisKind == 536870912L)) to let action diagnoses to execute who are not having spreading days diagnosis and rank difference diagnosis.
            //This are specific condition, so it is limiting applying this diagnoses at other action types
            foreach (Diagnosis diagnosis in diagnoses.Where(diag => diag.DiagnosisKind == diagnosisKind && !((long)diag.DiagnosisKind == 268435456L) && !((long)diag.DiagnosisKind == 536870912L)))
            {
                // Each diagnosis gets its own result, so the errors of one procedure run are
                // collected apart before being merged into the overall result.
                BusinessResult returnResult = new BusinessResult();
                // The row fields read are "ActionId" and "ChildId"; AddWarningInBR later reads the
                // first two ids of each error item as action and island.
                List<DiagnosisErrorTarget> errorItems = ExecuteStoredProcedure(diagnosis, diagnosisFilter, _storedProcFieldNames, null, returnResult);
                // Merging happens before the warnings are added, so both the execution errors and
                // the warnings end up in the same returned result.
                businessResult.Merge(returnResult);
                AddWarningInBR(diagnosis, errorItems, businessResult);
            }


            //Use this condition if blown off, if spread off or if other input action off(ex :application on humide TH ) 
            //we need to check spreading days diagnostic
            if (diagnosisKind.HasFlag(DiagnosisKind.ActionSchedulingFertSpreadingDaysCheck))
            {
                foreach (Diagnosis diagnosis in diagnoses.Where(diag => (long)diag.DiagnosisKind == 268435456L))
                {
                    // Each reader returns a fresh result that is merged here. For example, a
                    // request of exactly 268435456 with the spreading-days flag set runs nothing
                    // in the generic loop, because of the exclusion, and runs only this branch.
                    businessResult.Merge(ExecuteInputActionSpreadingDaysCheckStoredProcedure(diagnosis, diagnosisFilter, null));
                }
            }

            //Use this condition if diagnosisKind equals ActionSchedulingCatchCropIntakesDateCheck in order to check intakes dates diagnosis
            if (diagnosisKind.HasFlag(DiagnosisKind.ActionSchedulingCatchCropIntakesDateCheck))
            {
                // Same pattern as the spreading-days branch: only definitions whose kind is
                // exactly 536870912 are run, and each result is merged.
                foreach (Diagnosis diagnosis in diagnoses.Where(diag => (long)diag.DiagnosisKind == 536870912L))
                {
                    businessResult.Merge(ExecuteInputActionCatchCropIntakesDateCheckStoredProcedure(diagnosis, diagnosisFilter, null));
                }
            }

            return businessResult;
        }
        /// <summary>
        /// Base parameters are always added first. The three extra parameters are appended only for
        /// kinds 262144, 1048576, 268435456 and 536870912; every other kind gets only the base
        /// parameters.
        /// </summary>
        protected override void CreateCommandParameters(Data.SqlClient.DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);
            if ((long)diagnosis.DiagnosisKind == 262144L || (long)diagnosis.DiagnosisKind == 1048576 || (long)diagnosis.DiagnosisKind == 268435456L || (long)diagnosis.DiagnosisKind == 536870912L)
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // ActionIds is passed as a Guid table parameter; the two private readers replace a
                // null list with an empty one before reaching this call.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", diagnosisFilter.ActionIds));
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", diagnosisFilter.ActionStatusIds));
            }
        }
        /// <summary>
        /// Every error item becomes one EfficiencyCoefficientWarning, whatever the diagnosis; an
        /// empty list adds nothing.
        /// </summary>
        private static void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            foreach (DiagnosisErrorTarget errorItem in errorItems)
            {
                int errorType = BusinessErrorKindsPV.FertiDiagnosis.EfficiencyCoefficientWarning;
                // The first id is taken as the action and the second as the island, so each item
                // must carry at least two ids.
                Guid actionId = errorItem.Ids[0];
                Guid islandId = errorItem.Ids[1];
                FertiDiagnosisBusinessResultGenerator.CreateFertiActionDiagnosisBusinessResult(actionId,islandId, errorType, diagnosis, businessResult);
            }
        }

        /// <summary>
        /// Execute sql stored procedure
        /// </summary>
        /// <param name="diagnosis">Diagnosis to execute</param>
        /// <param name="diagnosisFilter">Diagnosis filter</param>
        /// <param name="connect">The connection to use</param>
        private BusinessResult ExecuteInputActionSpreadingDaysCheckStoredProcedure(Diagnosis diagnosis, DiagnosisFilter diagnosisFilter, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // Null id lists on the caller's filter are replaced with empty lists before the
            // parameters are built. The change stays on the filter object, so later diagnoses and
            // the caller see empty lists instead of null.
            if (diagnosisFilter.FarmIds == null)
            {
                diagnosisFilter.FarmIds = new List<Guid>();
            }
            if (diagnosisFilter.FarmLaborIds == null)
            {
                diagnosisFilter.FarmLaborIds = new List<Guid>();
            }
            if (diagnosisFilter.PlotIds == null)
            {
                diagnosisFilter.PlotIds = new List<Guid>();
            }
            if (diagnosisFilter.IsletIds == null)
            {
                diagnosisFilter.IsletIds = new List<Guid>();
            }
            if (diagnosisFilter.ActionIds == null)
            {
                diagnosisFilter.ActionIds = new List<Guid>();
            }

            // The procedure name joins the definition's namespace and code with an underscore; for
            // example, namespace "Ns" and code "C1" give "Ns_C1".
            string storedProcName = diagnosis.SPNamespace + "_" + diagnosis.Code;
            // The session is given the result to report into, and the callers here always pass a
            // null connection.
            using (DataAccessSession<SqlDataExceptionHandler<Diagnosis>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Diagnosis>>(connect, businessResult))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(storedProcName))
                {
                    cmd.CommandType = Data.SqlClient.DataAccessCommandType.StoredProcedure;
                    // The override above is called explicitly, so this procedure also gets the
                    // domain, action and action-status parameters for its kind value.
                    CreateCommandParameters(cmd, diagnosis, diagnosisFilter);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid actionId = reader.GetGuidValue("ActionId");
                            RestrictionReason restrictionReason = reader.GetValue<RestrictionReason>("RestrictionReason");
                            // Rows whose RestrictionReason is Uninitialized produce nothing; every
                            // other row produces one spreading-days result for its action.
                            if (restrictionReason != RestrictionReason.Uninitialized)
                            {
                                FertiDiagnosisBusinessResultGenerator.CreateFertiActionSpreadingDaysCheckDiagnosisBusinessResult(actionId, restrictionReason, diagnosis, businessResult);
                            }
                        }
                    }

                    // The session is completed only while the result still reports success;
                    // otherwise it is disposed without Complete.
                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Execute sql stored procedure to check catch crop intake dates
        /// </summary>
        /// <param name="diagnosis">Diagnosis to execute</param>
        /// <param name="diagnosisFilter">Diagnosis filter</param>
        /// <param name="connect">The connection to use</param>
        private BusinessResult ExecuteInputActionCatchCropIntakesDateCheckStoredProcedure(Diagnosis diagnosis, DiagnosisFilter diagnosisFilter, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            if (diagnosisFilter.FarmIds == null)
            {
                diagnosisFilter.FarmIds = new List<Guid>();
            }
            if (diagnosisFilter.FarmLaborIds == null)
            {
                diagnosisFilter.FarmLaborIds = new List<Guid>();
            }
            if (diagnosisFilter.PlotIds == null)
            {
                diagnosisFilter.PlotIds = new List<Guid>();
            }
            if (diagnosisFilter.IsletIds == null)
            {
                diagnosisFilter.IsletIds = new List<Guid>();
            }
            if (diagnosisFilter.ActionIds == null)
            {
                diagnosisFilter.ActionIds = new List<Guid>();
            }

            string storedProcName = diagnosis.SPNamespace + "_" + diagnosis.Code;
            using (DataAccessSession<SqlDataExceptionHandler<Diagnosis>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Diagnosis>>(connect, businessResult))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(storedProcName))
                {
                    cmd.CommandType = Data.SqlClient.DataAccessCommandType.StoredProcedure;
                    CreateCommandParameters(cmd, diagnosis, diagnosisFilter);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid actionId = reader.GetGuidValue("ActionId");
                            RestrictionReason restrictionReason = reader.GetValue<RestrictionReason>("RestrictionReason");
                            // As in the spreading-days reader, an Uninitialized reason means the
                            // action is skipped; any other reason yields a catch-crop intake-date
                            // result for that action.
                            if (restrictionReason != RestrictionReason.Uninitialized)
                            {
                                FertiDiagnosisBusinessResultGenerator.CreateFertiActionCatchCropIntakesDateCheckDiagnosisBusinessResult(actionId, restrictionReason, diagnosis, businessResult);
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Field names passed to ExecuteStoredProcedure in the generic loop; their order matches
        /// the action-then-island reading in AddWarningInBR.
        /// </summary>
        private readonly static string[] _storedProcFieldNames = new string[]
        {
            "ActionId",
            "ChildId"
        };
    }
}
