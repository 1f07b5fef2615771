/*
 * Holds the filter, paging and sort options for listing other supplies, defaulting to page 1, 50
 * per page and an empty sort.
 */
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;
using System;

namespace Lanlavik.PV.ExternalServices.OtherSupplies;

public record OtherSuppliesFilters : IPaginationRequest, ISortRequest
{
    public required int DomainId { get; init; }
    public int Page { get; init; } = 1;
    public int Limit { get; init; } = 50;
    public string Sort { get; init; } = string.Empty;
    public Guid? OtherSupplyId { get; init; }
    /// <summary>
    /// Unlike the other members, this and FarmGroupAttachmentLevel use set, so they can change
    /// after construction.
    /// </summary>
    public System.Collections.Generic.HashSet<Guid>? FarmGroupIds { get; set; }
    public LoadingLevel DomainAttachmentLevel { get; init; }
    public LoadingLevel FarmGroupAttachmentLevel { get; set; }
    public VisibilityFilter Visibility { get; init; }
    public string? FromDateTime { get; init; }
}
