using FluentValidation;
using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;


namespace Lanlavik.PV.ExternalServices.Crops.GetCrops
{
    /// <summary>
    /// Strategy for reading crops through the consent flow. Initialize must run before Execute,
    /// because Execute throws while the query is unset.
    /// </summary>
    internal class GetCropsStrategy : IGetCropsStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetCropsStrategy"/> class.
        /// </summary>
        /// <param name="apiCropsAdapter">The adapter used to retrieve crops.</param>
        public GetCropsStrategy(IInternalCropsAdapter apiCropsAdapter)
        {
            _cropsAdapter = apiCropsAdapter;
        }

        /// <summary>
        /// Initializes the strategy with the specified query parameters.
        /// </summary>
        /// <param name="query">The query containing parameters for retrieving crops.</param>
        /// <exception cref="ArgumentNullException">Thrown when the query is null.</exception>
        public void Initialize(GetCropsQuery query)
        {
            _query = query ?? throw new ArgumentNullException(nameof(query));
            // Guid.Parse throws on a null or malformed contract code, so a query without a
            // contract code fails here rather than in Execute.
            ContractId = Guid.Parse(query.ContractCode);
        }

        /// <summary>
        /// Gets the contract identifier associated with the query.
        /// </summary>
        public Guid ContractId { get; private set; }

        /// <summary>
        /// Gets the domain concept for the crops strategy.
        /// </summary>
        public Concept Concept => Concept.Crops;

        /// <summary>
        /// Gets the action to realize for this strategy (read).
        /// </summary>
        public ActionStrategy ActionToRealize => ActionStrategy.Read;

        /// <summary>
        /// Gets the object parameter for this strategy.
        /// </summary>
        public IObjectParameter ObjectParameter => _query;

        /// <summary>
        /// Gets the pagination parameter for this strategy.
        /// </summary>
        public PaginationParameter PaginationParameter => new(_query.Page, _query.Limit, _query.Sort);

        /// <summary>
        /// Executes the crops strategy against the provided database query.
        /// </summary>
        /// <param name="filter">The database query containing filter and pagination information.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>A task representing the asynchronous operation with the result.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the strategy has not been initialized.</exception>
        public async Task<Result<IPaginationOffset<GetCropResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
        {
            if (_query is null)
            {
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
            }

            // The consent check runs before the adapter call so that a forbidden domain never
            // reaches the crops source.
            if (CropsConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            {
                return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
            }

            CropsFilters cropsFilters = new()
            {
                Limit = _query.Limit,
                Page = _query.Page,
                Sort = _query.Sort
            };

            // Only paging and sorting are passed on to the adapter. The domain, company, farm and
            // field ids in the filter are not forwarded.
            return await _cropsAdapter.GetCropsAsync(cropsFilters, cancellationToken);
        }

        private IInternalCropsAdapter _cropsAdapter;
        private GetCropsQuery? _query;
    }
}
