namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Where a smartphone stands (WGS84) and the side of the square plot drawn when no map plot is found there.</summary>
    public class LoadPlotMapParams
    {
        public decimal Longitude { get; set; }

        public decimal Latitude { get; set; }

        public double DefaultSquareSize { get; set; }
    }
}
