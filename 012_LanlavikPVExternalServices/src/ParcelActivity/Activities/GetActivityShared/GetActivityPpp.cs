using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Ppp supply specific for activity response
/// </summary>
public sealed record GetActivityPpp : GetActivitySupply
{
    /// <summary>
    /// Supply code
    /// </summary>
    public string? SupplyCode { get; init; }

    /// <summary>
    /// Single ID code
    /// </summary>
    public string? SingleIdCode { get; init; }

    /// <summary>
    /// Target code
    /// </summary>
    public string? TargetCode { get; init; }

    /// <summary>
    /// Target name
    /// </summary>
    public string? TargetName { get; init; }

    /// <summary>
    /// Treatment kind ID
    /// </summary>
    public Guid? TreatmentKindId { get; init; }

    /// <summary>
    /// TreatmentKind name
    /// </summary>
    public string? TreatmentKindName { get; init; }

    /// <summary>
    /// TreatmentKind code
    /// </summary>
    public string? TreatmentKindCode { get; init; }

    /// <summary>
    /// Id of the referential supply
    /// </summary>
    public Guid? ReferentialSupplyId { get; init; }

    /// <summary>
    /// Name of the referential supply
    /// </summary>
    public string? ReferentialSupplyName { get; init; }

    /// <summary>
    /// Worked fields phytosanitary detail with created and required quantity
    /// </summary>
    public IEnumerable<GetActivityWorkedFieldPhytoDetail> ListWorkedFieldDetail { get; init; } = [];
}
