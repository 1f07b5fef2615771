/*
 * Reads one incorporation mode by its id, after a domain consent check. Callers must first call
 * Initialize, which stores the query and parses its contract code into ContractId. Concept,
 * ActionToRealize, ContractId and ObjectParameter then describe the request for consent, and
 * Execute uses the stored query. The instance holds per-query state, so queries that share one
 * instance overwrite each other's query and ContractId.
 */
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationMode;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes
{
    internal class GetIncorporationModeStrategy : IGetIncorporationModeStrategy
    {
        private readonly IInternalIncorporationModesAdapter _apiIncorporationModesAdapter;
        private GetIncorporationModeQuery? _query;

        private const Concept _concepId = Concept.VariableCatalog;

        public GetIncorporationModeStrategy(IInternalIncorporationModesAdapter apiIncorporationModesAdapter)
        {
            _apiIncorporationModesAdapter = apiIncorporationModesAdapter;
        }

        public void Initialize(GetIncorporationModeQuery query)
        {
            _query = query ?? throw new ArgumentNullException(nameof(query));
            // Guid.Parse throws FormatException when ContractCode is not a GUID, and
            // ArgumentNullException when it is null.
            ContractId = Guid.Parse(query.ContractCode);
        }

        public Guid ContractId { get; private set; }

        public Concept Concept => _concepId;

        public ActionStrategy ActionToRealize => ActionStrategy.Read;

        /// <summary>
        /// The null-forgiving operator hides the uninitialized case, so a read before Initialize
        /// returns null.
        /// </summary>
        public IObjectParameter ObjectParameter => _query!;

        public PaginationParameter PaginationParameter => throw new NotImplementedException();

        public async Task<Result<GetIncorporationModeResponse>> Execute(StrategyFilter filter,
            CancellationToken cancellationToken = default)
        {
            if (_query is null)
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

            // Forbidden consent returns a Forbidden error result, not an exception, while the list
            // strategy returns an empty list in the same case.
            if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
                return Error.Forbidden("Error.Forbidden", "A forbidden error has occurred.");

            // The adapter's result, whether success or error, is returned unchanged.
            var response = await _apiIncorporationModesAdapter.GetIncorporationModeByIdAsync(_query.IncorporationModeId, cancellationToken);
            return response;
        }
    }
}
