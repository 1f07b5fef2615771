namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot supply as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionPlotSupply
    {
        public string InterventionId { get; set; }

        public int Order { get; set; }

        public string SupplyId { get; set; }
    }
}
