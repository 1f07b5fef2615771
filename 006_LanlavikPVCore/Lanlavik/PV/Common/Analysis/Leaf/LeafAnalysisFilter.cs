using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Filter of the leaf analyses: the ids asked for (null for all), the farm groups and visibility of the default filter settings.</summary>
    public class LeafAnalysisFilter : FilterBase
    {
    }
}
