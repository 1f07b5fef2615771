extern alias standins;

using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Lanlavik.PV.Consent;
using Lanlavik.PV.Consent.Infrastructure;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Infrastructure;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Infrastructure;
using Microsoft.AspNetCore.HeaderPropagation;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Npgsql;
using PV.ExternalServices.Api.DataAccess.Database;

namespace Lanlavik.PV.ExternalServices.Tests;

/// <summary>
/// The external services built as their registration methods build them (the example's settings), with the
/// programs they call served in process: the stand-ins (token issuer, Right, ACL, Resource API) and the Consent API
/// (database lanlavik_externalservices_consent_tests, made anew for each run). Calls to 127.0.0.1 go to the server
/// of their port.
/// </summary>
public sealed class ExternalServicesFixture : IAsyncLifetime
{
    private const string ConsentDatabase = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=lanlavik_externalservices_consent_tests";
    private static int _lastDomain = new Random().Next(1_000, 1_000_000) * 100;
    private readonly WebApplicationFactory<standins::Program> _standIns = new();
    private readonly Dictionary<int, HttpMessageHandler> _servers = [];
    private WebApplicationFactory<Program> _consentApi = null!;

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

        await using (var connection = new NpgsqlConnection(ConsentDatabase.Replace("lanlavik_externalservices_consent_tests", "postgres")))
        {
            await connection.OpenAsync();
            await new NpgsqlCommand("DROP DATABASE IF EXISTS lanlavik_externalservices_consent_tests WITH (FORCE)", connection).ExecuteNonQueryAsync();
        }
        _consentApi = new WebApplicationFactory<Program>().WithWebHostBuilder(web => web
            .UseSetting("ConnectionStrings:Consent", ConsentDatabase)
            .ConfigureServices(services => services.AddHttpClient(HttpRequestConstants.InternalApiHttpClientName)
                .ConfigurePrimaryHttpMessageHandler(() => new PortRouter(_servers))));
        _servers[5101] = _consentApi.Server.CreateHandler();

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

    /// <summary>
    /// A new domain whose administrator (right 13 at the Right API) creates at the Consent API a partner (owning the
    /// domain when owner) and its contract allowing READ on the concepts, with the domain's consent to it.
    /// </summary>
    public async Task<(int DomainId, Guid PartnerId, Guid ContractId)> PartnerWithContractAsync(bool owner, params Concept[] concepts)
    {
        int domainId = Interlocked.Increment(ref _lastDomain);
        using (var scope = _consentApi.Services.CreateScope())
        {
            // READ in the domain's referential of actions (no route of the Consent API adds one).
            var dbContext = scope.ServiceProvider.GetRequiredService<ConsentDbContext>();
            dbContext.Actions.Add(new ActionEntity { Code = "READ", DomainId = domainId, Name = "READ" });
            await dbContext.SaveChangesAsync();
        }

        Guid administrator = Guid.NewGuid();
        await SendAsync(HttpMethod.Put, $"{Configuration["Urls:Right:User"]}/{administrator}/rights", new JsonArray(new JsonObject { ["rightId"] = "13" }));
        string token = await TokenAsync(administrator, domainId);
        string consentApi = Configuration["Example:ConsentApi"]!;

        var partners = await SendAsync(HttpMethod.Post, $"{consentApi}/api/consent/v1/partners", new JsonObject
        {
            ["name"] = $"P{domainId}",
            ["secretEmailAddresses"] = new JsonArray("contact@example.org"),
            ["domainOwnerships"] = owner ? new JsonArray(domainId) : new JsonArray(),
        }, token);
        Guid partnerId = Guid.Parse(partners!["result"]![0]!["id"]!.ToString());

        var contract = await SendAsync(HttpMethod.Post, $"{consentApi}/api/consent/v3/partners/{partnerId}/partner-contracts", new JsonObject
        {
            ["name"] = $"C{domainId}",
            ["description"] = "Reads of the farm's data",
            ["version"] = 1,
            ["details"] = new JsonArray([.. concepts.Select(c => (JsonNode)new JsonObject
            {
                ["name"] = c.ToString(),
                ["description"] = $"Read {c}",
                ["conceptId"] = ((int)c).ToString(),
                ["conceptActionCodes"] = new JsonArray("READ"),
            })]),
        }, token);
        Guid contractId = Guid.Parse(contract!["id"]!.ToString());

        // The domain's consent (consent concept Domain, 262).
        await SendAsync(HttpMethod.Post, $"{consentApi}/api/consent/v2/consents", new JsonArray(
            new JsonObject { ["contractId"] = contractId, ["conceptId"] = "262", ["conceptInstanceId"] = domainId.ToString() }), token);
        return (domainId, partnerId, contractId);
    }

    /// <summary>Moves the expiry of a contract (the Consent API refuses one already past at creation).</summary>
    public async Task ExpireAsync(Guid contractId, DateTime expiry)
    {
        using var scope = _consentApi.Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<ConsentDbContext>();
        var contract = await dbContext.Contracts.IgnoreQueryFilters().SingleAsync(c => c.Id == contractId);
        contract.ExpirationTime = expiry;
        await dbContext.SaveChangesAsync();
    }

    private async Task<string> TokenAsync(Guid userId, int domainId) =>
        (await SendAsync(HttpMethod.Post, Configuration["Example:TokenIssuer"]!,
            new JsonObject { ["Id"] = userId.ToString(), ["DomainId"] = domainId.ToString() }))!["access_token"]!.ToString();

    /// <summary>Links a user to a partner at the ACL stand-in ("OWNER" with the user, "THIRD-PARTY" with a technical
    /// user of the partner's own) and answers the user and its bearer token.</summary>
    public async Task<(Guid UserId, string Token)> PartnerUserAsync(Guid partnerId, string mode, int domainId)
    {
        Guid? owner = mode == "OWNER" ? Guid.NewGuid() : null;
        var link = await SendAsync(HttpMethod.Post,
            $"{Configuration["Urls:ACL:PartnersV3"]}/{partnerId}/user?DataConsumptionModeCode={mode}{(owner is null ? "" : $"&userId={owner}")}");
        Guid userId = Guid.Parse(link!["userId"]!.ToString());
        return (userId, await TokenAsync(userId, domainId));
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
        await _consentApi.DisposeAsync();
        await _standIns.DisposeAsync();
    }

    /// <summary>Sends each request to the in-process server of its port.</summary>
    private sealed class PortRouter(IReadOnlyDictionary<int, HttpMessageHandler> servers) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            new HttpMessageInvoker(servers[request.RequestUri!.Port], disposeHandler: false).SendAsync(request, cancellationToken);
    }
}
