namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot labour as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionPlotLabour
    {
        public string InterventionId { get; set; }

        public string LabourId { get; set; }

        public int Order { get; set; }
    }
}
