using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices;

#region Requests

/// <param name="AuthenticatedUserId">User authenticated requesting query (for security reasons)</param>
/// <param name="DomainId">Domain Id of concerned contract</param>
/// <param name="ContractId">Contract Identifier</param>
/// <param name="Concept">Product concept (PO, Wheat, Rape etc)</param>
/// <param name="ActionToRealize">action to realize</param>
public sealed record ConsentToolsQueryParameters
{
  /// <summary>
  /// Required forces assignment in the initializer, not a meaningful value.
  /// </summary>
  public required Guid AuthenticatedUserId { get; init; }

  public required Int32 DomainId { get; init; }

  public required Guid ContractId { get; init; }

  public required Concept Concept { get; init; }

  public required ActionStrategy ActionToRealize { get; init; }
}
#endregion Requests

#region Results
public sealed record ContractValidityWebDTO
{
  /// <summary>
  /// Defaults to false, so an unset result reads as invalid.
  /// </summary>
  public Boolean IsValid { get; init; }

  /// <summary>
  /// Record equality compares this list by reference, not by its items.
  /// </summary>
  public List<InvalidityReasonWebDTO>? InvalidityReasons { get; init; }
}

public sealed record InvalidityReasonWebDTO
{
  public String? Code { get; init; }

  public String? Message { get; init; }
}

#endregion Results
