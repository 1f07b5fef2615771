using System.Threading;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent
{
  /// <summary>
  /// Resolves which partner a given domain belongs to.
  /// </summary>
  public interface IDomainService
  {
    /// <summary>
    /// Récupère le partenaire définit par domaine donné.
    /// </summary>
    /// <returns>DomainPartner contenant l'id du partenaire.</returns>
    Task<Result<DomainPartner>> GetDomainPartnerAsync(int domainId, CancellationToken cancellationToken);
  }
}
