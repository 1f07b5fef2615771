using FluentValidation;
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.ExternalServices.Specification.GetSpecification;
using Lanlavik.PV.ExternalServices.Specification.GetSpecifications;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Specification;

/// <summary>
/// Provides extension methods for adding specification-related strategies and handlers to the service collection.
/// </summary>
internal static class DependencyInjection
{
    /// <summary>
    /// Adds specification-related strategies and handlers for business consent to the specified service
    /// collection.
    /// </summary>
    /// <param name="services">The service collection to add the services to.</param>
    /// <returns>The updated service collection.</returns>
    public static IServiceCollection AddSpecificationsConsentBusiness(this IServiceCollection services)
    {
        // Strategies are added before handlers; the order has no effect on resolution, since both
        // are only resolved at request time.
        return services
            .AddSpecificationConsentStrategies()
            .AddSpecificationHandlers();
    }

    /// <summary>
    /// Transient, so each resolution returns a fresh strategy; this matters because Initialize
    /// stores per-query state on the instance.
    /// </summary>
    private static IServiceCollection AddSpecificationConsentStrategies(this IServiceCollection services)
    {
        return services
            .AddTransient<IGetSpecificationsStrategy, GetSpecificationsStrategy>()
            .AddTransient<IGetSpecificationStrategy, GetSpecificationStrategy>();
    }

    /// <summary>
    /// Scoped handlers are shared within one request scope; each one creates its own child scope to
    /// resolve strategies.
    /// </summary>
    private static IServiceCollection AddSpecificationHandlers(this IServiceCollection services)
    {
        return services
            .AddScoped<IGetSpecificationsQueryHandler, GetSpecificationsQueryHandler>()
            .AddScoped<IGetSpecificationQueryHandler, GetSpecificationQueryHandler>();
    }
}
