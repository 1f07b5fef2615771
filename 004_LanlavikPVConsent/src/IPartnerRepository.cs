/*
 * Reads and writes partner entities via the shared repository interfaces, and loads one or several
 * partners with joined data.
 */
using Lanlavik.PV.Shared.Repositories;


namespace Lanlavik.PV.Consent
{
  public interface IPartnerRepository : IReadRepository<PartnerEntity>, IGenericRepository<PartnerEntity>
  {
    Task<PartnerEntity> GetPartnerWithJoinsAsync(Guid partnerId, CancellationToken cancellationToken = default);
    Task<List<PartnerEntity>> GetPartnersWithJoinsAsync(List<Guid> partnerIds, CancellationToken cancellationToken = default);
  }
}
