using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;

/// <summary>
/// Only DomainId, AuthenticatedUserId and ContractCode must be set; omitted paging gives page 1 of
/// 50. Sort may be null or empty, and FromDateTime stays an unparsed string that nothing here
/// checks.
/// </summary>
public sealed record GetOtherSuppliesQuery : IObjectParameter, IHaveContractCode
{
    /// <summary>Identifier of authenticated Domain.</summary>
    public required int DomainId { get; init; }

    /// <summary>Identifier of authenticated User.</summary>
    public required Guid AuthenticatedUserId { get; init; }

    /// <summary>Contract code of the Authenticated user</summary>
    public required string ContractCode { get; init; }

    /// <summary>Page number</summary>
    public int Page { get; init; } = 1;

    /// <summary>Number of objects per page</summary>
    public int Limit { get; init; } = 50;

    /// <summary>Expression of sorting terms</summary>
    public string? Sort { get; init; } = string.Empty;

    /// <summary>
    /// <para>Upper bound for other supply deletion dates</para>
    /// <para>Não é o filtro de data máxima a pedir no PREVERRA, é um outro cutoff a adicionar na query</para>
    /// </summary>
    public string? FromDateTime { get; init; }
}
