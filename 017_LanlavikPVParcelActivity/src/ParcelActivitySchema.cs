using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ParcelActivity;

/// <summary>
/// Creates the tables of the EF model when the database has none (at the start of the program).
/// </summary>
public static class ParcelActivitySchema
{
    public static IServiceProvider EnsureParcelActivitySchema(this IServiceProvider services)
    {
        using var scope = services.CreateScope();
        scope.ServiceProvider.GetRequiredService<ParcelActivityDbContext>().Database.EnsureCreated();
        return services;
    }
}
