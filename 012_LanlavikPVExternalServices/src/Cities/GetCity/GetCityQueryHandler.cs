/*
 * Handles a single-city query. It validates the query and returns the failures without touching
 * the strategy. If the query is valid, it initializes the strategy and hands the consent tool the
 * request parameters together with the strategy.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Cities.GetCity;

internal class GetCityQueryHandler: IGetCityQueryHandler
{
    private readonly IConsentTool<GetCityResponse> _consentTools;
    private readonly IGetCityStrategy _getCityStrategy;
    private readonly IValidator<GetCityQuery> _getCityQueryValidator;

    public GetCityQueryHandler(IConsentTool<GetCityResponse> consentTools, IGetCityStrategy strategy,
        IValidator<GetCityQuery> validator)
    {
        _consentTools = consentTools;
        _getCityStrategy = strategy;
        _getCityQueryValidator = validator;
    }

    public async Task<Result<GetCityResponse>> Handle(GetCityQuery query, CancellationToken cancellationToken)
    {
        var result = await _getCityQueryValidator.ValidateAsync(query, cancellationToken);
        if (!result.IsValid)
        {
            // Validation failures end the call here, so an invalid ContractCode never reaches
            // Guid.Parse inside Initialize.
            return result.ToErrors();
        }

        // Must come before the parameters below are built, because ContractId is only set here.
        // Skipping it would also make the strategy's Execute throw.
        _getCityStrategy.Initialize(query);

        return await _consentTools.ExecuteAsync(new ConsentToolsQueryParameters
        {
            AuthenticatedUserId = query.AuthenticatedUserId,
            DomainId = query.DomainId,
            ActionToRealize = _getCityStrategy.ActionToRealize,
            Concept = _getCityStrategy.Concept,
            ContractId = _getCityStrategy.ContractId,
        }, _getCityStrategy, cancellationToken);
    }
}
