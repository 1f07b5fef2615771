/*
 * Reads contract detail entities, plus the action codes for one contract and concept,
 * asynchronously.
 */
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent
{
  public interface IContractDetailRepository : IReadRepository<ContractDetailEntity>
  {
    Task<List<string>> GetActionCodesAsync(Guid contractId, string conceptId, CancellationToken cancellationToken);
  }
}
