/*
 * Reads partner domain ownerships without tracking: one partner's ownership in a domain, or the
 * ids of every partner owning a given domain.
 */
using Lanlavik.PV.Shared.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

public class PartnerDomainOwnershipRepository(ConsentDbContext dbContext) : ReadRepository<ConsentDbContext, PartnerDomainOwnershipEntity>(dbContext), IPartnerDomainOwnershipRepository
{
    public Task<PartnerDomainOwnershipEntity> GetPartnerDomain(Guid partnerId, int domainId, CancellationToken cancellationToken = default)
    {
        // Returns null when the partner owns nothing in that domain; SingleOrDefaultAsync throws
        // if more than one row matches.
        return DbSet.AsNoTracking().SingleOrDefaultAsync(o => o.PartnerId == partnerId && o.DomainId == domainId, cancellationToken);
    }

    public Task<List<Guid>> GetPartnerByDomainAsync(int domainId, CancellationToken cancellationToken = default)
    {
        return DbSet.AsNoTracking().Where(o => o.DomainId == domainId).Select(o => o.PartnerId).ToListAsync(cancellationToken);
    }
}
