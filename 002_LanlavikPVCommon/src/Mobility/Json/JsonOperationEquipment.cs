namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A operation equipment as the mobile synchronisation JSON carries it.</summary>
    public class JsonOperationEquipment
    {
        public string EquipmentId { get; set; }

        public string OperationId { get; set; }
    }
}
