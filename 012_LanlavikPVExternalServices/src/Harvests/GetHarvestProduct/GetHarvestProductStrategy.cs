/*
 * Fetches one harvest product for a consent-checked request. The handler calls Initialize, which
 * stores the query and parses its contract code. The strategy then exposes the HarvestProducts
 * concept and the Read action for the consent check. Execute refuses a domain that the consent
 * filter forbids; otherwise it asks the internal adapter for the product by id and domain.
 */
using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProduct
{
    /// <summary>
    /// Strategy for getting a specific harvest product.
    /// </summary>
    internal class GetHarvestProductStrategy : IGetHarvestProductStrategy
    {
        private readonly IInternalHarvestProductsAdapter _apiHarvestProductsAdapter;
        /// <summary>
        /// This field is null until Initialize runs. ObjectParameter dereferences it with the
        /// null-forgiving operator, so reading that property earlier yields null.
        /// </summary>
        private GetHarvestProductQuery? _query;
        private const Concept _concept = Concept.HarvestProducts;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetHarvestProductStrategy"/> class.
        /// </summary>
        /// <param name="apiHarvestProductsAdapter">The API adapter for harvest products.</param>
        public GetHarvestProductStrategy(IInternalHarvestProductsAdapter apiHarvestProductsAdapter)
        {
            _apiHarvestProductsAdapter = apiHarvestProductsAdapter;
        }

        /// <inheritdoc/>
        public Guid ContractId { get; private set; }

        /// <inheritdoc/>
        public Concept Concept => _concept;

        /// <inheritdoc/>
        public new ActionStrategy ActionToRealize => ActionStrategy.Read;

        /// <inheritdoc/>
        public new IObjectParameter ObjectParameter => _query!;

        /// <inheritdoc/>
        public new PaginationParameter PaginationParameter => throw new NotImplementedException();

        /// <inheritdoc/>
        public void Initialize(GetHarvestProductQuery query)
        {
            // A null query is rejected here, so Execute can later rely on _query being set.
            _query = query ?? throw new ArgumentNullException(nameof(query));
            // Guid.Parse throws a FormatException if the code is not a valid GUID. The handler
            // validates the query first so that this call is reached only with a validated code.
            ContractId = Guid.Parse(query.ContractCode);
        }

        /// <inheritdoc/>
        public new async Task<Result<GetHarvestProductResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
        {
            // If Execute is called before Initialize, it throws instead of returning an error
            // Result.
            if (_query is null)
            {
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
            }

            // The domain rule is checked against the filter that the caller supplied. When it
            // forbids the domain, a Forbidden error comes back and the adapter is never called.
            if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            {
                return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
            }

            // The adapter's Result, whether a success or an error, is passed back as-is.
            return await _apiHarvestProductsAdapter.GetHarvestProductAsync(_query.HarvestProductId, _query.DomainId, cancellationToken);
        }
    }
}
