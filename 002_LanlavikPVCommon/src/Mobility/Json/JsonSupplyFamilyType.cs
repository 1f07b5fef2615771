namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply family type as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupplyFamilyType
    {
        public string Id { get; set; }
    }
}
