using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Seed or plant supply specific for activity response
/// </summary>
public sealed record GetActivitySeedPlant : GetActivitySupply
{
    /// <summary>
    /// SeedOrPlant code
    /// </summary>
    public string? SupplyCode { get; init; }

    /// <summary>
    /// List of all batch number
    /// </summary>
    public IEnumerable<string> BatchNumbers { get; init; } = [];

    /// <summary>
    /// Pmg value
    /// </summary>
    public decimal? Pmg { get; init; }

    /// <summary>
    /// Variety's referential Id of seed plant
    /// </summary>
    public Guid? VarietyReferentialId { get; init; }

    /// <summary>
    /// Variety's referential Name of seed plant
    /// </summary>
    public string? VarietyReferentialName { get; init; }

    /// <summary>
    /// Variety's PVI Id of seed plant
    /// </summary>
    public Guid VarietyId { get; init; }

    /// <summary>
    /// All ditributions of seed plant for a worked field
    /// </summary>
    public IEnumerable<GetActivityWorkedFieldDetail> ListWorkedFieldDetail { get; init; } = [];
}
