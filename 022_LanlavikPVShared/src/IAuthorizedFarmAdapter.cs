namespace Lanlavik.PV.Shared;

/// <summary>
/// Asks the Right service which farms a user may work on.
/// </summary>
public interface IAuthorizedFarmAdapter
{
    Task<IEnumerable<AuthorizedFarm>> GetAuthorizedFarmsByUserIdAsync(Guid userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The farms of the authenticated caller.
    /// </summary>
    Task<IEnumerable<AuthorizedFarm>> GetAuthorizedFarmsAsync(CancellationToken cancellationToken = default);
}
