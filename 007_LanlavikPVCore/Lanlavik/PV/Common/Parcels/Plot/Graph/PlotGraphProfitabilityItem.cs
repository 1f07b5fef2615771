namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>The profitability of a plot by surface unit: gross credit, proportional cost and work cost.</summary>
    public class PlotGraphProfitabilityItem
    {
        public decimal? GrossCredit { get; set; }

        public decimal? ProportionnalCost { get; set; }

        public decimal? WorkCost { get; set; }
    }
}
