namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A operation category as the mobile synchronisation JSON carries it.</summary>
    public class JsonOperationCategory
    {
        public string Id { get; set; }
    }
}
