using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A unit as sent to the mobile application.</summary>
    public class JsonUnit
    {
        [Key]
        public string Id { get; set; }

        public string Label { get; set; }
    }
}
