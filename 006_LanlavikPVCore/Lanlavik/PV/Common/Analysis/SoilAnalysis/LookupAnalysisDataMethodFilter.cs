namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Filter of the analysis methods a lookup list offers: those of a country measuring one analysis
    /// data.</summary>
    public class LookupAnalysisDataMethodFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>Id of the analysis data the methods measure.</summary>
        public int SoilAnalysisDataId { get; set; }

        public string CountryCode { get; set; }
    }
}
