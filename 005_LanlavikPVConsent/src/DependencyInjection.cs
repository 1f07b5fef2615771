/*
 * Registers every FluentValidation validator found in this assembly, internal ones included,
 * through one AddConsentValidators call on the service collection.
 */
using FluentValidation;
using System.Reflection;

namespace Lanlavik.PV.Consent;

public static class DependencyInjection
{
	public static IServiceCollection AddConsentValidators(this IServiceCollection services)
	{
		services.AddValidatorsFromAssembly(Assembly.GetExecutingAssembly(), includeInternalTypes: true);

		return services;
	}
}
