using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lanlavik.PV.Shared;

/// <summary>
/// ResultAPI Class
/// </summary>
/// <typeparam name="T"></typeparam>
public class ResultAPI<T>
{
    /// <summary>
    /// Result
    /// </summary>
    [JsonProperty("result")] public T? Result { get; set; }

    /// <summary>
    /// Results
    /// </summary>
    [JsonProperty("results")] public T? Results { get; set; }

    /// <summary>
    /// Warnings
    /// </summary>
    [JsonProperty("warnings")] public List<WarningAPI> Warnings { get; set; } = [];

    /// <summary>
    /// Errors
    /// </summary>
    [JsonProperty("errors")] public List<ErrorAPI> Errors { get; set; } = [];
}
