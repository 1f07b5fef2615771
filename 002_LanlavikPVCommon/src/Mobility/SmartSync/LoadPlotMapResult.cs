namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The plot found (or drawn) where a smartphone stands: its outline (WKB, base 64), surface, centre and region.</summary>
    public class LoadPlotMapResult
    {
        public string Wkb { get; set; }

        public decimal Surface { get; set; }

        public decimal GeolocationLongitudePoint { get; set; }

        public decimal GeolocationLatitudePoint { get; set; }

        public string RegionLevel2Code { get; set; }

        /// <summary>True when the outline is a plot found on a map source (false: the default square).</summary>
        public bool IsRecoveryMap { get; set; }

        /// <summary>True when the map service could not be read.</summary>
        public bool IsWfsServerError { get; set; }
    }
}
