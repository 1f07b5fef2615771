using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lanlavik.PV.Shared.DomainEvents;

public static class DomainEventsServiceCollectionExtensions
{
    /// <summary>
    /// Registers the <see cref="IDomainEventsDispatcher"/> (singleton); the handlers are registered
    /// by their own parts.
    /// </summary>
    public static IServiceCollection AddDomainEventsDispatcher(this IServiceCollection services)
    {
        services.TryAddSingleton<IDomainEventsDispatcher, DomainEventsDispatcher>();
        return services;
    }
}
