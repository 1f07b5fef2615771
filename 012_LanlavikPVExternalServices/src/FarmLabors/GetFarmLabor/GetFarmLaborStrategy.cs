/*
 * Loads one farm labor by id through the internal adapter. Initialize stores the query and parses
 * its contract code, and Execute reads that stored query later, so each instance holds state for
 * one query. Execute first rejects a forbidden farm-group consent. It then asks the adapter for a
 * one-item page filtered by the query's id and domain, and maps an empty page to NotFound.
 */
using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabor
{
    internal class GetFarmLaborStrategy : IGetFarmLaborStrategy
    {
        private readonly IInternalFarmLaborsAdapter _apiFarmsAdapter;
        private GetFarmLaborQuery? _query;

        private const Concept _conceptId = Concept.FarmLabor;

        public GetFarmLaborStrategy(IInternalFarmLaborsAdapter apiFarmsAdapter)
        {
            _apiFarmsAdapter = apiFarmsAdapter;
        }

        public void Initialize(GetFarmLaborQuery query)
        {
            _query = query ?? throw new ArgumentNullException(nameof(query));
            // Guid.Parse throws when ContractCode is not a GUID string, so a bad code surfaces
            // here as an exception rather than a Result error.
            ContractId = Guid.Parse(query.ContractCode);
        }

        public Guid ContractId { get; private set; }

        public Concept Concept => _conceptId;
        public ActionStrategy ActionToRealize => ActionStrategy.Read;
        public IObjectParameter? ObjectParameter => _query;

        /// <summary>
        /// The page is fixed at page 1 with size 1, matching a lookup of a single record.
        /// </summary>
        public PaginationParameter PaginationParameter => new(1, 1, string.Empty);


        public async Task<Result<GetFarmLaborResponse>> Execute(
            StrategyFilter filter,
            CancellationToken cancellationToken = default)
        {
            if (_query is null)
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
            
            if(FarmGroupConsentRules.IsForbiddenFarmGroupConsent(filter))
                return FarmGroupConsentRules.ForbiddenConsent();

            var filtersToApply = new FarmLaborsFilters()
            {
                DomainId = _query.DomainId,
                FarmGroupIds = filter.FilterLoadingLevel != LoadingLevel.EmptyResponse ? filter.FarmGroupIds?.ToList() : [],
                Ids = [_query.Id],
                Page = 1,
                Limit = 1
            };

            var result = await _apiFarmsAdapter.GetFarmLaborsAsync(filtersToApply, cancellationToken);

            if (result.IsSuccess)
            {
                var firstResult = result.Value.Results.FirstOrDefault();

                // If the adapter succeeds but returns no rows, a NotFound error naming the
                // requested id is returned.
                return firstResult != null ? firstResult : Error.NotFound("FarmLabor.NotFound", $"FarmLabor with ID {_query.Id} does not exist.");

            }

            // Adapter failures are passed through with their original errors.
            return Result.Failure<GetFarmLaborResponse>(result.Errors);
        }
    }
}
