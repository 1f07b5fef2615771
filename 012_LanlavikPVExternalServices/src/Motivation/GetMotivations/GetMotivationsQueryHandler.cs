/*
 * Validates a motivation-list query, then initializes the strategy and passes it, together with
 * consent parameters, to the consent tool, returning the list result it produces. Invalid queries
 * return their validation errors without initializing the strategy.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivations;

/// <summary>
/// Handles the retrieval of motivations.
/// </summary>
internal class GetMotivationsQueryHandler (
    IConsentTool<List<GetMotivationResponse>> consentTools,
    IGetMotivationsStrategy strategy, IValidator<GetMotivationsQuery> validator) : IGetMotivationsQueryHandler
{
    /// <inheritdoc />
    public async Task<Result<List<GetMotivationResponse>>> Handle(GetMotivationsQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }
        // Initialize sets ContractId, which the parameters below read, so it must run first.
        strategy.Initialize(query);
        // Concept is read from the concrete class's static property, Concept.Motivation.
        return await consentTools.ExecuteAsync(new ConsentToolsQueryParameters()
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = GetMotivationsStrategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        }, strategy, cancellationToken);
    }
}
