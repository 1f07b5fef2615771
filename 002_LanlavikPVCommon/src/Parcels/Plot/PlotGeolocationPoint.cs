namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The point that locates a plot (from its map object).</summary>
    public class PlotGeolocationPoint
    {
        public decimal X { get; set; }

        public decimal Y { get; set; }
    }
}
