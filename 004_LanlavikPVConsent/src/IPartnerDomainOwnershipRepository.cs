/*
 * Reads partner–domain ownership entities: one partner's entry for a domain, or the partner ids
 * tied to a domain.
 */
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent
{
  public interface IPartnerDomainOwnershipRepository : IReadRepository<PartnerDomainOwnershipEntity>
  {
    Task<PartnerDomainOwnershipEntity> GetPartnerDomain(Guid partnerId, int domainId, CancellationToken cancellationToken = default);
    Task<List<Guid>> GetPartnerByDomainAsync(int domainId, CancellationToken cancellationToken = default);
  }
}
