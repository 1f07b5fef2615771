namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Mineral nitrogen measured by a residue analysis in one soil horizon (Index 1 to 4, from the surface down).</summary>
    public class ResiduAnalysisData
    {
        public int? Index { get; set; }

        public decimal? NO3 { get; set; }

        public decimal? NH4 { get; set; }
    }
}
