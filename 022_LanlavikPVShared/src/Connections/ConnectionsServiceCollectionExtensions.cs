using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lanlavik.PV.Shared.Connections;

public static class ConnectionsServiceCollectionExtensions
{
    /// <summary>
    /// Registers <typeparamref name="TContext"/> (scoped) on PostgreSQL through Npgsql, its
    /// connection string taken for each scope from <see cref="IPvContextServiceProvider"/>, that is
    /// for the caller's domain. Also registers <see cref="IPvContextServiceProvider"/> and the
    /// HTTP context accessor when missing.
    /// </summary>
    public static IServiceCollection AddDomainAwareDbContext<TContext>(this IServiceCollection services, ConnectionType connectionType)
        where TContext : DbContext
    {
        services.AddHttpContextAccessor();
        services.TryAddSingleton<IPvContextServiceProvider, PvContextServiceProvider>();
        services.AddDbContext<TContext>((serviceProvider, options) =>
            options.UseNpgsql(serviceProvider.GetRequiredService<IPvContextServiceProvider>().GetConnectionString(connectionType)));
        return services;
    }
}
