/*
 * Registers the shared data-access services: a named internal-API HttpClient that forwards the
 * caller's Authorization and caller-domain headers, the ACL and Right URL options bound from
 * configuration, and the scoped adapters and client wrapper. AddSharedApiDataAccess is the public
 * entry point and calls AddInternalApiHttpClient first.
 */
using Lanlavik.PV.Shared.Infrastructure.Adapters;
using Lanlavik.PV.Shared.Infrastructure.HttpRequests;
using Microsoft.AspNetCore.HeaderPropagation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Lanlavik.PV.Shared.Infrastructure
{
    public static class DependencyInjection
    {
        private static IServiceCollection AddInternalApiHttpClient(this IServiceCollection services)
        {
            // These options list which incoming request headers header propagation captures; the
            // client-side registration below forwards them on outgoing requests.
            services.AddHeaderPropagation(options =>
            {
                options.Headers.Add(Microsoft.Net.Http.Headers.HeaderNames.Authorization);
                options.Headers.Add(HttpRequestConstants.CallerDomainHeaderName);
            });

            services.AddHttpClient(HttpRequestConstants.InternalApiHttpClientName, (serviceProvider, httpClient) =>
            {
                // Runs each time the client is created. GetRequiredService throws if
                // IHttpContextAccessor is not registered. Outside a request HttpContext is null,
                // which leaves BaseAddress unset so relative URLs fail.
                var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
                httpClient.BaseAddress = httpContextAccessor.HttpContext?.Request.BaseUrl();
            }).AddHeaderPropagation(configure =>
            {
                configure.Headers.Add(Microsoft.Net.Http.Headers.HeaderNames.Authorization);
                configure.Headers.Add(HttpRequestConstants.CallerDomainHeaderName);
            });

            return services;
        }

        /// <summary>
        /// Add all services and parameters for dataAccess (adapters).
        /// </summary>
        public static IServiceCollection AddSharedApiDataAccess(this IServiceCollection services,
            IConfiguration configuration)
        {
            services.AddInternalApiHttpClient();

            services.Configure<AppSettingsRightUrl>(configuration.GetSection(AppSettingsRightUrl.SectionName));

            services.Configure<AppSettingsACLUrl>(configuration.GetSection(AppSettingsACLUrl.SectionName));

            services.AddScoped<IAuthorizedFarmAdapter, AuthorizedFarmAdapter>();

            services.AddScoped<IRightAdapter, RightAdapter>();
            services.AddScoped<IACLAdapter, ACLAdapter>();

            services.AddScoped<IInternalHttpClient, InternalHttpClient>();

            return services;
        }
    }
}
