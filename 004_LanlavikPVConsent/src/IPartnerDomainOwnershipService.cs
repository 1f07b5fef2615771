namespace Lanlavik.PV.Consent
{
  /// <summary>
  /// Answers ownership with a plain bool, not a Result.
  /// </summary>
  public interface IPartnerDomainOwnershipService
  {
    /// <summary>
    /// Determine si le partenaire est owner du domaine.
    /// </summary>
    /// <param name="domainId">L'id du domaine dont on veut savoir s'il appartient au partenaire.</param>
    /// <param name="partnerId">L'id du partenaire.</param>
    Task<bool> IsOwnedAsync(int domainId, Guid partnerId, CancellationToken cancellationToken);
  }
}
