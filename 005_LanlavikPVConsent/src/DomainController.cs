using Asp.Versioning;

using Lanlavik.PV.Shared.ErrorHandler;

using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.Consent;

/// <summary>
/// Controller to get all available legal domains
/// </summary>
[Web.Http.Versioning.ApiVersionRange]
[ApiVersion("3.0")]
[Route("api/consent/v{version:apiVersion}/domain")]
public class DomainController : PV.Shared.PVServiceProviderController
{
    private IDomainService bo;

    /// <summary>
    /// Controller to get legal domains
    /// </summary>
    public DomainController(IDomainService domainService)
    {
        this.bo = domainService;
    }

    /// <summary>
    /// Finds the ownership partner id from the contextual domain id.
    /// </summary>
    /// <param name="id">The ownership domain id.</param>
    /// <returns>The matching ownership partner id or a no content response.</returns>
    [HttpGet]
    [Route("{id:int}/ownership-partner")]
    public async Task<ActionResult> GetPartnerIdFromDomainId([FromRoute] int id, CancellationToken cancellationToken)
    {
        // The service reports success with an optional warning, or failure, through Result; the
        // controller never throws for a missing domain itself.
        Result<DomainPartner> domainPartnerResult = await bo.GetDomainPartnerAsync(id, cancellationToken);

        // Success maps to 200 with the DTO and any warning; failure goes to Problem, so the
        // response shape depends on the service result.
        ActionResult result = domainPartnerResult.Match(
            (result, warning) => Ok(result.ToDTO(), warning),
            Problem
        );

        return result;
    }
}
