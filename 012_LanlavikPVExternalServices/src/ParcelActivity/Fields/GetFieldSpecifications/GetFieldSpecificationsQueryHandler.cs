/*
 * Handles a field-specifications request. It validates the query and returns errors on failure,
 * then initializes the injected strategy with the query. Consent parameters are built from the
 * query's domain and user and the strategy's contract, concept and action, and both go to the
 * consent tool. The strategy is registered as transient and the handler as scoped, so each handler
 * instance holds its own strategy, and every call re-initializes it.
 */
using FluentValidation;

using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

/// <summary>
/// Gestionnaire pour récupérer les spécifications de fiches champs avec authentification.
/// </summary>
internal class GetFieldSpecificationsQueryHandler(
    IConsentTool<IPaginationOffset<GetFieldSpecificationResponse>> consentTools,
    IGetFieldSpecificationsQueryStrategy strategy,
    IValidator<GetFieldSpecificationsQuery> validator
) : IGetFieldSpecificationsQueryHandler
{
    public async Task<Result<IPaginationOffset<GetFieldSpecificationResponse>>> HandleAsync(
        GetFieldSpecificationsQuery query,
        CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // Initialize must precede the reads of ContractId, Concept and ActionToRealize just below.
        strategy.Initialize(query);

        var consentParams = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = strategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        };

        return await consentTools.ExecuteAsync(consentParams, strategy, cancellationToken);
    }
}
