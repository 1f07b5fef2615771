/*
 * Answers a request for the ids of deleted fields. The query is validated first, and any failure
 * is returned as errors before a strategy is created. An initialized strategy then comes from the
 * factory. Consent parameters are built from the query's domain and user plus the strategy's
 * contract, concept and action. The parameters and the strategy go to the consent tool, whose
 * result is returned unchanged.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

internal sealed class GetDeletedFieldIdsQueryHandler(
    IValidator<GetDeletedFieldIdsQuery> validator,
    IGetDeletedFieldIdsQueryStrategyFactory strategyFactory,
    IConsentTool<IReadOnlySet<Guid>> consentTool) : IQueryHandler<GetDeletedFieldIdsQuery, IReadOnlySet<Guid>>
{
    private readonly IValidator<GetDeletedFieldIdsQuery> _validator = validator;
    private readonly IGetDeletedFieldIdsQueryStrategyFactory _strategyFactory = strategyFactory;
    private readonly IConsentTool<IReadOnlySet<Guid>> _consentTool = consentTool;

    public async Task<Result<IReadOnlySet<Guid>>> HandleAsync(GetDeletedFieldIdsQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // The strategy must be created before the parameters because ContractId only exists after
        // Initialize parses the query's contract code.
        var strategy = await _strategyFactory.CreateAsync(query);
        var queryParameters = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = strategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        };

        // The strategy itself is passed along with the parameters, so the consent tool receives
        // the object that knows how to run the query.
        return await _consentTool.ExecuteAsync(queryParameters, strategy, cancellationToken);
    }
}
