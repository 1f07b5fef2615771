namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A plot mileos rain correction as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlotMileosRainCorrection
    {
        public decimal? AfterTreatment { get; set; }

        public decimal? BeforeTreatment { get; set; }

        public System.DateTime? Date { get; set; }
    }
}
