/*
 * Validates a farm-labor lookup query, then hands the lookup to the consent tool. The consent tool
 * gets both a parameter set and the strategy, and its result is returned unchanged. The strategy
 * is initialized with the query first, because the parameters include the contract id it parses
 * there.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabor
{
    internal sealed class GetFarmLaborQueryHandler : IQueryHandler<GetFarmLaborQuery, GetFarmLaborResponse>
    {
        private readonly IConsentTool<GetFarmLaborResponse> _consentTools;
        private readonly IGetFarmLaborStrategy _strategy;
        private readonly IValidator<GetFarmLaborQuery> _validator;

        public GetFarmLaborQueryHandler(
            IConsentTool<GetFarmLaborResponse> consentTools,
            IGetFarmLaborStrategy strategy,
            IValidator<GetFarmLaborQuery> validator)
        {
            _consentTools = consentTools;
            _strategy = strategy;
            _validator = validator;
        }

        public async Task<Result<GetFarmLaborResponse>> HandleAsync(
            GetFarmLaborQuery query,
            CancellationToken cancellationToken)
        {
            var validationResult = await _validator.ValidateAsync(query, cancellationToken);
            if (!validationResult.IsValid)
            {
                // When validation fails, the errors are returned without initializing the strategy
                // or calling the consent tool.
                return validationResult.ToErrors();
            }

            // This must run before the parameter object below is built. Until Initialize runs,
            // ContractId is still the default empty Guid.
            _strategy.Initialize(query);

            return await _consentTools.ExecuteAsync(new ConsentToolsQueryParameters
            {
                AuthenticatedUserId = query.UserId,
                DomainId = query.DomainId,
                ActionToRealize = _strategy.ActionToRealize,
                Concept = _strategy.Concept,
                ContractId = _strategy.ContractId
            }, _strategy, cancellationToken);
        }
    }
}
