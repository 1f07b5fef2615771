using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarietyById;

/// <summary>
/// This class is used to represent the query parameters
/// received through the endpoint and to be processed
/// in the handler.
/// </summary>
public sealed record GetVarietyByIdQuery : IQuery<Variety>, IHaveContractCode, IObjectParameter
{
    /// <summary>
    /// All four members are required, so an object initializer that leaves any of them out does not
    /// compile; none has a default.
    /// </summary>
    public required Guid AuthenticatedUserId { get; init; }
    public required int DomainId { get; init; }
    public required string ContractCode { get; init; }
    public required Guid VarietyId { get; init; }
}
