/*
 * Fetches a paged list of harvest products for a consent-checked request. Initialize stores the
 * query and parses its contract code. PaginationParameter and ObjectParameter both read the stored
 * query, so they should be read only after Initialize. Execute checks the domain against the
 * consent filter, then copies the domain, page, limit and sort into a HarvestProductsFilter for
 * the internal adapter.
 */
using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts
{
    /// <summary>
    /// Strategy for getting harvest products.
    /// </summary>
    internal class GetHarvestProductsStrategy : IGetHarvestProductsStrategy
    {
        private readonly IInternalHarvestProductsAdapter _apiHarvestProductsAdapter;
        /// <summary>
        /// This field is null until Initialize runs. The PaginationParameter getter dereferences it
        /// directly, so reading that property before Initialize throws.
        /// </summary>
        private GetHarvestProductsQuery? _query;
        private const Concept _concept = Concept.HarvestProducts;

        public GetHarvestProductsStrategy(IInternalHarvestProductsAdapter apiHarvestProductsAdapter)
        {
            _apiHarvestProductsAdapter = apiHarvestProductsAdapter;
        }

        /// <inheritdoc />
        public Guid ContractId { get; private set; }

        /// <inheritdoc />
        public Concept Concept => _concept;

        /// <inheritdoc />
        public new ActionStrategy ActionToRealize => ActionStrategy.Read;

        /// <inheritdoc />
        public new PaginationParameter PaginationParameter => new PaginationParameter(_query!.Page, _query.Limit, _query.Sort);

        /// <inheritdoc />
        public new IObjectParameter ObjectParameter => _query!;

        /// <inheritdoc />
        public void Initialize(GetHarvestProductsQuery query)
        {
            // A null query throws ArgumentNullException here, which keeps _query non-null for
            // everything that runs afterwards.
            _query = query ?? throw new ArgumentNullException(nameof(query));
            // ContractId is parsed here once and then read by the handler when it builds the
            // consent parameters.
            ContractId = Guid.Parse(query.ContractCode);
        }

        /// <inheritdoc />
        public new async Task<Result<IPaginationOffset<GetHarvestProductResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
        {
            // If Execute is called without Initialize, it throws InvalidOperationException instead
            // of returning an error Result.
            if (_query is null)
            {
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
            }

            // A forbidden domain produces a Forbidden error, and the adapter is not called.
            if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            {
                return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
            }

            // The paging values are copied unchanged. For example, Page 2, Limit 20 and Sort
            // "name" with DomainId 7 produce a filter holding exactly those four values.
            var harvestProductsFilter = new HarvestProductsFilter
            {
                DomainId = _query.DomainId,
                Limit = _query.Limit,
                Page = _query.Page,
                Sort = _query.Sort
            };

            // The adapter's paginated Result is returned as-is.
            return await _apiHarvestProductsAdapter.GetHarvestProductsAsync(harvestProductsFilter, cancellationToken);
        }
    }
}
