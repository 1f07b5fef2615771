using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

using FluentValidation;

using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarietyById;

/// <summary>
/// Handler for GetVarietyByIdQuery.
/// </summary>
internal class GetVarietyByIdQueryHandler(
    IConsentTool<Variety> consentTools,
    IServiceScopeFactory scopeFactory,
    IValidator<GetVarietyByIdQuery> validator)
    : IQueryHandler<GetVarietyByIdQuery, Variety>
{
    private readonly IConsentTool<Variety> _consentTools = consentTools;
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly IValidator<GetVarietyByIdQuery> _validator = validator;

    /// <summary>
    /// Handles the GetVarietyByIdQuery asynchronously.
    /// </summary>
    /// <param name="query">The query containing the variety ID and strategy arguments.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result containing the requested variety or an error.</returns>
    public async Task<Result<Variety>> HandleAsync(GetVarietyByIdQuery query, CancellationToken cancellationToken = default)
    {
        // Validation runs before any scope or strategy is created, so an invalid query returns its
        // errors without touching the consent check or the adapter.
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // We must create the strategy manually because we need to initialize it
        // via query AFTER resolving it from DI.
        await using var scope = _scopeFactory.CreateAsyncScope();
        // Resolved from a fresh async scope so the strategy and its adapter live only for this
        // request; the scope is disposed after the consent call completes.
        var strategy = scope.ServiceProvider.GetRequiredService<IGetVarietyByIdStrategy>();
        // Must run before the parameters below are built, because ContractId is only set here; it
        // throws if ContractCode is not a Guid.
        strategy.Initialize(query);

        // The consent tool receives the strategy itself and decides whether to run it, passing the
        // consent filter into Execute.
        return await _consentTools.ExecuteAsync(
            new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize,
            },
            strategy,
            cancellationToken);
    }
}
