using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using SoilAnalysisEntity = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Analysis
{
    /// <summary>
    /// ServiceBase implementation of ILoadAnalysisService: the analysis lookups of the client (soil analyses, analysis
    /// methods, element content classes).
    /// </summary>
    public class LoadAnalysisService : ServiceBase, ILoadAnalysisService
    {
        /// <summary>
        /// The soil analyses asked by id, or else those of the filter's farm group whose name holds the typed text (hidden
        /// ones too: the client offers them while chosen), read by the soil analysis DAL with their granulometric and
        /// element measures. Returns null with the violations in businessResult when the DAL fails.
        /// </summary>
        public List<LookupSoilAnalysis> LoadSoilAnalyses(LookupSoilAnalysisFilter filter, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            businessResult = new BusinessResult();
            const SoilAnalysisInfoLevels infoLevels = SoilAnalysisInfoLevels.Common | SoilAnalysisInfoLevels.GranulometricData | SoilAnalysisInfoLevels.ElementAnalysisData;

            SoilAnalysisCollection soilAnalyses;
            if (filter.IdsToLoad != null && filter.IdsToLoad.Count > 0)
            {
                soilAnalyses = new SoilAnalysisDalService().LoadSoilAnalyses(new SoilAnalysisFilter(), LoadingLevel.LightList, filter.IdsToLoad, null, infoLevels, businessResult);
            }
            else
            {
                var defaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = new List<Guid> { filter.FarmGroupId } };
                soilAnalyses = new SoilAnalysisDalService().LoadSoilAnalyses(new SoilAnalysisFilter(), LoadingLevel.Partial, null, defaultFilterSettings, infoLevels, businessResult);
            }
            if (soilAnalyses == null)
            {
                return null;
            }

            // The typed text is matched as the other analysis lookups match it: within the name, ignoring case and
            // accents (their SQL's Latin1_General_CI_AI collation).
            return soilAnalyses
                .Where(item => filter.FilterValue == null || CultureInfo.InvariantCulture.CompareInfo.IndexOf(item.Description.Name ?? string.Empty, filter.FilterValue, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
                .Select(ToLookupSoilAnalysis)
                .ToList();
        }

        /// <summary>
        /// Every analysis method of the domain with the analysis data it measures (the client keeps those of the data
        /// asked).
        /// </summary>
        public BusinessResult<LookupAnalysisDataMethodCollection> LoadAnalysisDataMethods(LookupAnalysisDataMethodFilter filter)
        {
            var result = new BusinessResult<LookupAnalysisDataMethodCollection>();
            string query = @"
SELECT PV_System.AnalysisMethod.Id,
    " + SqlQueryService.GetResourceString("PV_System.AnalysisMethod.NameResourceId", "Name") + @",
    PV_System.AnalysisData_AnalysisMethod.AnalysisDataId
FROM PV_System.AnalysisMethod
LEFT OUTER JOIN PV_System.AnalysisData_AnalysisMethod ON PV_System.AnalysisData_AnalysisMethod.AnalysisMethodId = PV_System.AnalysisMethod.Id
    AND PV_System.AnalysisData_AnalysisMethod.DomainId = @LanlavikDomainId
WHERE PV_System.AnalysisMethod.DomainId = @LanlavikDomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // One row for each method and each analysis data it measures.
                var rows = SqlQueryService.ExecuteReader(query,
                    reader => Tuple.Create(reader.GetValue<int>("Id"), reader.GetValue<string>("Name", string.Empty), reader.GetNullableValue<int>("AnalysisDataId")),
                    session.Connection, result, new List<SqlParameter> { SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId") });
                result.Value = ToLookupAnalysisDataMethods(rows);
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Every element content class (very low, low, ...), its code and name translated.
        /// </summary>
        public BusinessResult<List<LookupElementContentClass>> LoadElementContentClasses(LookupElementContentClassFilter filter)
        {
            var result = new BusinessResult<List<LookupElementContentClass>>();
            string query = @"
SELECT PV_System.ElementContentClass.Id,
    " + SqlQueryService.GetResourceString("PV_System.ElementContentClass.Code", "Code") + @",
    " + SqlQueryService.GetResourceString("PV_System.ElementContentClass.Name", "Name") + @"
FROM PV_System.ElementContentClass;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                result.Value = SqlQueryService.ExecuteReader(query,
                    reader => new LookupElementContentClass
                    {
                        Id = reader.GetValue<int>("Id"),
                        Code = reader.GetValue<string>("Code", string.Empty),
                        Name = reader.GetValue<string>("Name", string.Empty),
                    },
                    session.Connection, result, new List<SqlParameter>());
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// The lookup of a soil analysis loaded with its description and its granulometric and element measures: each
        /// content in the unit it was entered in, with that unit; the phosphorus method null when none is stored.
        /// </summary>
        internal static LookupSoilAnalysis ToLookupSoilAnalysis(SoilAnalysisEntity soilAnalysis)
        {
            var lookup = new LookupSoilAnalysis
            {
                Id = soilAnalysis.Id,
                FarmGroupId = soilAnalysis.Description.FarmGroupId,
                Name = soilAnalysis.Description.Name,
                Number = soilAnalysis.Description.Number,
                Date = soilAnalysis.Description.Date,
                IsVisible = soilAnalysis.Description.IsVisible == true ? 1 : 0,
                // The DAL gives the depth in centimetres; the lookup holds it in metres (the fertilizing screen shows it
                // times 100).
                SamplingDepth = soilAnalysis.Description.SamplingDepth / 100,
            };

            if (soilAnalysis.Granulometry != null)
            {
                lookup.Clay = soilAnalysis.Granulometry.Clay;
                lookup.ClayUnitId = soilAnalysis.Granulometry.ClayUnitId;
                lookup.FineSilt = soilAnalysis.Granulometry.FineSilt;
                lookup.FineSiltUnitId = soilAnalysis.Granulometry.FineSiltUnitId;
                lookup.CoarseSilt = soilAnalysis.Granulometry.CoarseSilt;
                lookup.CoarseSiltUnitId = soilAnalysis.Granulometry.CoarseSiltUnitId;
                lookup.FineSand = soilAnalysis.Granulometry.FineSand;
                lookup.FineSandUnitId = soilAnalysis.Granulometry.FineSandUnitId;
                lookup.CoarseSand = soilAnalysis.Granulometry.CoarseSand;
                lookup.CoarseSandUnitId = soilAnalysis.Granulometry.CoarseSandUnitId;
            }

            if (soilAnalysis.Elements != null)
            {
                lookup.TotalCaCO3 = soilAnalysis.Elements.TotalCaCO3;
                lookup.TotalCaCO3UnitId = soilAnalysis.Elements.TotalCaCO3UnitId;
                lookup.OrganicMatter = soilAnalysis.Elements.OrganicMatter;
                lookup.OrganicMatterUnitId = soilAnalysis.Elements.OrganicMatterUnitId;
                lookup.TotalCarbon = soilAnalysis.Elements.TotalCarbon;
                lookup.TotalCarbonUnitId = soilAnalysis.Elements.TotalCarbonUnitId;
                lookup.CNRatio = soilAnalysis.Elements.CNRatio;
                lookup.H2OpH = soilAnalysis.Elements.H2OpH;
                lookup.CEC = soilAnalysis.Elements.CEC;
                lookup.P2O5SoilContent = soilAnalysis.Elements.Phosphorus;
                lookup.P2O5SoilContentUnitId = soilAnalysis.Elements.PhosphorusUnitId;
                // The DAL leaves the method at 0 when none is stored.
                lookup.P2O5AnalysisKindId = soilAnalysis.Elements.PhosphorusMethodId != 0 ? soilAnalysis.Elements.PhosphorusMethodId : null;
                lookup.K2OSoilContent = soilAnalysis.Elements.Potassium;
                lookup.K2OSoilContentUnitId = soilAnalysis.Elements.PotassiumUnitId;
                lookup.MGOSoilContent = soilAnalysis.Elements.Magnesium;
                lookup.MGOSoilContentUnitId = soilAnalysis.Elements.MagnesiumUnitId;
            }

            return lookup;
        }

        /// <summary>
        /// The methods of the rows (method id, name, analysis data id or null), each once, in the order they come, with
        /// the analysis data of its rows.
        /// </summary>
        internal static LookupAnalysisDataMethodCollection ToLookupAnalysisDataMethods(IEnumerable<Tuple<int, string, int?>> rows)
        {
            var methods = new LookupAnalysisDataMethodCollection();
            foreach (var methodRows in rows.GroupBy(row => row.Item1))
            {
                var method = new LookupAnalysisDataMethod { Id = methodRows.Key, Name = methodRows.First().Item2 };
                method.AnalysisDataIds.AddRange(methodRows.Where(row => row.Item3.HasValue).Select(row => row.Item3.Value));
                methods.Add(method);
            }
            return methods;
        }
    }
}
