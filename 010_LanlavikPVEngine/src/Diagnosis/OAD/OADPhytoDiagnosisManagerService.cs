/*
 * Dispatches plot diagnosis to the per-tool services chosen by the flags set in the requested
 * kind. It also provides a query that replaces a filter's PlotIds with the plots linked to a given
 * OAD phyto kind. Three of the services write into the shared result that is passed in, and the
 * Mileos service returns its own result, which is merged. GetPlotIdsWithOAD runs against the
 * current domain, the filter's harvest year and its farm ids, and completes its session only on
 * success.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Entities;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    /// <summary>
    /// Class to manage methods for diagnosis module
    /// </summary>
    public class OADPhytoDiagnosisManagerService : DiagnosisManagerServiceBase
    {
        /// <summary>
        /// Atlas diagnosis
        /// </summary>
        /// <param name="diagnosisKind">Diagonosis kinds to execute</param>
        /// <param name="diagnosisFilter">Diagnosis filter to apply</param>
        /// <returns> Business result</returns>
        internal static BusinessResult PlotDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            BusinessResult businessResult = new BusinessResult();

            // The mask test needs every bit of AtlasPlot to be set, the same rule HasFlag applies
            // below; several blocks can run for one request.
            if ((diagnosisKind & DiagnosisKind.AtlasPlot) == DiagnosisKind.AtlasPlot)
            {
                AtlasDiagnosisManagerService atlasDiagnosis = new AtlasDiagnosisManagerService();
                // Atlas, Avisio and Previlis are given the shared result and add into it directly,
                // and a new service instance is made for each call.
                atlasDiagnosis.AtlasDiagnosis(diagnosisKind, diagnosisFilter, businessResult);
            }
            if ((diagnosisKind & DiagnosisKind.AvisioPlot) == DiagnosisKind.AvisioPlot)
            {
                AvisioDiagnosisManagerService avisioDiagnosis = new AvisioDiagnosisManagerService();
                avisioDiagnosis.AvisioDiagnosis(diagnosisKind, diagnosisFilter, businessResult);
            }
            if ((diagnosisKind & DiagnosisKind.PrevilisPlot) == DiagnosisKind.PrevilisPlot)
            {
                PrevilisDiagnosisManagerService previlisDiagnosis = new PrevilisDiagnosisManagerService();
                previlisDiagnosis.PrevilisDiagnosis(diagnosisKind, diagnosisFilter, businessResult);
            }
            // Either of the two Mileos flags triggers one Mileos run, whose own result is merged
            // instead of being passed in.
            if (diagnosisKind.HasFlag(DiagnosisKind.MileosPlot) || diagnosisKind.HasFlag(DiagnosisKind.MileosSoilPrescription))
            {
                MileosDiagnosisManagerService mileosDiagnosis = new MileosDiagnosisManagerService();
                businessResult.Merge(mileosDiagnosis.MileosDiagnosis(diagnosisKind, diagnosisFilter));
            }

            return businessResult;
        }

        public static void GetPlotIdsWithOAD(DiagnosisFilter diagnosisFilter, OADPhytoKind kind, BusinessResult businessResult)
        {
            // Returns distinct plot ids for plots that are linked to the kind in the domain,
            // belong to the harvest year and one of the filter's farms, and have a validating row
            // for the same farm, year and kind.
            string storedProcName = @" SELECT DISTINCT Plot.Id as PlotId 
                                FROM PV.OADPhytoKind_Plot OADPLOT 
                                INNER JOIN PV.Plot Plot ON Plot.DomainId = OADPLOT.DomainId AND Plot.Id = OADPLOT.PlotId 
                                INNER JOIN PV.OADPhytoValidating OADVAL ON Plot.DomainId = OADVAL.DomainId AND OADVAL.HarvestYearId = Plot.HarvestYearId AND OADVAL.FarmId = Plot.FarmId AND OADVAL.OADPhytoKindId = OADPLOT.OADPhytoKindId
                                    WHERE OADPLOT.OADPhytoKindId = @OADPhyto 
                                    AND   Plot.HarvestYearId = @HarvestYearId 
                                    AND   OADPLOT.DomainId = @DomainId 
                                    AND   Plot.FarmId IN (SELECT Id FROM @FarmIds)";
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(storedProcName))
                {
                    // Parameters are cleared before the four values below are set, so the command
                    // carries only these.
                    cmd.Parameters.Clear();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@OADPhyto", (int)kind);
                    cmd.SetParam("@HarvestYearId", diagnosisFilter.HarvestYearId);
                    // The farm ids go in as a Guid table parameter, which the IN subquery reads as
                    // a table.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", diagnosisFilter.FarmIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        // PlotIds is replaced before reading, so a query with no rows leaves an
                        // empty list rather than the previous ids or null.
                        diagnosisFilter.PlotIds = new List<Guid>();
                        while (reader.Read())
                        {
                            diagnosisFilter.PlotIds.Add(reader.GetValue<Guid>("PlotId"));
                        }
                    }

                    // The session is completed only if the result has stayed successful.
                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
        }
    }
}
