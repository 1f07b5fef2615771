using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lanlavik.PV.Shared;

/// <summary>
/// ResultAPIV3 Class
/// </summary>
public class ResultAPIV3
{
    /// <summary>
    /// Status
    /// </summary>
    [JsonProperty("Status")] public int Status { get; set; }

    /// <summary>
    /// Title
    /// </summary>
    [JsonProperty("title")] public string Title { get; set; } = "";

    /// <summary>
    /// Detail
    /// </summary>
    [JsonProperty("Detail")] public string Detail { get; set; } = "";

    /// <summary>
    /// Warnings
    /// </summary>
    [JsonProperty("warnings")] public List<WarningAPI> Warnings { get; set; } = [];

    /// <summary>
    /// Errors
    /// </summary>
    [JsonProperty("errors")] public List<ErrorAPI> Errors { get; set; } = [];
}
