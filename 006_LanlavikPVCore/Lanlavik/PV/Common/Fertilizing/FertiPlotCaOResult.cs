namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the CaO (liming) element on a fertilizing plot, with the kind of liming advised.</summary>
    public class FertiPlotCaOResult : FertiPlotResult
    {
        public LimingKind? LimingKind { get; set; }

        public decimal? RecommendedDose { get; set; }
    }
}
