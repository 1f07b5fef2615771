using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the cultural practice lookup.</summary>
    public class LookupCulturalPracticeFilter : LookupFilterBase<int>
    {
        /// <summary>A "none" item heads the list.</summary>
        public bool NeedsNoneLabel { get; set; }
    }
}
