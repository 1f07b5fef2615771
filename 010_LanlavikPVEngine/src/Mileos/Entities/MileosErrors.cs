using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>
    /// The messages of a failed reply of the Mileos service.
    /// </summary>
    public class MileosErrors
    {
        [JsonProperty("messages")]
        public List<MileosMessage> Messages { get; set; }
    }
}
