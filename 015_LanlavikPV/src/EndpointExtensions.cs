/*
 * Builds a route group for consent endpoints whose URL path carries the API version, and attaches
 * a version set declaring each distinct requested major version as N.0.
 */
using System.Linq;
using Asp.Versioning;
using Asp.Versioning.Builder;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Lanlavik.PV;

internal static class EndpointExtensions
{
   public static RouteGroupBuilder MapGeofoliaConsentGroup(this IEndpointRouteBuilder app, int[] versions)
   {
      ApiVersionSetBuilder apiVersionSetBuilder = app.NewApiVersionSet();

      // Duplicates are dropped, so {1, 1, 2} declares only 1.0 and 2.0.
      foreach (int version in versions.Distinct())
         apiVersionSetBuilder.HasApiVersion(new ApiVersion(version, 0));

      // ReportApiVersions makes responses advertise the supported versions in headers.
      ApiVersionSet versionSet = apiVersionSetBuilder.ReportApiVersions().Build();
      // The apiVersion constraint reads the version from the path, so ".../v2/..." selects 2.0.
      RouteGroupBuilder group = app.MapGroup("api/geofolia-Consent/v{version:apiVersion}")
                                   .WithApiVersionSet(versionSet);

      return group;
   }
}
