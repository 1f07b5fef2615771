using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Ferti supply specific for activity response
/// </summary>
public sealed record GetActivityFerti : GetActivitySupply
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
    /// Worked fields fertilizer detail with created and required quantity
    /// </summary>
    public IEnumerable<GetActivityWorkedFieldFertiDetail> ListWorkedFieldDetail { get; init; } = [];
}
