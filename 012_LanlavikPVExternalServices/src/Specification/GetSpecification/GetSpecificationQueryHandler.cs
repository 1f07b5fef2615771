using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecification;

/// <summary>
/// Represents a handler for processing "Get Specification" queries (public API).
/// </summary>
/// <param name="consentTools">An instance of <see cref="IConsentTool{TData}" />.</param>
/// <param name="scopeFactory">An instance of <see cref="IServiceScopeFactory" />.</param>
/// <param name="validator">An instance of <see cref="IValidator{TGetSpecificationQuery}" />.</param>
internal class GetSpecificationQueryHandler(
    IConsentTool<GetSpecificationResponse> consentTools,
    IServiceScopeFactory scopeFactory,
    IValidator<GetSpecificationQuery> validator)
    : IGetSpecificationQueryHandler
{
    /// <summary>
    /// Handles the query by executing the GetSpecification strategy.
    /// </summary>
    /// <param name="query">The query containing the necessary parameters.</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>The result of the GetSpecification query.</returns>
    public async Task<Result<GetSpecificationResponse>> Handle(GetSpecificationQuery query,
        CancellationToken cancellationToken)
    {
        // Validation runs before any scope or strategy is created, so an invalid query never
        // reaches the consent tool.
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Returns the validation failures as the result's errors instead of throwing.
            return validationResult.ToErrors();
        }

        // Initializing a scope to inject services with scoped or transient lifetime
        await using var scope = scopeFactory.CreateAsyncScope();

        // Resolved from the child scope, which is disposed when the method returns, so the
        // strategy must not outlive this call.
        var strategy = scope.ServiceProvider.GetRequiredService<IGetSpecificationStrategy>();
        // Initialize must come before ContractId is read below, because it is what sets the
        // contract ID.
        strategy.Initialize(query);

        var queryParameters = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = strategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        };

        // The consent tool receives both the parameters and the strategy, and decides whether and
        // how the strategy is executed.
        return await consentTools.ExecuteAsync(queryParameters, strategy, cancellationToken);
    }
}
