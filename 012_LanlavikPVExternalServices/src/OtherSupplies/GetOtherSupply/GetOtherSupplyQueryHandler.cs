/*
 * Answers a request for one other supply. The query is validated first, then handed to the
 * strategy, which derives the contract, concept and action. Those values and the query's domain
 * and user go into a consent-tool parameter set, and the consent tool receives that set together
 * with the strategy and returns the result.
 */
using FluentValidation;

using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply
{
    internal class GetOtherSupplyQueryHandler : IGetOtherSupplyQueryHandler
    {
        private readonly IConsentTool<GetOtherSupplyResponse> consentTools;
        private readonly IGetOtherSupplyStrategy strategy;
        private readonly IValidator<GetOtherSupplyQuery> validator;

        public GetOtherSupplyQueryHandler(IConsentTool<GetOtherSupplyResponse> consentTools, IGetOtherSupplyStrategy strategy, IValidator<GetOtherSupplyQuery> validator)
        {
            this.consentTools = consentTools;
            this.strategy = strategy;
            this.validator = validator;
        }

        public async Task<Result<GetOtherSupplyResponse>> Handle(GetOtherSupplyQuery query, CancellationToken cancellationToken)
        {
            // A failing query is returned as errors here, so the strategy is never initialized and
            // the consent tool is never called.
            var validationResult = await validator.ValidateAsync(query, cancellationToken);
            if (!validationResult.IsValid)
            {
                return validationResult.ToErrors();
            }

            // This must run before the filter is built, because ContractId is only set by
            // Initialize; Guid.Parse throws there if ContractCode is not a GUID.
            strategy.Initialize(query);

            var filter = new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize,
            };

            // The strategy itself is passed along, so the consent tool works with the same
            // initialized instance whose values built the filter.
            return await consentTools.ExecuteAsync(filter, strategy, cancellationToken);
        }
    }
}
