using Newtonsoft.Json;

namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>
    /// The connected weather device of a plot sent to Mileos (its maker and its code).
    /// </summary>
    public class MileosDeviceIot
    {
        [JsonProperty("constructor")]
        public string Constructor { get; set; }

        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }
    }
}
