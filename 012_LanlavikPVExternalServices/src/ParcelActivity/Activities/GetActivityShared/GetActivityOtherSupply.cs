using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Supply type to manage other common data for activity response
/// </summary>
public sealed record GetActivityOtherSupply : GetActivitySupply
{
    /// <summary>
    /// Referential supply ID
    /// </summary>
    public Guid? ReferentialSupplyId { get; init; }

    /// <summary>
    /// Referential supply name
    /// </summary>
    public string? ReferentialSupplyName { get; init; }

    /// <summary>
    /// All ditributions of product for a worked field
    /// </summary>
    public IEnumerable<GetActivityWorkedFieldDetail> ListWorkedFieldDetail { get; init; } = [];
}
