namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot equipment as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionPlotEquipment
    {
        public string EquipmentId { get; set; }

        public string InterventionId { get; set; }

        public int Order { get; set; }
    }
}
