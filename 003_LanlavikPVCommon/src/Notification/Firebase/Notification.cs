/*
 * Title and body of a push notification, serialized by Newtonsoft.Json under the lowercase keys
 * title and body.
 */
using Newtonsoft.Json;

namespace Lanlavik.PV.Common.Notification.Firebase
{
    /// <summary>
    /// Compatible with IOS and Android
    /// </summary>
    public class Notification
    {
        public Notification(string title, string body)
        {
            Title = title;
            Body = body;
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

    }
}
