namespace Lanlavik.PV.Shared.Domain.Licence;

/// <summary>
/// The licence of a client application for one domain.
/// </summary>
public sealed class Licence
{
    public string ApplicationName { get; init; } = "";

    public string ClientId { get; init; } = "";

    public int DomainId { get; init; }

    /// <summary>
    /// End of the licence (UTC); null for a licence without end.
    /// </summary>
    public DateTime? ExpiryDate { get; init; }

    public bool IsExpired(DateTime utcNow) => ExpiryDate is { } expiry && expiry <= utcNow;
}
