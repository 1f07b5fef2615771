/*
 * Immutable record holding one computed TFI result for a supply in an action's support, keyed by
 * action, support, supply and domain, with an optional parent ActionSupportSupplyDTO.
 */
#nullable enable
using System;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record ActionSupportSupplyTfiDTO
{
    public Guid ActionId { get; init; }
    public Guid SupportId { get; init; }
    public Guid SupplyId { get; init; }
    public int DomainId { get; init; }
    public int TfiComputedStateId { get; init; }
    public string? TfiId { get; init; }
    /// <summary>
    /// Nullable, so an absent result stays distinct from zero.
    /// </summary>
    public decimal? ComputedValue { get; init; }
    public string? SegmentCode { get; init; }
    public decimal? ReferentialDose { get; init; }
    public string? WarningCode { get; init; }
    public string? UnitCode { get; init; }
    public string? DigitalSignature { get; init; }
    public ActionSupportSupplyDTO? ActionSupportSupply { get; init; }
}
