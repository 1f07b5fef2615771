using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;

using FluentValidation;

using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;

/// <summary>
/// Handler for <see cref="GetVarietiesQuery"/>.
/// </summary>
/// <param name="consentTools">The consent tools service.</param>
/// <param name="scopeFactory">The service scope factory.</param>
/// <param name="validator">The query validator.</param>
internal class GetVarietiesQueryHandler(
    IConsentTool<IPaginationOffset<Variety>> consentTools,
    IServiceScopeFactory scopeFactory,
    IValidator<GetVarietiesQuery> validator)
    : IQueryHandler<GetVarietiesQuery, IPaginationOffset<Variety>>
{
    private readonly IConsentTool<IPaginationOffset<Variety>> _consentTools = consentTools;
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly IValidator<GetVarietiesQuery> _validator = validator;

    /// <summary>
    /// Handles the GetVarietiesQuery asynchronously.
    /// </summary>
    /// <param name="query">The query containing filtering and pagination arguments.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result containing the paginated list of varieties or an error.</returns>
    public async Task<Result<IPaginationOffset<Variety>>> HandleAsync(
        GetVarietiesQuery query,
        CancellationToken cancellationToken = default)
    {
        // Invalid input is rejected before a scope is created, so neither consent nor the adapter
        // is reached.
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // We must create the strategy manually because we need to initialize it
        // via query AFTER resolving it from DI.
        await using var scope = _scopeFactory.CreateAsyncScope();
        // Each call gets its own scope so the stateful strategy is never shared between requests;
        // disposal follows the awaited consent call.
        var strategy = scope.ServiceProvider.GetRequiredService<IGetVarietiesStrategy>();
        // Sets ContractId used just below; calling it after building the parameters would send
        // Guid.Empty.
        strategy.Initialize(query);

        // The consent tool decides whether the strategy runs and supplies the filter it checks.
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
