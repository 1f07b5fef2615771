/*
 * Builds one flagged result for every pairing of a source item with a contract id, marking whether
 * a consent exists for that pair. MergeAsync takes the ids from the sources and asks the consent
 * adapter for consented records under the given concept type. It indexes the reply as (contract
 * id, instance id string) pairs. It then runs the projector on every source and contract pair with
 * the lookup result.
 */
using Lanlavik.PV.GeofoliaConsent.Consents;

namespace Lanlavik.PV.GeofoliaConsent.Business
{
    public class ConsentMerger
    {
        private readonly IConsentAdapter _consentAdapter;

        public ConsentMerger(IConsentAdapter consentAdapter)
        {
            _consentAdapter = consentAdapter;
        }


        public async Task<IReadOnlyList<TOutput>> MergeAsync<TSource, TOutput>
            (IEnumerable<Guid> contractIds, IEnumerable<TSource> sources, Func<TSource, Guid> getId, Func<TSource, Guid, bool, TOutput> projector, int conceptType, CancellationToken cancellationToken)
        {
            var ids = sources.Select(getId).ToList();
            // With no source ids or no contract ids, it returns an empty list without calling the
            // adapter.
            if (ids.Count == 0 || !contractIds.Any())
                return Array.Empty<TOutput>();

            // 1) get consents
            var res = await _consentAdapter.GetConsentedAsync(
                contractIds: contractIds,
                conceptInstanceIds: ids.Select(i => i.ToString()),
                conceptId: conceptType,
                cancellationToken: cancellationToken
            );

            // An adapter error is thrown as an exception instead of being returned as a result.
            if (res.IsError)
                throw new Exception("Erreur lors de la récupération des consentements");

            // The hash set makes each pair lookup constant time, and instance ids are matched as
            // strings, the same form sent to the adapter.
            var indexed = res.Value
                .Select(c => (c.ContractId, c.ConceptInstanceId))
                .ToHashSet();

            // 2) projection (2 dimensions : contractId x id)
            return sources
                .SelectMany(source =>
                {
                    var id = getId(source).ToString();
                    // Output is grouped by source, then by contract order, so 2 sources and 3
                    // contracts yield 6 items.
                    return contractIds.Select(contractId =>
                    {
                        var isConsent = indexed.Contains((contractId, id));
                        return projector(source, contractId, isConsent);
                    });
                })
                .ToList()
                .AsReadOnly();
        }
    }
}
