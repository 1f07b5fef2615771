namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A equipment as the mobile synchronisation JSON carries it.</summary>
    public class JsonEquipment
    {
        public string Id { get; set; }
    }
}
