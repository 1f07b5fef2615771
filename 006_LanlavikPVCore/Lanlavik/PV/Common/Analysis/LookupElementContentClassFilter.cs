namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>Filter of the element content classes a lookup list offers: those of one analysis data.</summary>
    public class LookupElementContentClassFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>Id of the analysis data the classes grade.</summary>
        public int SoilAnalysisDataId { get; set; }
    }
}
