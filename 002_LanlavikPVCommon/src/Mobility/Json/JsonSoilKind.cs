using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A soil kind as sent to the mobile application.</summary>
    public class JsonSoilKind
    {
        [Key]
        public string Id { get; set; }
    }
}
