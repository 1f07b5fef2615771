namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention document as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionDocument
    {
        public string InterventionId { get; set; }
    }
}
