using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices;

#region Requests
/// <param name="AuthenticatedUserId">User authenticated requesting query (for security reasons)</param>
/// <param name="DomainId">Domain Id of concerned contract</param>
/// <param name="ContractCode">Contract code of the associated contract</param>
/// <param name="Concept">Product concept (PO, Wheat, Rape etc)</param>
/// <param name="ActionToRealize">action to realize</param>
public sealed record HarvestYearsParameters : IHaveContractCode, IObjectParameter
{
  public required Guid AuthenticatedUserId { get; init; }

  public required Int32 DomainId { get; init; }

  /// <summary>
  /// Identifies the contract by code, unlike ConsentToolsQueryParameters which uses a Guid;
  /// required does not reject null or empty values.
  /// </summary>
  public required String ContractCode { get; init; }

  public required Concept Concept { get; init; }

  public required ActionStrategy ActionToRealize { get; init; }
}
#endregion Requests
