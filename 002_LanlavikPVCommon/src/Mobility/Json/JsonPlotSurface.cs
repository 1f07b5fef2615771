namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A plot surface as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlotSurface
    {
        public decimal Surface { get; set; }

        public string SurfaceKindId { get; set; }
    }
}
