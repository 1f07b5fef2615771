namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A plot mileos rain correction as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlotMileosRainCorrection
    {
        public string AfterTreatment { get; set; }

        public string BeforeTreatment { get; set; }

        public string Date { get; set; }
    }
}
