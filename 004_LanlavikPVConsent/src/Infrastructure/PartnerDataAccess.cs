/*
 * Loads, inserts, updates and deletes partners together with their e-mail addresses and domain
 * ownerships, returning BusinessResult values. It also finds the lowest free partner code and
 * checks for name clashes, and every write is saved at once.
 */
using Lanlavik.Data;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

/// <summary>
/// Partners of the caller's domain with their extra e-mail addresses and owned domains, over EF Core.
/// </summary>
public class PartnerDataAccess(ConsentDbContext dbContext) : IPartnerDataAccess
{
    public BusinessResult<List<Partner>> Load(List<Guid> partnerIds)
    {
        var query = dbContext.Partners.AsNoTracking().Include(p => p.Mailadresses).Include(p => p.DomainOwnership).AsQueryable();
        // No list means every partner.
        if (partnerIds is not null)
            query = query.Where(p => partnerIds.Contains(p.Id));

        // Sorted by Code, with the mapping to Partner run in memory; an empty id list gives an
        // empty result.
        return new BusinessResult<List<Partner>>(query.OrderBy(p => p.Code).AsEnumerable().Select(p => p.ToPartner()).ToList());
    }

    /// <summary>
    /// The value is the number of partner rows deleted, 0 when no partner has this id.
    /// </summary>
    public BusinessResult<int> Delete(Guid id)
    {
        // E-mail addresses and owned domains follow the partner through their foreign keys.
        return new BusinessResult<int>(dbContext.Partners.Where(p => p.Id == id).ExecuteDelete());
    }

    /// <summary>
    /// Ids come from the given partners and the domain from the context; all partners go out in one
    /// SaveChanges.
    /// </summary>
    public BusinessResult Insert(List<Partner> partners)
    {
        var domainId = dbContext.DomainId;
        foreach (var partner in partners)
        {
            dbContext.Partners.Add(new PartnerEntity
            {
                Id = partner.Id,
                DomainId = domainId,
                Name = partner.Name,
                Code = partner.Code,
                Mailadresses = partner.ToMailEntity(),
                DomainOwnership = partner.ToDomainOwnerShipEntity(),
            });
        }

        dbContext.SaveChanges();
        return new BusinessResult();
    }

    public BusinessResult<short> GetMinCodeAvailable(List<short> codesUsed)
    {
        var result = new BusinessResult<short>();
        var used = codesUsed.ToHashSet();
        // Scans upward from 1 and returns the first unused code, so used {1, 2, 4} gives 3; the
        // loop stops before short.MaxValue, so only 1 through 32766 are tried.
        for (short code = 1; code < short.MaxValue; code++)
        {
            if (!used.Contains(code))
            {
                result.Value = code;
                return result;
            }
        }

        result.AddError(BusinessErrorKinds.Rule.InvalidLength, "No partner code is free.");
        return result;
    }

    public BusinessResult Update(Partner partner)
    {
        var result = new BusinessResult();
        var partnerEntity = dbContext.Partners.Include(p => p.Mailadresses).Include(p => p.DomainOwnership)
            .SingleOrDefault(p => p.Id == partner.Id);
        // An unknown partner gets this error and nothing is written.
        if (partnerEntity is null)
        {
            result.AddError(BusinessErrorKinds.DatabaseRef.PrimaryKeyError, "Partner doesn't exist");
            return result;
        }

        // The name, e-mail addresses and owned domains are replaced; the code stays.
        dbContext.Entry(partnerEntity).Property(p => p.Name).CurrentValue = partner.Name;
        dbContext.PartnerEmailAddresses.RemoveRange(partnerEntity.Mailadresses);
        dbContext.PartnerDomainOwnerships.RemoveRange(partnerEntity.DomainOwnership);
        // The removals are saved before the new addresses and ownerships are added, and the name
        // change goes out with this first save.
        dbContext.SaveChanges();
        dbContext.PartnerEmailAddresses.AddRange(partner.ToMailEntity());
        dbContext.PartnerDomainOwnerships.AddRange(partner.ToDomainOwnerShipEntity());
        dbContext.SaveChanges();
        return result;
    }

    public BusinessResult<bool> IsParnterNameAlreadyExist(Partner partner)
    {
        // The partner's own row is excluded by Id, so keeping its current name is not a clash.
        return new BusinessResult<bool>(dbContext.Partners.Any(p => p.Name == partner.Name && p.Id != partner.Id));
    }
}
