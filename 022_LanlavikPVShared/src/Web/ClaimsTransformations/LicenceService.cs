using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Shared.Web.ClaimsTransformations;

/// <summary>
/// Finds the licence granted to a client application for a domain among the "Licences" settings
/// (a list of { ApplicationName, ClientId, DomainId, ExpiryDate }). No matching entry means no
/// licence: null is returned and the caller refuses the call.
/// </summary>
public sealed class LicenceService(IConfiguration configuration) : ILicenceService
{
    public const string SectionName = "Licences";

    public Task<Domain.Licence.Licence> Get(string applicationName, string clientId, int domainId, CancellationToken cancellationToken = default)
    {
        var licences = configuration.GetSection(SectionName).Get<List<Domain.Licence.Licence>>() ?? [];
        var licence = licences.FirstOrDefault(l =>
            string.Equals(l.ApplicationName, applicationName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(l.ClientId, clientId, StringComparison.Ordinal)
            && l.DomainId == domainId);
        return Task.FromResult(licence!);
    }
}
