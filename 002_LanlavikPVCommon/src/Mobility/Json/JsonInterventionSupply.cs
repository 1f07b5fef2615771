namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention supply as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionSupply
    {
        public string InterventionId { get; set; }

        public string SupplyId { get; set; }
    }
}
