/*
 * Handles a specification list request. The query is validated first, and any failure is returned
 * before any service is resolved. A new scope then supplies a strategy, which is initialized with
 * the query. Its contract id, concept and action are passed with the caller's identity to the
 * consent tool, which runs the strategy and returns its paged result.
 */
using FluentValidation;

using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecifications;

internal class GetSpecificationsQueryHandler(
    IConsentTool<IPaginationOffset<GetSpecificationResponse>> consentTools,
    IServiceScopeFactory scopeFactory,
    IValidator<GetSpecificationsQuery> validator) : IGetSpecificationsQueryHandler
{
    private readonly IConsentTool<IPaginationOffset<GetSpecificationResponse>> _consentTools = consentTools;
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly IValidator<GetSpecificationsQuery> _validator = validator;

    public async Task<Result<IPaginationOffset<GetSpecificationResponse>>> Handle(GetSpecificationsQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);

        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // Each call gets its own scope, so the stateful strategy is never shared between requests,
        // and the scope is disposed when the method returns.
        await using AsyncServiceScope scope = _scopeFactory.CreateAsyncScope();

        IGetSpecificationsStrategy strategy = scope.ServiceProvider.GetRequiredService<IGetSpecificationsStrategy>();

        // Must run before the consent parameters are built, since ContractId is set only by
        // Initialize.
        strategy.Initialize(query);

        ConsentToolsQueryParameters consentParameters = new ConsentToolsQueryParameters()
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = strategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        };

        return await _consentTools.ExecuteAsync(consentParameters, strategy, cancellationToken);
    }
}
