using Newtonsoft.Json;

namespace Lanlavik.PV.Shared;

/// <summary>
/// WarningAPI Class
/// </summary>
public class WarningAPI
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
