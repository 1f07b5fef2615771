/*
 * Handles a single-unit query by validating it, priming the strategy with it, then passing consent
 * parameters and the strategy to the consent tool, which returns the unit or an error result.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Units.GetUnit;

internal class GetUnitQueryHandler(
    IConsentTool<GetUnitResponse> consentTools,
    IGetUnitStrategy strategy,
    IValidator<GetUnitQuery> validator)
    : IGetUnitQueryHandler
{
    public async Task<Result<GetUnitResponse>> Handle(GetUnitQuery query, CancellationToken cancellationToken)
    {
        // Validate
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // An invalid query returns its errors here, before the strategy parses the contract
            // code.
            return validationResult.ToErrors();
        }

        // Must come before building the parameters: ContractId is read from the strategy and only
        // Initialize sets it.
        strategy.Initialize(query);

        var result = await consentTools.ExecuteAsync(new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = GetUnitStrategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        }, strategy, cancellationToken);

        return result;
    }
}
