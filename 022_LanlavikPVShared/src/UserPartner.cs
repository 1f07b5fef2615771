using System;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Defines the place of the calling user relative to its partner affiliation
/// </summary>
public sealed record UserPartner
{
    /// <summary>
    /// Partner unique identifier.
    /// </summary>
    public required Guid PartnerId { get; init; }

    /// <summary>
    /// User unique identifier.
    /// </summary>
    public required Guid UserId { get; init; }
    /// <summary>
    /// Data consumption mode.<br/>
    /// Defines the restriction modes of individuals used to calculate data
    /// statistics.<br/>
    /// See <see cref="DataConsumptionModes"/> for available values.
    /// </summary>
    [JsonConverter(typeof(DataConsumptionModesJsonConverter)), JsonPropertyName("dataConsumptionModeCode")]
    public DataConsumptionModes DataConsumptionMode { get; init; }
}
