namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention labour as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionLabour
    {
        public string InterventionId { get; set; }

        public string LabourId { get; set; }
    }
}
