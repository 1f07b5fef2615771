namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionPlot
    {
        public string InterventionId { get; set; }

        public int Order { get; set; }
    }
}
