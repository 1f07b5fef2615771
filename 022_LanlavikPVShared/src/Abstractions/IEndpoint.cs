using Microsoft.AspNetCore.Routing;

namespace Lanlavik.PV.Shared.Abstractions;

/// <summary>
/// A minimal-API endpoint: registered by
/// <see cref="Extensions.EndpointExtensions.AddEndpointsFromAssembly"/> and mapped by
/// <see cref="Extensions.EndpointExtensions.MapEndpoints"/>.
/// </summary>
public interface IEndpoint
{
    void MapEndpoint(IEndpointRouteBuilder app);
}
