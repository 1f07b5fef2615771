using Newtonsoft.Json;

namespace Lanlavik.PV.Common.Notification.Firebase
{
    /// <summary>
    /// The alert of an Apple Push Notification Service (APNs) notification: its title and body
    /// </summary>
    public class ApsAlertConfig
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
