/*
 * Handles a seed-plant read query by validating it, priming the strategy with it, then handing the
 * consent parameters and the strategy to the consent tool, whose result is returned as is.
 * Validation must come before Initialize, because Initialize parses the contract code and would
 * throw on a malformed one.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.SeedPlants;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;

internal class GetSeedPlantsQueryHandler : IGetSeedPlantsQueryHandler
{
    private readonly IConsentTool<IPaginationOffset<GetSeedPlantResponse>> _consentTools;
    private readonly IGetSeedPlantsStrategy _strategy;
    private readonly IValidator<GetSeedPlantsQuery> _validator;

    public GetSeedPlantsQueryHandler(
        IConsentTool<IPaginationOffset<GetSeedPlantResponse>> consentTools,
        IGetSeedPlantsStrategy strategy,
        IValidator<GetSeedPlantsQuery> validator)
    {
        _consentTools = consentTools;
        _strategy = strategy;
        _validator = validator;
    }

    public async Task<Result<IPaginationOffset<GetSeedPlantResponse>>> Handle(GetSeedPlantsQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Failed validation returns errors without touching the strategy or the consent tool.
            return validationResult.ToErrors();
        }

        _strategy.Initialize(query);

        // Contract id, concept and action are read from the strategy, so they are only meaningful
        // after Initialize.
        return await _consentTools.ExecuteAsync(new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = _strategy.ContractId,
            Concept = _strategy.Concept,
            ActionToRealize = _strategy.ActionToRealize
        }, _strategy, cancellationToken);
    }
}
