/*
 * Writes consents, each identified by contract, concept, domain and concept instance, through EF
 * Core bulk statements and explicit transactions. UpdateAsync moves one consent's validity window.
 * Both size-named merges replace a contract's consents through ReplaceAsync, and MergeAsync
 * applies removals and then additions inside one transaction.
 */
using Lanlavik.PV.Shared.Repositories;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

/// <summary>
/// Consents over EF Core. Updates and merges write at once, as their callers do not save.
/// </summary>
public class ConsentRepository(ConsentDbContext dbContext) : GenericRepository<ConsentDbContext, ConsentEntity>(dbContext), IConsentRepository
{
    public async Task<Consent> UpdateAsync(Consent consent, CancellationToken cancellationToken)
    {
        // Runs as one UPDATE in the database without loading or tracking rows, and only
        // StartingTime and ExpiryTime change; when no row matches, nothing is written and the
        // given consent is still returned.
        await DbSet.Where(c => c.ContractId == consent.ContractId && c.ConceptId == consent.ConceptId
                && c.DomainId == consent.DomainId && c.ConceptInstanceId == consent.ConceptInstanceId)
            .ExecuteUpdateAsync(s => s
                .SetProperty(c => c.StartingTime, consent.StartingTime)
                .SetProperty(c => c.ExpiryTime, consent.ExpiryTime), cancellationToken);
        return consent;
    }

    /// <summary>
    /// Takes the same path as MergeForLargeDataSizeAsync; the data size does not change the
    /// behaviour.
    /// </summary>
    public Task<List<ConsentEntity>> MergeForSmallDataSizeAsync(Guid contractId, int domainId, List<ConsentEntity> consents, CancellationToken cancellationToken)
    {
        return ReplaceAsync(contractId, domainId, consents, cancellationToken);
    }

    public Task<List<ConsentEntity>> MergeForLargeDataSizeAsync(Guid contractId, int domainId, List<ConsentEntity> consents, CancellationToken cancellationToken)
    {
        return ReplaceAsync(contractId, domainId, consents, cancellationToken);
    }

    /// <summary>
    /// The consents given become the contract's consents in the domain: the others are withdrawn.
    /// </summary>
    private async Task<List<ConsentEntity>> ReplaceAsync(Guid contractId, int domainId, List<ConsentEntity> consents, CancellationToken cancellationToken)
    {
        // The delete and the inserts share this transaction; leaving before CommitAsync disposes
        // it uncommitted, which rolls it back so the old consents stay.
        await using var transaction = await DbContext.Database.BeginTransactionAsync(cancellationToken);
        // An empty consents list therefore leaves the contract with no consents in the domain.
        await DbSet.Where(c => c.ContractId == contractId && c.DomainId == domainId).ExecuteDeleteAsync(cancellationToken);
        DbSet.AddRange(consents);
        await DbContext.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        return consents;
    }

    /// <summary>
    /// Withdraws the consents of toDelete, then gives those of toAdd (a consent already given gets
    /// the validity window of toAdd).
    /// </summary>
    public async Task<Result> MergeAsync(int domainId, List<ConsentEntity> toAdd, List<ConsentEntity> toDelete, CancellationToken cancellationToken)
    {
        await using var transaction = await DbContext.Database.BeginTransactionAsync(cancellationToken);

        // Issues one DELETE per contract and concept pair. Example: (C1,K1,i1), (C1,K1,i2) and
        // (C1,K2,i3) give two statements, K1 with [i1, i2] and K2 with [i3].
        foreach (var group in toDelete.GroupBy(c => (c.ContractId, c.ConceptId)))
        {
            var (contractId, conceptId) = group.Key;
            var instanceIds = group.Select(c => c.ConceptInstanceId).Distinct().ToList();
            await DbSet.Where(c => c.ContractId == contractId && c.ConceptId == conceptId && c.DomainId == domainId
                    && instanceIds.Contains(c.ConceptInstanceId))
                .ExecuteDeleteAsync(cancellationToken);
        }

        // The deletes have already run, so an instance in both lists is not found below and is
        // added anew.
        foreach (var group in toAdd.GroupBy(c => (c.ContractId, c.ConceptId)))
        {
            var (contractId, conceptId) = group.Key;
            var instanceIds = group.Select(c => c.ConceptInstanceId).Distinct().ToList();
            // Loaded with tracking, so the changes made to stored are written by the
            // SaveChangesAsync below.
            var existing = await DbSet.Where(c => c.ContractId == contractId && c.ConceptId == conceptId && c.DomainId == domainId
                    && instanceIds.Contains(c.ConceptInstanceId))
                .ToDictionaryAsync(c => c.ConceptInstanceId, cancellationToken);

            // Duplicate instances in toAdd collapse to the last one in list order.
            foreach (var consent in group.GroupBy(c => c.ConceptInstanceId).Select(g => g.Last()))
            {
                if (existing.TryGetValue(consent.ConceptInstanceId, out var stored))
                {
                    stored.StartingTime = consent.StartingTime;
                    stored.ExpiryTime = consent.ExpiryTime;
                }
                else
                {
                    DbSet.Add(consent);
                }
            }
        }

        // One save covers all updates and inserts, and an exception before CommitAsync rolls back
        // the deletes too; Success is the only result returned.
        await DbContext.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        return Result.Success();
    }
}
