using Lanlavik.PV.Shared.CacheEntities;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Consent;

/// <summary>
/// Keeps, for each user, the partners and consumption modes the user has worked under.
/// </summary>
public interface IPartnerUserConsentHelperFunctions
{
    /// <summary>
    /// Records that <paramref name="userId"/> works for the partner of
    /// <paramref name="consommationMode"/> with its consumption mode.
    /// </summary>
    Task<Result> AddUserPartnerConsommationModeAsync(Guid userId, UserPartnerConsommationMode consommationMode, CancellationToken cancellationToken = default);
}
