using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Business checks run on soil analyses before they are saved or deleted (as the leaf and irrigation-water
    /// analysis rules beside it): a number is unique within its laboratory, an analysis a plot or a fertilizing plot
    /// refers to is in use; and the analysis-data ids of the measures a load reads.
    /// </summary>
    public class SoilAnalysisRuleService
    {
        /// <summary>The messages of the soil analysis synchronisation.</summary>
        public SyncSoilAnalysisRuleService SyncSoilAnalysisRuleService { get; } = new SyncSoilAnalysisRuleService();

        /// <summary>
        /// Adds a Unicity error on the analysis's number when another stored analysis of the same laboratory (in the
        /// current domain) has that number. An analysis without laboratory or number is never a duplicate.
        /// </summary>
        public void CheckSoilAnalysisUnicity(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");
            if (!soilAnalysis.Description.LaboratoryId.HasValue || string.IsNullOrEmpty(soilAnalysis.Description.Number))
            {
                return;
            }

            BusinessResult localResult = new BusinessResult();
            bool isDuplicate = false;
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSoilAnalysis>(null, localResult))
            {
                const string query = @"select top 1 sa.Id from PV.SoilAnalysis sa
                    where sa.DomainId = @DomainId and sa.LaboratoryId = @LaboratoryId and sa.Number = @Number and sa.Id <> @Id";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@LaboratoryId", soilAnalysis.Description.LaboratoryId.Value));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Number", soilAnalysis.Description.Number));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilAnalysis.Id));
                    using (var reader = command.ExecuteReader())
                    {
                        isDuplicate = reader.Read();
                    }
                }
                session.Complete();
            }
            businessResult.Merge(localResult);

            if (isDuplicate)
            {
                businessResult.AddError(() => soilAnalysis.Description.Number, BusinessErrorKindsPV.EntityRef.Unicity, "Core.Analysis.SoilAnalysis.Message.NumberUnicityByLaboratoryError", soilAnalysis.Description.Number);
            }
        }

        /// <summary>
        /// A UsingError on the analysis when a plot or a fertilizing plot of the current domain refers to it.
        /// </summary>
        public BusinessResult CheckSoilAnalysisUsed(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");
            BusinessResult businessResult = new BusinessResult();
            bool isUsed = false;
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSoilAnalysis>(connect, businessResult))
            {
                const string query = @"select case when exists (select 1 from PV.Plot where SoilAnalysisId = @SoilAnalysisId and DomainId = @DomainId)
                    or exists (select 1 from PV.FertiPlot where SoilAnalysisId = @SoilAnalysisId and DomainId = @DomainId) then 1 else 0 end";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SoilAnalysisId", soilAnalysis.Id));
                    using (var reader = command.ExecuteReader())
                    {
                        isUsed = reader.Read() && reader.GetInt32(0) == 1;
                    }
                }
                session.Complete();
            }

            if (isUsed)
            {
                businessResult.EntitiesRef[soilAnalysis].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.Analysis.SoilAnalysis.Message.SoilAnalysisUsedError");
            }
            return businessResult;
        }

        /// <summary>
        /// Clears the number of each analysis (an imported analysis whose number is taken keeps no number): the
        /// returned collection holds the same instances.
        /// </summary>
        public static BusinessResult<SoilAnalysisCollection> SetSoilAnalysisUnicity(SoilAnalysisCollection soilAnalyses)
        {
            ParameterHelper.CheckNullParameter(soilAnalyses, "soilAnalyses");
            var businessResult = new BusinessResult<SoilAnalysisCollection> { Value = new SoilAnalysisCollection() };
            foreach (var soilAnalysis in soilAnalyses)
            {
                soilAnalysis.Description.Number = null;
                businessResult.Value.Add(soilAnalysis);
            }
            return businessResult;
        }

        /// <summary>
        /// The ids (PV_System.AnalysisData) of the measures of the parts asked for: the granulometric data, the
        /// elements, the micronutrients.
        /// </summary>
        public static IEnumerable<int> GetElementIds(SoilAnalysisInfoLevels soilAnalysisInfoLevels)
        {
            var ids = new List<int>();
            if (soilAnalysisInfoLevels.HasFlag(SoilAnalysisInfoLevels.GranulometricData))
            {
                ids.AddRange(Enum.GetValues(typeof(GranulometricAnalysisDatas)).Cast<int>());
            }
            if (soilAnalysisInfoLevels.HasFlag(SoilAnalysisInfoLevels.ElementAnalysisData))
            {
                ids.AddRange(Enum.GetValues(typeof(ElementsAnalysisDatas)).Cast<int>());
            }
            if (soilAnalysisInfoLevels.HasFlag(SoilAnalysisInfoLevels.MicroNutrient))
            {
                ids.AddRange(Enum.GetValues(typeof(MicronutrientsAnalysisDatas)).Cast<int>());
            }
            return ids.Distinct().ToList();
        }
    }
}
