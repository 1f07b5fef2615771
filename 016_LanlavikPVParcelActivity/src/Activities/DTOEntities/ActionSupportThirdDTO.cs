/*
 * Immutable record linking a third party to an action's support within a domain, with optional
 * duration, order and quantity and an optional parent ActionSupportDTO.
 */
#nullable enable
using System;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record ActionSupportThirdDTO
{
    public Guid ActionId { get; init; }
    public Guid SupportId { get; init; }
    public Guid ThirdId { get; init; }
    public int DomainId { get; init; }
    public decimal? Duration { get; init; }
    public int? SupportOrder { get; init; }
    public decimal? Quantity { get; init; }
    public ActionSupportDTO? ActionSupport { get; init; }
}
