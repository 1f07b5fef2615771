using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProduct;
using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ExternalServices.Harvests;

/// <summary>
/// Provides extension methods for registering harvest-related services in the dependency injection container.
/// </summary>
/// <remarks>Use these methods to add harvest product consent strategies, business logic, and dependencies to your
/// application's service collection as part of application startup configuration. This enables consumers to access
/// harvest product information through the registered service interfaces.</remarks>
static class DependencyInjection
{
	/// <summary>
	/// Entry point for startup; only the strategies are registered here.
	/// </summary>
	public static IServiceCollection AddHarvestProductsConsentBusiness(
			this IServiceCollection services)
	{
		services.AddHarvestProductsConsentStrategies();
		return services;
	}

	/// <summary>
	/// Transient registration gives each resolve a new strategy, which matters when a strategy
	/// keeps per-request state like the incorporation delay strategies do.
	/// </summary>
	private static IServiceCollection AddHarvestProductsConsentStrategies(this IServiceCollection services)
	{
		services.AddTransient<IGetHarvestProductsStrategy, GetHarvestProductsStrategy>();
		services.AddTransient<IGetHarvestProductStrategy, GetHarvestProductStrategy>();

		return services;
	}
}
