using Lanlavik.PV.Shared.Domains;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Consent.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// Registers the EF Core context (PostgreSQL, connection string "Consent") and the repositories
    /// and data accesses the consent services call, each scoped to one request.
    /// </summary>
    public static IServiceCollection AddConsentDataAccess(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddHttpContextAccessor();
        services.TryAddScoped<IDomainProvider, DomainProvider>();
        services.AddDbContext<ConsentDbContext>(options => options.UseNpgsql(configuration.GetConnectionString("Consent")));

        services.AddScoped<IConsentRepository, ConsentRepository>();
        services.AddScoped<IContractRepository, ContractRepository>();
        services.AddScoped<IContractDetailRepository, ContractDetailRepository>();
        services.AddScoped<IPartnerRepository, PartnerRepository>();
        services.AddScoped<IPartnerDomainOwnershipRepository, PartnerDomainOwnershipRepository>();
        services.AddScoped<IActionRepository, ActionRepository>();
        services.AddScoped<IContractDataAccess, ContractDataAccess>();
        services.AddScoped<IPartnerDataAccess, PartnerDataAccess>();

        return services;
    }

    /// <summary>
    /// Creates the database and its schema from the EF model when they do not exist yet.
    /// </summary>
    public static void EnsureConsentDatabaseCreated(this IServiceProvider serviceProvider)
    {
        using var scope = serviceProvider.CreateScope();
        scope.ServiceProvider.GetRequiredService<ConsentDbContext>().Database.EnsureCreated();
    }
}
