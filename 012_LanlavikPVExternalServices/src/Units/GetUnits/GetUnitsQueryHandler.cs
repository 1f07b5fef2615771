/*
 * Handles a unit-list query the same way as the single-unit path: validate, initialize the
 * strategy, then let the consent tool run it, producing a paginated list of units or an error
 * result.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Units.GetUnits;

internal class GetUnitsQueryHandler(
    IConsentTool<IPaginationOffset<GetUnitResponse>> consentTools,
    IGetUnitsStrategy strategy,
    IValidator<GetUnitsQuery> validator)
    : IGetUnitsQueryHandler
{
    public async Task<Result<IPaginationOffset<GetUnitResponse>>> Handle(GetUnitsQuery query,
        CancellationToken cancellationToken)
    {
        // Validate
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Validation failures return as errors before the strategy is touched.
            return validationResult.ToErrors();
        }

        // ContractId used below is only set by Initialize, so this call must precede building the
        // parameters.
        strategy.Initialize(query);

        var result = await consentTools.ExecuteAsync(new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = GetUnitsStrategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        }, strategy, cancellationToken);

        return result;
    }
}
