/*
 * Registers the operation services with the dependency-injection container: one public entry point
 * chains two private helpers, and each helper returns the same collection so the calls can be
 * chained. The strategies are registered as transient and the query handlers as scoped.
 */
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Domain.Operations;

internal static class DependencyInjection
{
    public static IServiceCollection AddOperationConsentBusiness(this IServiceCollection services)
    {
        return services
            .AddOperationConsentStrategies()
            .AddOperationHandlers();
    }

    private static IServiceCollection AddOperationConsentStrategies(this IServiceCollection services)
    {
        // With the transient lifetime, every resolution gets a new strategy instance. Two
        // consumers in the same scope therefore never share one.
        services.AddTransient<IGetOperationsStrategy, GetOperationsStrategy>();
        services.AddTransient<IGetOperationStrategy, GetOperationStrategy>();
        return services;
    }

    private static IServiceCollection AddOperationHandlers(this IServiceCollection services)
    {
        // With the scoped lifetime, there is one handler instance per service scope, and it is
        // reused for every resolution within that scope.
        services.AddScoped<IGetOperationsQueryHandler, GetOperationsQueryHandler>();
        services.AddScoped<IGetOperationQueryHandler, GetOperationQueryHandler>();
        return services;
    }
}
