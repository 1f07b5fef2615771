/*
 * Reads contract entities and loads one partner's contracts, details included, asynchronously.
 */
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent
{
  public interface IContractRepository : IReadRepository<ContractEntity>
  {
    Task<List<Contract>> GetContractsWithDetailsAsync(Guid partnerId, CancellationToken cancellationToken = default);
  }
}
