using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Asks the ACL service about the authenticated user.
/// </summary>
public interface IACLAdapter
{
    /// <summary>
    /// The partner the authenticated user works for and the user's consumption mode.
    /// </summary>
    Task<Result<UserPartner>> GetPartnerFromAutenticatedUserAsync(CancellationToken cancellationToken = default);
}
