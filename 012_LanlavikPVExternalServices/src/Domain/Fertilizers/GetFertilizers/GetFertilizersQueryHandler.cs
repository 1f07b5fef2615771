/*
 * Validates a fertilizer query, then runs it through the consent tool with a strategy that holds
 * state for this query. If validation fails, the errors are returned and nothing else runs. The
 * strategy must be initialized before its ContractId, Concept and ActionToRealize are read for the
 * consent request. That same initialized instance is then passed to the consent tool along with
 * the request.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using System.Text.Json;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;

internal class GetFertilizersQueryHandler(
    IConsentTool<IPaginationOffset<GetFertilizerResponse>> consentTools,
    IGetFertilizersStrategy strategy,
    IValidator<GetFertilizersQuery> validator) : IGetFertilizersQueryHandler
{
    private readonly IConsentTool<IPaginationOffset<GetFertilizerResponse>> _consentTools = consentTools;
    private readonly IGetFertilizersStrategy _strategy = strategy;
    private readonly IValidator<GetFertilizersQuery> _validator = validator;

    public async Task<Result<IPaginationOffset<GetFertilizerResponse>>> Handle(GetFertilizersQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // This must come before the request below is built, because ContractId is only set by
        // Initialize.
        _strategy.Initialize(query);

        return await _consentTools.ExecuteAsync(new()
        {
            AuthenticatedUserId = query.AuthenticatedUserId,
            DomainId = query.DomainId,
            ContractId = _strategy.ContractId,
            Concept = _strategy.Concept,
            ActionToRealize = _strategy.ActionToRealize
        }, _strategy, cancellationToken);
    }
}
