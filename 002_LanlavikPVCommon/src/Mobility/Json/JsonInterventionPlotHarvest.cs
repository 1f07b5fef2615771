namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot harvest as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionPlotHarvest
    {
        public string HarvestId { get; set; }

        public string InterventionId { get; set; }

        public int Order { get; set; }

        public string SupportId { get; set; }
    }
}
