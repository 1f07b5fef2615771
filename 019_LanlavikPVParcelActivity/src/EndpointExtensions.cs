/*
 * Builds the route groups for version 2 of the parcel activity API. Each public method creates the
 * versioned base group, then nests a path segment with an OpenAPI tag and restricts it to version
 * 2. Endpoints mapped onto the returned group inherit that prefix, version and tag.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Lanlavik.PV.ParcelActivity;

internal static class EndpointExtensions
{
    private static RouteGroupBuilder MapParcelActivityGroup(this IEndpointRouteBuilder app)
    {
        var apiVersionSet = app.NewApiVersionSet()
            .HasApiVersion(new Asp.Versioning.ApiVersion(2))
            .ReportApiVersions()
            .Build();

        // The apiVersion route constraint reads the version from the URL, so activity routes sit
        // under api/parcelactivity/v2/activities.
        var mainGroup = app.MapGroup("api/parcelactivity/v{version:apiVersion}")
            .WithApiVersionSet(apiVersionSet);
        return mainGroup;
    }

    public static RouteGroupBuilder MapActivitiesGroup(this IEndpointRouteBuilder app)
    {
        var mainGroup = app.MapParcelActivityGroup();

        return mainGroup.MapGroup("activities")
            .WithTags("Activity")
            .MapToApiVersion(2);
    }

    public static RouteGroupBuilder MapFieldsGroup(this IEndpointRouteBuilder app)
    {
        var mainGroup = app.MapParcelActivityGroup();

        return mainGroup.MapGroup("fields")
            .WithTags("Field")
            .MapToApiVersion(2);
    }

    public static RouteGroupBuilder MapIftsGroup(this IEndpointRouteBuilder app)
    {
        var mainGroup = app.MapParcelActivityGroup();

        return mainGroup.MapGroup("ift")
            .WithTags("IFTs")
            .MapToApiVersion(2);
    }
}
