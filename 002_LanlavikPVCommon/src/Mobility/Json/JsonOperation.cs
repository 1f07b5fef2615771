namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A operation as the mobile synchronisation JSON carries it.</summary>
    public class JsonOperation
    {
        public string Id { get; set; }
    }
}
