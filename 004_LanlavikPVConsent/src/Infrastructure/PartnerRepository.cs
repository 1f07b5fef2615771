/*
 * Reads partners without tracking, together with their e-mail addresses and domain ownerships,
 * either one by id or several by an id list.
 */
using Lanlavik.PV.Shared.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

public class PartnerRepository(ConsentDbContext dbContext) : GenericRepository<ConsentDbContext, PartnerEntity>(dbContext), IPartnerRepository
{
    /// <summary>
    /// A property, so each call starts a new query with the joins already included.
    /// </summary>
    private IQueryable<PartnerEntity> PartnersWithJoins =>
        DbSet.AsNoTracking().Include(p => p.Mailadresses).Include(p => p.DomainOwnership);

    public Task<PartnerEntity> GetPartnerWithJoinsAsync(Guid partnerId, CancellationToken cancellationToken = default)
    {
        // Returns null when no partner has this id.
        return PartnersWithJoins.SingleOrDefaultAsync(p => p.Id == partnerId, cancellationToken);
    }

    /// <summary>
    /// No list means every partner.
    /// </summary>
    public Task<List<PartnerEntity>> GetPartnersWithJoinsAsync(List<Guid> partnerIds, CancellationToken cancellationToken = default)
    {
        var query = PartnersWithJoins;
        if (partnerIds is not null)
            query = query.Where(p => partnerIds.Contains(p.Id));
        // Sorted by Code; an empty list matches no partner.
        return query.OrderBy(p => p.Code).ToListAsync(cancellationToken);
    }
}
