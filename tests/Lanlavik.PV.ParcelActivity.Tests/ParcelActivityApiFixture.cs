using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Lanlavik.PV.ParcelActivity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Lanlavik.PV.ParcelActivity.Tests;

/// <summary>
/// The real program on a database of its own, with the services it calls (Right API, Resource API referential)
/// answered by a listener on 127.0.0.1: every right is held except by <see cref="UserWithoutRights"/>, every user is
/// authorized on <see cref="FarmId"/>, and the operation <see cref="OperationId"/> is known.
/// </summary>
public sealed class ParcelActivityApiFixture : IAsyncLifetime
{
    /// <summary>One program for every test class that takes the fixture: two would create the schema at once.</summary>
    [CollectionDefinition(nameof(ParcelActivityApiFixture))]
    public sealed class Collection : ICollectionFixture<ParcelActivityApiFixture>;

    private const string Key = "lanlavik-pv-local-signing-key-0123456789abcdef";

    private WebApplication? _services;

    public int DomainId { get; } = Random.Shared.Next(1000, 1_000_000);
    public Guid UserId { get; } = Guid.NewGuid();
    public Guid UserWithoutRights { get; } = Guid.NewGuid();
    public Guid FarmId { get; } = Guid.NewGuid();
    public Guid FarmGroupId { get; } = Guid.NewGuid();
    public Guid OperationId { get; } = Guid.NewGuid();

    public WebApplicationFactory<Program> Factory { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Not the API's appsettings.json copied beside the tests: its Kestrel endpoint is the API's own port.
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddInMemoryCollection();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _services = builder.Build();
        _services.MapPost("/rights/has-rights", (HttpRequest request, JsonElement rights) =>
        {
            var token = new JsonWebToken(request.Headers.Authorization.ToString()["Bearer ".Length..]);
            var held = token.GetClaim("Id").Value != UserWithoutRights.ToString();
            return rights.EnumerateArray().ToDictionary(r => r.GetProperty("rightId").GetString()!, _ => held);
        });
        _services.MapGet("/users/{userId:guid}/authorized-farms", (Guid userId) => FarmsJson());
        _services.MapGet("/users/authorized-farms", () => FarmsJson());
        _services.MapGet("/referential/operations/{id:guid}", (Guid id) => id == OperationId
            ? Results.Ok(new { id, name = "Semis", kindId = 3, supportKindId = 1, kindName = "Implantation" })
            : Results.NotFound());
        _services.MapGet("/referential/{kind}/{id}", () => Results.NotFound());
        await _services.StartAsync();
        var servicesUrl = _services.Urls.First();

        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host =>
        {
            host.UseSetting("ConnectionStrings:AgriCompany", "Host=127.0.0.1;Port=5432;Database=lanlavik_parcelactivity_tests;Username=postgres;Password=postgres");
            host.UseSetting("Urls:Right:Right", $"{servicesUrl}/rights");
            host.UseSetting("Urls:Right:User", $"{servicesUrl}/users");
            host.UseSetting("Urls:Resource:Referential", $"{servicesUrl}/referential");
        });
    }

    private object[] FarmsJson() => [new { id = FarmId, farmName = "Ferme", farmGroupId = FarmGroupId, nationalCode = "12345678900011" }];

    /// <summary>A client of the program signed in as the user (Id, DomainId and DataSetLabel claims).</summary>
    public HttpClient ClientFor(Guid userId)
    {
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenOf(userId));
        return client;
    }

    public string TokenOf(Guid userId) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = "http://127.0.0.1:5190",
        Audience = "lanlavik-pv",
        Subject = new ClaimsIdentity([new Claim("Id", userId.ToString()), new Claim("DomainId", DomainId.ToString()), new Claim("DataSetLabel", "tests")]),
        Expires = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc),
        IssuedAt = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
        NotBefore = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
        SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha256)
    });

    /// <summary>Runs <paramref name="action"/> on the program's EF context.</summary>
    internal async Task WithDbContextAsync(Func<ParcelActivityDbContext, Task> action)
    {
        using var scope = Factory.Services.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<ParcelActivityDbContext>());
    }

    public async Task DisposeAsync()
    {
        await Factory.DisposeAsync();
        if (_services is not null)
        {
            await _services.DisposeAsync();
        }
    }
}
