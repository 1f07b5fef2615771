/*
 * Fetches the incorporation modes of the query's domain, and is the strategy that the list handler
 * initializes and passes to the consent tool. Initialize must come first: it stores the query and
 * parses its contract code into ContractId, and Execute throws InvalidOperationException without
 * it. Concept is fixed to the variable catalog and the action to read.
 */
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes
{
    internal class GetIncorporationModesStrategy : IGetIncorporationModesStrategy
    {
        private readonly IInternalIncorporationModesAdapter _apiIncorporationModesAdapter;
        private GetIncorporationModesQuery? _query;

        private const Concept _concepId = Concept.VariableCatalog;

        public GetIncorporationModesStrategy(IInternalIncorporationModesAdapter apiIncorporationModesAdapter)
        {
            _apiIncorporationModesAdapter = apiIncorporationModesAdapter;
        }

        public void Initialize(GetIncorporationModesQuery query)
        {
            _query = query ?? throw new ArgumentNullException(nameof(query));
            ContractId = Guid.Parse(query.ContractCode);
        }

        public Guid ContractId { get; private set; }

        public Concept Concept => _concepId;

        public ActionStrategy ActionToRealize => ActionStrategy.Read;

        public IObjectParameter ObjectParameter => _query!;

        public PaginationParameter PaginationParameter => throw new NotImplementedException();

        public async Task<Result<IReadOnlyList<GetIncorporationModeResponse>>> Execute(StrategyFilter filter,
            CancellationToken cancellationToken = default)
        {
            if (_query is null)
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

            if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
                return new List<GetIncorporationModeResponse>();

            // Only DomainId is passed as a filter, so the contract code and user do not narrow the
            // lookup.
            var filtering = new GetIncorporationModesFilters { DomainId = _query.DomainId };
            var response = await _apiIncorporationModesAdapter.GetIncorporationModesAsync(filtering, cancellationToken);
            return response;
        }
    }
}
