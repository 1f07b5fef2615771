/*
 * Contract that fetches a Licence by application name, client id and domain id, with an optional
 * cancellation token.
 */
using Lanlavik.PV.Shared.Domain.Licence;

namespace Lanlavik.PV.Shared.Web.ClaimsTransformations;

public interface ILicenceService
{
    Task<Licence> Get(string applicationName, string clientId, int domainId,
        CancellationToken cancellationToken = default);
}
