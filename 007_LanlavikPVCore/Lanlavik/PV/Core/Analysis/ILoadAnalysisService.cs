using System.Collections.Generic;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Analysis
{
    /// <summary>
    /// Contract of the loads of the analysis lookups (soil analyses, analysis methods, element content classes), as the
    /// client's data providers call it.
    /// </summary>
    public interface ILoadAnalysisService
    {
        List<LookupSoilAnalysis> LoadSoilAnalyses(LookupSoilAnalysisFilter filter, out Data.BusinessResult businessResult);

        Data.BusinessResult<LookupAnalysisDataMethodCollection> LoadAnalysisDataMethods(LookupAnalysisDataMethodFilter filter);

        Data.BusinessResult<List<LookupElementContentClass>> LoadElementContentClasses(LookupElementContentClassFilter filter);
    }
}
