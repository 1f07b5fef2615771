namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention equipment as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionEquipment
    {
        public string EquipmentId { get; set; }

        public string InterventionId { get; set; }
    }
}
