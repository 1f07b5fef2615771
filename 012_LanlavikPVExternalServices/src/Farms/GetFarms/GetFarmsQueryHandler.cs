/*
 * Answers a paged farm-list query. It validates the query, initializes the list strategy, and
 * gathers the domain, user, contract, concept and read action into consent-tool parameters. It
 * returns the consent tool's paged result. Unlike the single-farm validators, this query's
 * validator requires no farm id; any farm narrowing comes later in the strategy from the filter.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarms;

internal class GetFarmsQueryHandler : IGetFarmsQueryHandler
{
    private readonly IConsentTool<IPaginationOffset<GetFarmResponse>> _consentTools;
    private readonly IGetFarmsStrategy _getFarmsStrategy;
    private readonly IValidator<GetFarmsQuery> _validator;

    public GetFarmsQueryHandler(
        IConsentTool<IPaginationOffset<GetFarmResponse>> consentTools,
        IGetFarmsStrategy strategy,
        IValidator<GetFarmsQuery> validator)
    {
        _consentTools = consentTools;
        _getFarmsStrategy = strategy;
        _validator = validator;
    }

    public async Task<Result<IPaginationOffset<GetFarmResponse>>> Handle(
        GetFarmsQuery query,
        CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        // Errors are returned before Initialize, which keeps Guid.Parse away from contract codes
        // that failed validation.
        if (!validationResult.IsValid) return validationResult.ToErrors();

        // ContractId is read just below and is only assigned here.
        _getFarmsStrategy.Initialize(query);

        var queryParams = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = _getFarmsStrategy.ContractId,
            Concept = _getFarmsStrategy.Concept,
            ActionToRealize = _getFarmsStrategy.ActionToRealize
        };
        return await _consentTools.ExecuteAsync(queryParams, _getFarmsStrategy, cancellationToken);
    }
}
