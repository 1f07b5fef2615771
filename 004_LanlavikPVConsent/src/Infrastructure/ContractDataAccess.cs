/*
 * Reads and writes contracts with their details and each detail's action codes. Reads start from
 * ContractsWithDetails without tracking and map entities to Contract in memory. Writes build
 * entities from a Contract with new ids and save through SaveChanges, while DeleteContract removes
 * rows through bulk statements.
 */
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Consent.Infrastructure;

/// <summary>
/// Contracts of the caller's domain with their details and action codes, over EF Core.
/// </summary>
public class ContractDataAccess(ConsentDbContext dbContext) : IContractDataAccess
{
    /// <summary>
    /// A property, so every read starts from a fresh untracked query that already loads the details
    /// and their actions.
    /// </summary>
    private IQueryable<ContractEntity> ContractsWithDetails =>
        dbContext.Contracts.AsNoTracking().Include(c => c.ContractDetails).ThenInclude(d => d.ContractDetailActions);

    public List<Contract> GetContract(ContractEntityParameter parameters = null)
    {
        var query = ContractsWithDetails;
        // A null parameters object returns every contract, and so does one with all flags off.
        if (parameters is not null)
        {
            // Each filter counts only when its flag is set.
            if (parameters.PartnerId.UseForDataAccess)
            {
                var partnerId = parameters.PartnerId.PartnerId;
                query = query.Where(c => c.PartnerId == partnerId);
            }
            if (parameters.ContractName.UseForDataAccess)
            {
                var name = parameters.ContractName.ContractName;
                query = query.Where(c => c.Name == name);
            }
            if (parameters.ContractId.UseForDataAccess)
            {
                var contractId = parameters.ContractId.ContractId;
                query = query.Where(c => c.Id == contractId);
            }
        }

        // Sorted oldest first by CreationTime in SQL; AsEnumerable makes ToContract run in memory
        // on the loaded rows.
        return query.OrderBy(c => c.CreationTime).AsEnumerable().Select(c => c.ToContract()).ToList();
    }

    public List<Contract> GetContracts(List<Guid> contractIds)
    {
        // No order is applied and ids without a contract are skipped; an empty list gives an empty
        // result.
        return ContractsWithDetails.Where(c => contractIds.Contains(c.Id)).AsEnumerable().Select(c => c.ToContract()).ToList();
    }

    public Contract Add(Guid partnerId, Contract contract)
    {
        // The domain comes from the context, not from the caller, and is stamped on the contract,
        // its details and their actions alike.
        var domainId = dbContext.DomainId;
        var contractEntity = new ContractEntity
        {
            Id = Guid.NewGuid(),
            PartnerId = partnerId,
            DomainId = domainId,
            CreationTime = DateTime.UtcNow,
            ExpirationTime = contract.ExpiryDate,
            Description = contract.Description,
            Name = contract.Name,
            Version = contract.Version,
        };
        // The details hang off the navigation, so the single SaveChanges below inserts the
        // contract, its details and their actions together.
        contractEntity.ContractDetails = ToDetailEntities(contractEntity.Id, domainId, contract.Details);

        dbContext.Contracts.Add(contractEntity);
        dbContext.SaveChanges();
        return contractEntity.ToContract();
    }

    public Contract Update(Guid contractId, Contract contract)
    {
        // Loaded with tracking so the stored details can be removed; Single throws when no
        // contract has this id.
        var contractEntity = dbContext.Contracts
            .Include(c => c.ContractDetails).ThenInclude(d => d.ContractDetailActions)
            .Single(c => c.Id == contractId);

        contractEntity.Name = contract.Name;
        contractEntity.Description = contract.Description;
        contractEntity.Version = contract.Version;
        contractEntity.ExpirationTime = contract.ExpiryDate;
        contractEntity.ModificationTime = DateTime.UtcNow;

        // The details given replace the stored ones, with their action codes.
        dbContext.ContractDetails.RemoveRange(contractEntity.ContractDetails);
        // The removal is saved before the new details are added and saved; the contract fields
        // changed above go out with this first save.
        dbContext.SaveChanges();
        dbContext.ContractDetails.AddRange(ToDetailEntities(contractId, contractEntity.DomainId, contract.Details));
        dbContext.SaveChanges();
        return contractEntity.ToContract();
    }

    public HashSet<string> GetActionCodes()
    {
        // Returns every action code once, however many rows hold it.
        return dbContext.Actions.AsNoTracking().Select(a => a.Code).ToHashSet();
    }

    public void DeleteContract(Guid contractId)
    {
        // A contract outside the caller's domain is left alone, its consents too. Consents have no
        // foreign key to their contract: they go first; details and action codes follow the
        // contract through their foreign keys.
        if (!dbContext.Contracts.Any(c => c.Id == contractId))
            return;

        dbContext.Consents.Where(c => c.ContractId == contractId).ExecuteDelete();
        dbContext.Contracts.Where(c => c.Id == contractId).ExecuteDelete();
    }

    private static List<ContractDetailEntity> ToDetailEntities(Guid contractId, int domainId, ContractDetail[] details)
    {
        // Null details give no details and null codes give no actions; Distinct keeps one action
        // per code, so read, read, write make two rows, each keyed to its detail's new id.
        return (details ?? Array.Empty<ContractDetail>()).Select(detail =>
        {
            var detailId = Guid.NewGuid();
            return new ContractDetailEntity
            {
                Id = detailId,
                ContractId = contractId,
                DomainId = domainId,
                Name = detail.Name,
                Description = detail.Description,
                ConceptId = detail.ConceptId,
                ContractDetailActions = (detail.ConceptActionCodes ?? Array.Empty<string>()).Distinct()
                    .Select(code => new ContractDetailActionEntity { ContractDetailId = detailId, ActionCode = code, DomainId = domainId })
                    .ToList(),
            };
        }).ToList();
    }
}
