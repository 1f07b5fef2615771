/*
 * Reads the domain id from the current request's user; with no HttpContext or no user, it returns
 * a NotFound error instead of calling GetDomainId.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Microsoft.AspNetCore.Http;

namespace Lanlavik.PV.Shared.Domains;

public sealed class DomainProvider(IHttpContextAccessor httpContextAccessor) : IDomainProvider
{
    public Result<int> GetDomainId()
    {
        var user = httpContextAccessor.HttpContext?.User;
        if (user is null)
            return Error.NotFound("DomainId.NotFound", "Claim 'DomainId' not found.");
        return user.GetDomainId();
    }
}
