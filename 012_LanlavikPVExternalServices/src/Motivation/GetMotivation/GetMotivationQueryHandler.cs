/*
 * Validates a single-motivation query, then initializes the strategy and hands it, together with
 * consent parameters, to the consent tool, returning its result. If validation fails the errors
 * are returned and the strategy is never touched.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivation;

/// <summary>
/// Handles the retrieval of a motivation by its identifier.
/// </summary>
internal class GetMotivationQueryHandler (
    IConsentTool<GetMotivationResponse> consentTools,
    IGetMotivationStrategy strategy, IValidator<GetMotivationQuery> validator) : IGetMotivationQueryHandler
{
    /// <inheritdoc />
    public async Task<Result<GetMotivationResponse>> Handle(GetMotivationQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // For example, a DomainId of 0 fails the GreaterThan(0) rule and the handler returns
            // here.
            return validationResult.ToErrors();
        }
        strategy.Initialize(query);
        // Concept comes from the concrete class's static property, Concept.Motivation, and
        // ContractId from the GUID parsed during Initialize.
        return await consentTools.ExecuteAsync(new ConsentToolsQueryParameters()
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = GetMotivationStrategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        }, strategy, cancellationToken);
    }
}
