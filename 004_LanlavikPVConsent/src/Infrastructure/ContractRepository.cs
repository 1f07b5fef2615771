/*
 * Reads a partner's contracts oldest first, with their details and detail actions loaded without
 * tracking, then maps each to Contract after the list is loaded; a partner with no contracts gets
 * an empty list.
 */
using Lanlavik.PV.Shared.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

public class ContractRepository(ConsentDbContext dbContext) : ReadRepository<ConsentDbContext, ContractEntity>(dbContext), IContractRepository
{
    public async Task<List<Contract>> GetContractsWithDetailsAsync(Guid partnerId, CancellationToken cancellationToken = default)
    {
        var contracts = await DbSet.AsNoTracking()
            .Include(c => c.ContractDetails).ThenInclude(d => d.ContractDetailActions)
            .Where(c => c.PartnerId == partnerId)
            .OrderBy(c => c.CreationTime)
            .ToListAsync(cancellationToken);
        return contracts.Select(c => c.ToContract()).ToList();
    }
}
