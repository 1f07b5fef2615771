using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Domains;

/// <summary>
/// The domain of the current caller.
/// </summary>
public interface IDomainProvider
{
    /// <summary>
    /// The DomainId claim of the caller; NotFound outside a call or without the claim, Validation
    /// when it is no number (as <see cref="Extensions.ClaimsPrincipalExtensions.GetDomainId"/>).
    /// </summary>
    Result<int> GetDomainId();
}
