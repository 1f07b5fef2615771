using Newtonsoft.Json;

namespace Lanlavik.PV.Shared;

/// <summary>
/// ErrorAPI Class
/// </summary>
public class ErrorAPI
{
    /// <summary>
    /// Code
    /// </summary>
    [JsonProperty("code")] public string Code { get; set; } = "";

    /// <summary>
    /// Message
    /// </summary>
    [JsonProperty("message")] public string Message { get; set; } = "";
}
