extern alias standins;

using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Infrastructure;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Infrastructure;
using Microsoft.AspNetCore.HeaderPropagation;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using PV.ExternalServices.Api.DataAccess.Database;

namespace Lanlavik.PV.ExternalServices.Tests;

/// <summary>
/// The external services built as their registration methods build them (the example's settings), the stand-ins
/// (token issuer, ACL, Resource API) served in process: calls to 127.0.0.1 go to the server of their port.
/// </summary>
public sealed class ExternalServicesFixture : IAsyncLifetime
{
    private readonly WebApplicationFactory<standins::Program> _standIns = new();
    private readonly Dictionary<int, HttpMessageHandler> _servers = [];

    public IConfiguration Configuration { get; } = new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();

    public ServiceProvider Services { get; private set; } = null!;

    /// <summary>A client reaching the in-process servers by their 127.0.0.1 port.</summary>
    public HttpClient Http { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var standIns = _standIns.Server.CreateHandler();
        foreach (int port in Enumerable.Range(5190, 5))
            _servers[port] = standIns;
        Http = new HttpClient(new PortRouter(_servers));

        var services = new ServiceCollection()
            .AddSingleton(Configuration)
            .AddLogging()
            .AddHttpContextAccessor();
        services.AddSharedServices();
        services.AddSharedApiDataAccess(Configuration);
        services.AddExternalServicesBusiness();
        services.AddExternalServicesApiDataAccess(Configuration);
        services.AddHttpClient(HttpRequestConstants.InternalApiHttpClientName)
            .ConfigurePrimaryHttpMessageHandler(() => new PortRouter(_servers));
        Services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });

        using var scope = Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ExternalServicesDbContext>().Database.EnsureCreatedAsync();
    }

    /// <summary>Links a user to a partner at the ACL stand-in ("OWNER" with the user, "THIRD-PARTY" with a technical
    /// user of the partner's own) and answers the user and its bearer token.</summary>
    public async Task<(Guid UserId, string Token)> PartnerUserAsync(Guid partnerId, string mode, int domainId)
    {
        Guid? owner = mode == "OWNER" ? Guid.NewGuid() : null;
        var link = await SendAsync(HttpMethod.Post,
            $"{Configuration["Urls:ACL:PartnersV3"]}/{partnerId}/user?DataConsumptionModeCode={mode}{(owner is null ? "" : $"&userId={owner}")}");
        Guid userId = Guid.Parse(link!["userId"]!.ToString());
        var token = await SendAsync(HttpMethod.Post, Configuration["Example:TokenIssuer"]!,
            new JsonObject { ["Id"] = userId.ToString(), ["DomainId"] = domainId.ToString() });
        return (userId, token!["access_token"]!.ToString());
    }

    /// <summary>A scope of the services answering a call that carries this bearer token (handed on to the services they
    /// call, as the header propagation middleware does for an incoming request).</summary>
    public IServiceScope CallScope(string token)
    {
        Services.GetRequiredService<HeaderPropagationValues>().Headers =
            new Dictionary<string, StringValues>(StringComparer.OrdinalIgnoreCase) { ["Authorization"] = $"Bearer {token}" };
        return Services.CreateScope();
    }

    public async Task<JsonNode?> SendAsync(HttpMethod method, string url, JsonNode? body = null, string? token = null)
    {
        using var request = new HttpRequestMessage(method, url);
        if (body is not null)
            request.Content = JsonContent.Create(body);
        if (token is not null)
            request.Headers.Authorization = new("Bearer", token);
        using var response = await Http.SendAsync(request);
        string text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{method} {url}: {(int)response.StatusCode} {text}");
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        Http.Dispose();
        await _standIns.DisposeAsync();
    }

    /// <summary>Sends each request to the in-process server of its port.</summary>
    private sealed class PortRouter(IReadOnlyDictionary<int, HttpMessageHandler> servers) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            new HttpMessageInvoker(servers[request.RequestUri!.Port], disposeHandler: false).SendAsync(request, cancellationToken);
    }
}
