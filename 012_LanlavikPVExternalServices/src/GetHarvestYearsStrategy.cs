/*
 * Fetches the harvest-year list for a consent check, but only when the filter allows the requested
 * domain. HarvestYearService calls Initialize with the request parameters and then hands this
 * strategy to the consent tool. Execute later reads those parameters back from ObjectParameter and
 * checks the filter's domain list before calling the adapter.
 */
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices
{
    /// <summary>
    /// Strategy to get harvest years list by domain and language.
    /// </summary>
    internal class GetHarvestYearsStrategy : IGetHarvestYearsStrategy
    {
        private IHarvestYearAdapter _harvestYearAdapter;

        public GetHarvestYearsStrategy(IHarvestYearAdapter harvestYearAdapter)
        {
            _harvestYearAdapter = harvestYearAdapter;
        }

        public void Initialize(HarvestYearsParameters harvestYearParameters)
        {
            ObjectParameter = harvestYearParameters;
        }

        /// <summary>
        /// Pagination is not used here, and reading this property throws NotSupportedException.
        /// </summary>
        public PaginationParameter PaginationParameter => throw new NotSupportedException();

        public IObjectParameter ObjectParameter { get; set; } = null!;

        /// <summary>
        /// Executes the strategy.
        /// </summary>
        /// <param name="filter">Filter of the strategy.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Result of list of harvest years.</returns>
        public async Task<Result<List<HarvestYear>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
        {
            // Initialize must run first: before it, ObjectParameter is null, the cast yields null
            // and reading DomainId throws.
            var parameters = (HarvestYearsParameters)ObjectParameter;

            if (filter.DomainIds.Contains(parameters.DomainId))
            {
                return await _harvestYearAdapter.GetHarvestYearsAsync(cancellationToken);
            }
            else
            {
                // A domain outside the filter yields an empty list rather than an error.
                return new List<HarvestYear>();
            }
        }
    }
}
