/*
 * Reads, without tracking, the action codes of a contract's details for one concept; a code
 * repeated across matching details comes back once, and no match gives an empty list.
 */
using Lanlavik.PV.Shared.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

public class ContractDetailRepository(ConsentDbContext dbContext) : ReadRepository<ConsentDbContext, ContractDetailEntity>(dbContext), IContractDetailRepository
{
    public Task<List<string>> GetActionCodesAsync(Guid contractId, string conceptId, CancellationToken cancellationToken)
    {
        return DbContext.ContractDetailActions.AsNoTracking()
            .Where(a => a.ContractDetail.ContractId == contractId && a.ContractDetail.ConceptId == conceptId)
            .Select(a => a.ActionCode)
            .Distinct()
            .ToListAsync(cancellationToken);
    }
}
