namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A equipment family as the mobile synchronisation JSON carries it.</summary>
    public class JsonEquipmentFamily
    {
        public string Id { get; set; }
    }
}
