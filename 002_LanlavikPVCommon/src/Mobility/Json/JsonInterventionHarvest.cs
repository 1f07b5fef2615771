namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention harvest as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionHarvest
    {
        public string HarvestId { get; set; }

        public string InterventionId { get; set; }
    }
}
