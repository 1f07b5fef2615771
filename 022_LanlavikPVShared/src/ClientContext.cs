using System.Security.Claims;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Who calls: read from the claims of the authenticated user.
/// </summary>
public sealed class ClientContext
{
    public ClientContext(ClaimsPrincipal user)
    {
        UserId = user?.FindFirstValue("Id");
    }

    /// <summary>
    /// The "Id" claim, null when absent.
    /// </summary>
    public string? UserId { get; }
}
