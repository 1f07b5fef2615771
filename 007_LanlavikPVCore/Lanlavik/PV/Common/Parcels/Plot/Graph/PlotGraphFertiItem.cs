namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>An element (N, P, K) of a plot's fertilizing graph: the dose brought by realized actions and the dose
    /// estimated before intake.</summary>
    public class PlotGraphFertiItem
    {
        public int FertiElementId { get; set; }

        public decimal? RealizedValue { get; set; }

        public decimal? EstimatedValue { get; set; }
    }
}
