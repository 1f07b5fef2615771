/*
 * Validates a get-field query, gets a strategy for it from the factory, and passes that strategy
 * to the consent tool along with consent parameters drawn from both the query and the strategy.
 * Validation runs first, so an invalid query returns its errors before any strategy is created.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.Shared.ErrorHandler;


namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;

internal sealed class GetFieldQueryHandler(
    IConsentTool<GetFieldResponse> consentTool,
    IGetFieldQueryStrategyFactory strategyFactory,
    IValidator<GetFieldQuery> validator) : IGetFieldQueryHandler
{
    /// <inheritdoc />
    public async Task<Result<GetFieldResponse>> HandleAsync(GetFieldQuery query,
        CancellationToken cancellationToken = default)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // A failed validation ends the call here, returning the validation failures as errors.
            return validationResult.ToErrors();
        }

        // The consent parameters below read ContractId, Concept and ActionToRealize from this
        // strategy, so it must be ready when the factory returns it.
        var strategy = strategyFactory.Create(query);

        // The strategy supplies these consent parameters and is also passed as the second
        // argument.
        return await consentTool.ExecuteAsync(new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize
            },
            strategy!,
            cancellationToken);
    }
}
