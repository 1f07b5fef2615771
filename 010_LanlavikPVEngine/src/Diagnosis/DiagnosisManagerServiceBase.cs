using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;

namespace Lanlavik.PV.Engine.Diagnosis
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Base class for all DiagnosisManagerServices
    /// </summary>
    public class DiagnosisManagerServiceBase
    {
        /// <summary>
        /// GetDiagnoses from the DiagnosisKind
        /// </summary>
        public static BusinessResult<List<Lanlavik.PV.Engine.Entities.Diagnosis>> GetDiagnoses(DiagnosisKind diagnosisKind, ConnectBase connect)
        {
            BusinessResult<List<Lanlavik.PV.Engine.Entities.Diagnosis>> br = new BusinessResult<List<Lanlavik.PV.Engine.Entities.Diagnosis>>();
            List<Lanlavik.PV.Engine.Entities.Diagnosis> diagnoses = null;
            string queryString = @"SELECT
                                            D.Code,
                                            D.DiagnosisInfoLevelId,
                                            DK.Id,
                                            D.Message, 
                                            D.WarningEntityProperty,
                                            DK.SPNamespace
                                        FROM PV.Diagnosis D
                                        INNER JOIN PV_System.DiagnosisKind DK ON d.DiagnosisKindId = DK.Id
                                        WHERE
                                            D.DomainId = @DomainId
                                            AND DK.Id in (Select id from @DiagnosisIds)
                                        ORDER BY D.DiagnosisOrder;";

            // Each flag set in the diagnosisKind bit mask becomes one id here; a mask with no
            // flags set leaves the list empty, so the query then returns no rows.
            List<Int64> diagnosisIds = new List<long>();

            foreach (DiagnosisKind diagKindType in EnumHelperPV.GetAllLongSelectedItems<DiagnosisKind>(diagnosisKind, false))
            {
                diagnosisIds.Add(Convert.ToInt64(EnumHelper.GetDataValue<DiagnosisKind>(diagKindType), CultureInfo.InvariantCulture));
            }

            // Any database error is recorded in br instead of thrown; the session commits only
            // when Complete is called, so a failed read is never completed.
            using (DataAccessSession<SqlDataExceptionHandler<Lanlavik.PV.Engine.Entities.Diagnosis>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Lanlavik.PV.Engine.Entities.Diagnosis>>(connect, br))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLongTableParameter("@DiagnosisIds", diagnosisIds));

                    using (DataAccessReaderResult dataResult = cmd.ExecuteReader())
                    {
                        // The list is created only once the reader opens, so if the command fails
                        // before reading, Value is returned as null rather than as an empty list.
                        diagnoses = new List<Lanlavik.PV.Engine.Entities.Diagnosis>();
                        while (dataResult.Read())
                        {
                            Lanlavik.PV.Engine.Entities.Diagnosis diagnosis = new Lanlavik.PV.Engine.Entities.Diagnosis();
                            diagnosis.Code = dataResult.GetStringValue("Code");
                            // Both numeric ids are converted to invariant strings so they can be
                            // matched to the enum by its data value, not by its member name.
                            diagnosis.DiagnosisInfoLevel = EnumHelper.GetValueOfEnum<DiagnosisInfoLevel>(dataResult.GetValue<int>("DiagnosisInfoLevelId").ToString(CultureInfo.InvariantCulture));
                            diagnosis.DiagnosisKind = EnumHelper.GetValueOfEnum<DiagnosisKind>(dataResult.GetValue<Int64>("Id").ToString(CultureInfo.InvariantCulture));
                            diagnosis.Message = dataResult.GetStringValue("Message");
                            diagnosis.SPNamespace = dataResult.GetStringValue("SPNamespace");
                            diagnosis.WarningEntityProperty = dataResult.GetStringValue("WarningEntityProperty");
                            diagnoses.Add(diagnosis);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            br.Value = diagnoses;
            return br;

        }
        /// <summary>
        /// Runs the stored procedure for one diagnosis and returns one target per result row. The
        /// filter's null id lists are replaced with empty arrays first, so derived classes can pass
        /// them as table parameters without null checks.
        /// </summary>
        protected List<DiagnosisErrorTarget> ExecuteStoredProcedure(Diagnosis diagnosis, DiagnosisFilter diagnosisFilter, string[] dataResultFields, ConnectBase connect, BusinessResult br)
        {
            if (diagnosisFilter.FarmIds == null) diagnosisFilter.FarmIds = [];
            if (diagnosisFilter.FarmLaborIds == null) diagnosisFilter.FarmLaborIds = [];
            if (diagnosisFilter.PlotIds == null) diagnosisFilter.PlotIds = [];
            if (diagnosisFilter.IsletIds == null) diagnosisFilter.IsletIds = [];
            if (diagnosisFilter.ActionIds == null) diagnosisFilter.ActionIds = [];

            // The name is built from the diagnosis record alone, so SPNamespace and Code decide
            // which procedure runs.
            string storedProcName = GetStoredProcName(diagnosis);

            List<DiagnosisErrorTarget> diagnosisErrorTargets = new List<DiagnosisErrorTarget>();

            // The procedure name is traced only when the flag is set and true; null counts as
            // false.
            if (diagnosisFilter.IsLauchingFromPlotDiagnosticTest.HasValue)
            {
                if (diagnosisFilter.IsLauchingFromPlotDiagnosticTest.Value == true)
                {
                    Lanlavik.Diagnostics.Trace.WriteLine("StoredProcName" + storedProcName, Lanlavik.Diagnostics.TraceLevel.Info);
                }
            }


            using (DataAccessSession<SqlDataExceptionHandler<Lanlavik.PV.Engine.Entities.Diagnosis>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Lanlavik.PV.Engine.Entities.Diagnosis>>(connect, br))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(storedProcName))
                {
                    cmd.CommandType = DataAccessCommandType.StoredProcedure;

                    CreateCommandParameters(cmd, diagnosis, diagnosisFilter);

                    using (DataAccessReaderResult dataResult = cmd.ExecuteReader())
                    {
                        // Built once per call so that each column lookup costs one dictionary
                        // probe. The match ignores case, so a column named "plotid" still fills
                        // the "PlotId" slot.
                        var knownFieldsIndex =
                            new Dictionary<string, int>(
                                dataResultFields.Length,
                                StringComparer.OrdinalIgnoreCase);

                        for (int i = 0; i < dataResultFields.Length; i++)
                            knownFieldsIndex[dataResultFields[i]] = i;

                        while (dataResult.Read())
                        {
                            // Slots follow the order of dataResultFields. A field the procedure
                            // does not return stays Guid.Empty.
                            Guid[] result = new Guid[dataResultFields.Length];
                            var dict = new Dictionary<string, object>();
                            for (int i = 0; i < dataResult.FieldCount; i++)
                            {
                                string columnName = dataResult.GetName(i);

                                if (knownFieldsIndex.TryGetValue(columnName, out var idx))
                                {
                                    result[idx] = dataResult.GetGuidValue(columnName);
                                }
                                else
                                {
                                    // Columns not named in dataResultFields go to AdditionalData
                                    // under their returned name, and SQL NULLs are left out rather
                                    // than stored as DBNull.
                                    var value = dataResult.GetValue(i);
                                    if (value != DBNull.Value)
                                        dict[columnName] = value;
                                }
                            }

                            diagnosisErrorTargets.Add(new DiagnosisErrorTarget(result)
                            {
                                AdditionalData = dict
                            });
                        }
                    }

                    if (br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            return diagnosisErrorTargets;
        }
        /// <summary>
        /// Adds only the domain id. Derived diagnoses override this to pass their filter lists and
        /// any extra procedure arguments.
        /// </summary>
        protected virtual void CreateCommandParameters(DataAccessCommand command, Diagnosis diagnosis, DiagnosisFilter diagnosisFilter)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        }

        /// <summary>
        /// Gets the store proc name.
        /// </summary>
        /// <param name="diagnosis">The diagnosis.</param>
        /// <returns></returns>        
        private static string GetStoredProcName(Diagnosis diagnosis)
        {
            // Dots in the code become underscores, so namespace "PV" with code "A.12" gives
            // "PV_A_12".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", diagnosis.SPNamespace, diagnosis.Code.Replace('.', '_'));
        }



    }
}
