/*
 * Declares consent storage: generic and read access over consent entities, an update that takes
 * the consent model, and merges. Some merges are keyed by contract and domain, with small and
 * large data-size variants; one works by domain with add and delete lists.
 */
using Lanlavik.PV.Shared.Entities;
using Lanlavik.PV.Shared.Repositories;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent;

public interface IConsentRepository : IGenericRepository<ConsentEntity>, IReadRepository<ConsentEntity>
{
    Task<Consent> UpdateAsync(Consent consent, CancellationToken cancellationToken);
    Task<List<ConsentEntity>> MergeForSmallDataSizeAsync(Guid contractId, int domainId, List<ConsentEntity> consents, CancellationToken cancellationToken);
    Task<List<ConsentEntity>> MergeForLargeDataSizeAsync(Guid contractId, int domainId, List<ConsentEntity> consents, CancellationToken cancellationToken);
    Task<Result> MergeAsync(int domainId, List<ConsentEntity> toAdd, List<ConsentEntity> toDelete, CancellationToken cancellationToken);
}
