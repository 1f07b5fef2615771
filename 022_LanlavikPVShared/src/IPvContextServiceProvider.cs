using Lanlavik.PV.Shared.Connections;

namespace Lanlavik.PV.Shared;

/// <summary>
/// The PV context of the current call: the caller's domain and the connection to its databases.
/// </summary>
public interface IPvContextServiceProvider
{
    /// <summary>
    /// The DomainId claim of the current caller, or null outside a call or without the claim.
    /// </summary>
    int? DomainId { get; }

    /// <summary>
    /// The connection string of <paramref name="connectionType"/> for the caller's domain.
    /// </summary>
    string GetConnectionString(ConnectionType connectionType);
}
