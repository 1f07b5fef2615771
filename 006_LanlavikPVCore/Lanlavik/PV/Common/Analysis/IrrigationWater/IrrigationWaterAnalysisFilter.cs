using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>Filter of the irrigation-water analyses: the ids asked for (null for all), the farm groups and visibility of the default filter settings.</summary>
    public class IrrigationWaterAnalysisFilter : FilterBase
    {
    }
}
