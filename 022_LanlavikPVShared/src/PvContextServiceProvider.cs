using Lanlavik.PV.Shared.Connections;
using Lanlavik.PV.Shared.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Reads the domain from the claims of the current HTTP call and the connection strings from the
/// "ConnectionStrings" settings. A "{DomainId}" in a connection string is replaced by the caller's
/// domain, so each domain may have its own database; without it all domains share one.
/// </summary>
public sealed class PvContextServiceProvider(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : IPvContextServiceProvider
{
    public const string DomainIdPlaceholder = "{DomainId}";

    public int? DomainId
    {
        get
        {
            var user = httpContextAccessor.HttpContext?.User;
            if (user is null)
                return null;
            var domainId = user.GetDomainId();
            return domainId.IsSuccess ? domainId.Value : null;
        }
    }

    /// <exception cref="InvalidOperationException">No such connection string, or it needs a domain and the call has none.</exception>
    public string GetConnectionString(ConnectionType connectionType)
    {
        var connectionString = configuration.GetConnectionString(connectionType.ToString())
            ?? throw new InvalidOperationException($"The connection string '{connectionType}' is not configured.");

        if (!connectionString.Contains(DomainIdPlaceholder, StringComparison.Ordinal))
            return connectionString;

        var domainId = DomainId
            ?? throw new InvalidOperationException($"The connection string '{connectionType}' depends on the caller's domain, and the call has no DomainId claim.");
        return connectionString.Replace(DomainIdPlaceholder, domainId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal);
    }
}
