/*
 * Query for one specification: carries the caller, domain and contract code, plus the
 * SpecificationId that InternalSpecificationsFilters.Create copies into its filter.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecification;

public sealed record GetSpecificationQuery : IObjectParameter, IHaveContractCode
{
    /// <inheritdoc />
    public required Guid AuthenticatedUserId { get; init; }

    /// <inheritdoc />
    public required int DomainId { get; init; }

    /// <inheritdoc />
    public required string ContractCode { get; init; }

    public required Guid SpecificationId { get; init; }
}
