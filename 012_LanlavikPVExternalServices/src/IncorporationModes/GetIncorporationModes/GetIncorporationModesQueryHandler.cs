/*
 * Handles a request to list incorporation modes. It validates the query, initializes the list
 * strategy with it, and then passes the strategy to the consent tool, which gets the final result
 * from it. Validation failures are returned as error results before the strategy is touched.
 * Initialize must run before the consent parameters are built, because it is the only place
 * ContractId is set.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.ErrorHandler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes
{
    internal sealed class GetIncorporationModesQueryHandler : IQueryHandler<GetIncorporationModesQuery, IReadOnlyList<GetIncorporationModeResponse>>
    {
        private readonly IConsentTool<IReadOnlyList<GetIncorporationModeResponse>> _consentTools;
        private readonly IGetIncorporationModesStrategy _incorporationModesStrategy;
        private readonly IValidator<GetIncorporationModesQuery> _validator;

        public GetIncorporationModesQueryHandler(IConsentTool<IReadOnlyList<GetIncorporationModeResponse>> consentTools,
            IGetIncorporationModesStrategy strategy, IValidator<GetIncorporationModesQuery> validator)
        {
            _consentTools = consentTools;
            _incorporationModesStrategy = strategy;
            _validator = validator;
        }

        public async Task<Result<IReadOnlyList<GetIncorporationModeResponse>>> HandleAsync(GetIncorporationModesQuery query, CancellationToken cancellationToken)
        {
            var validationResult = await _validator.ValidateAsync(query, cancellationToken);
            // The early return means Initialize only sees queries that have passed the
            // contract-code rules, so the Guid parse there is not reached with a code those rules
            // reject.
            if (!validationResult.IsValid) return validationResult.ToErrors();

            _incorporationModesStrategy.Initialize(query);
            var consentToolsParameters = new ConsentToolsQueryParameters
            {
                AuthenticatedUserId = query.UserId,
                DomainId = query.DomainId,
                ActionToRealize = _incorporationModesStrategy.ActionToRealize,
                Concept = _incorporationModesStrategy.Concept,
                ContractId = _incorporationModesStrategy.ContractId
            };
            // The consent tool receives the strategy itself, so the StrategyFilter that Execute is
            // given comes from the tool, not from this handler.
            var response = await _consentTools.ExecuteAsync(consentToolsParameters, _incorporationModesStrategy, cancellationToken);
            return response;
        }
    }
}
