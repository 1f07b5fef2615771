namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A operation price as the mobile synchronisation JSON carries it.</summary>
    public class JsonOperationPrice
    {
        public string Id { get; set; }
    }
}
