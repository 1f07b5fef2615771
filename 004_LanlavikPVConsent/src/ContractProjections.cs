namespace Lanlavik.PV.Consent;

public static class ContractProjections
{
    /// <summary>
    /// Business form of a stored contract: its details must be loaded with their action codes, else
    /// the contract comes out with no details.
    /// </summary>
    public static Contract ToContract(this ContractEntity contractEntity)
    {
        return new Contract
        {
            Id = contractEntity.Id,
            PartnerId = contractEntity.PartnerId,
            Name = contractEntity.Name,
            Description = contractEntity.Description,
            Version = contractEntity.Version,
            CreationDate = contractEntity.CreationTime,
            ExpiryDate = contractEntity.ExpirationTime,
            ModificationDate = contractEntity.ModificationTime,
            Details = (contractEntity.ContractDetails ?? new List<ContractDetailEntity>())
                .Select(detail => new ContractDetail
                {
                    Id = detail.Id,
                    Name = detail.Name,
                    Description = detail.Description,
                    ConceptId = detail.ConceptId,
                    ConceptActionCodes = (detail.ContractDetailActions ?? new List<ContractDetailActionEntity>())
                        .Select(action => action.ActionCode).ToArray(),
                })
                .ToArray(),
        };
    }
}
