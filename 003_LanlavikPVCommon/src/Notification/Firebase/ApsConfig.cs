using System;
using Newtonsoft.Json;

namespace Lanlavik.PV.Common.Notification.Firebase
{
    /// <summary>
    /// Definition of the Apple Push Notification Service (APNs) 
    /// </summary>
    public class ApsConfig
    {
        /// <summary>
        /// Display of the notification
        /// </summary>
        [JsonProperty("alert")]
        public ApsAlertConfig Alert { get; set; }

        /// <summary>
        /// Number to display in a badge on your app’s icon
        /// </summary>
        [JsonProperty("badge")]
        public int Badge { get; set; }

        /// <summary>
        /// APNs expects content-available as a number, so the raw nullable int is what gets
        /// serialized; a null value is emitted as null unless the serializer is set to skip nulls.
        /// </summary>
        [JsonProperty("content-available")]
        public int? isContentAvailable;

        /// <summary>
        /// Bool view over the serialized int, hidden from JSON so the flag is not written twice.
        /// </summary>
        [JsonIgnore]
        public bool? IsContentAvailable
        {
            get
            {
                // Any non-zero value reads as true; an unset value reads as false, never null.
                return this.isContentAvailable.HasValue ? Convert.ToBoolean(this.isContentAvailable.Value) : false;
            }

            internal set
            {
                // Assigning null stores 0 rather than clearing the field, because Convert.ToInt32
                // maps a null bool? to 0.
                this.isContentAvailable = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// The sound to play when the device receives the notification. Supports “default” or the filename of a sound resource bundled in the app. Sound files can have .aiff, .caf, or .wav extensions.
        /// </summary>
        string sound = "default";
        /// <summary>
        /// Defaults to "default" so a sound plays unless a caller overrides or clears it.
        /// </summary>
        [JsonProperty("sound")]
        public string Sound { get { return this.sound; } set { this.sound = value; } }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("thread-id")]
        public string ThreadId { get; set; }
    }
}
