/*
 * Requests a single harvest product by id within a domain, answered with the response type shared
 * with the product list.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProduct;

public sealed record GetHarvestProductQuery : IQuery<GetHarvestProductResponse>, IObjectParameter, IHaveContractCode
{
    public required Guid HarvestProductId { get; init; }

    public required int DomainId { get; init; }

    /// <summary>
    /// Not required and settable after creation, so it may start empty and be filled in later.
    /// </summary>
    public Guid AuthenticatedUserId { get; set; }

    public required string ContractCode { get; init; }
}
