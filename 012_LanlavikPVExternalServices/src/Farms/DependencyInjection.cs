/*
 * Registers the farm lookup services in the dependency injection container through the single
 * public entry point, which chains the two private helpers on the same collection. Strategies are
 * transient, so each resolution gets a new instance, while query handlers are scoped, so they are
 * shared within a scope.
 */
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Farms.GetFarm;
using Lanlavik.PV.ExternalServices.Farms.GetFarms;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Farms;
internal static class DependencyInjection
{
	public static IServiceCollection AddFarmsConsentBusiness(this IServiceCollection services)
	{
		return services.AddFarmsConsentStrategies()
			  	   .AddFarmsHandlers();
	}

	private static IServiceCollection AddFarmsConsentStrategies(this IServiceCollection services)
	{
		// Each interface is registered once, so the order of these calls does not change what gets
		// resolved.
		return services.AddTransient<IGetFarmStrategy, GetFarmStrategy>()
					 .AddTransient<IGetFarmsStrategy, GetFarmsStrategy>()
			   		 .AddTransient<IGetFarmContactDetailsStrategy, GetFarmContactDetailsStrategy>();	
	}

	private static IServiceCollection AddFarmsHandlers(this IServiceCollection services)
	{
		// Scoped lifetime means one handler instance per scope, such as one per request.
		return services.AddScoped<IGetFarmsQueryHandler, GetFarmsQueryHandler>()
					   .AddScoped<IGetFarmQueryHandler, GetFarmQueryHandler>()
					   .AddScoped<IGetFarmContactDetailsQueryHandler, GetFarmContactDetailsQueryHandler>();
	}
}
