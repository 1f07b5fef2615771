namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot harvest movement as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionPlotHarvestMovement
    {
        public string HarvestId { get; set; }

        public string InterventionId { get; set; }

        public string SupportId { get; set; }
    }
}
