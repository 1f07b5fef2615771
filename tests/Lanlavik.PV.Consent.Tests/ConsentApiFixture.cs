/*
 * Runs one PostgreSQL-backed test host of the Consent program for every test in the collection.
 * Next to it runs a separate local Right API app on a free loopback port, which the program is
 * configured to call for rights and users. InitializeAsync must complete before NewCallerAsync: it
 * drops the test database, starts the Right API app, then builds and starts the program's host.
 * Each caller seeds its user's rights in the Right API and its domain's action codes in the
 * database. It then gets an HttpClient that carries a signed token for that user and domain.
 */
extern alias standins;

using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Claims;
using Lanlavik.PV.Consent;
using Lanlavik.PV.Consent.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Npgsql;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>
/// The Consent API program on PostgreSQL (database lanlavik_consent_tests, made anew for each run), with the
/// Right API stand-in listening on a loopback port. Each caller gets its own domain, so tests do not see
/// each other's data.
/// </summary>
public sealed class ConsentApiFixture : IAsyncLifetime
{
    private const string Database = "lanlavik_consent_tests";
    private const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
    /// <summary>
    /// The value is static and advanced with Interlocked, so every caller's domain id is unique. It
    /// starts at a random multiple of 100 between 100,000 and 99,999,900.
    /// </summary>
    private static int _lastDomain = new Random().Next(1_000, 1_000_000) * 100;

    private WebApplication _rightApi = null!;
    private int _rightPort;

    public WebApplicationFactory<Program> Factory { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        await using (var connection = new NpgsqlConnection(Server + ";Database=postgres"))
        {
            await connection.OpenAsync();
            // FORCE ends other sessions still connected, so a lingering connection cannot block
            // the drop. The command runs from the postgres database, not the one being dropped.
            await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", connection);
            await drop.ExecuteNonQueryAsync();
        }

        // Binding port 0 lets the system pick a free loopback port. The listener is disposed at
        // the end of the block so the Right API app can bind that port.
        using (var listener = new TcpListener(IPAddress.Loopback, 0))
        {
            listener.Start();
            _rightPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        var builder = WebApplication.CreateBuilder();
        // The settings files in the test output belong to the programs, not to the stand-in.
        builder.Configuration.Sources.Clear();
        // The single empty in-memory source leaves the Right API app with no settings at all.
        builder.Configuration.AddInMemoryCollection();
        builder.WebHost.UseUrls($"http://127.0.0.1:{_rightPort}");
        _rightApi = builder.Build();
        // Routes are mapped before StartAsync, and the chosen port is passed along with the app.
        standins::RightApi.MapRightApi(_rightApi, _rightPort);
        await _rightApi.StartAsync();

        // These settings point the program's connection string and both Right API URLs at the test
        // database and the local app.
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(web => web
            .UseSetting("ConnectionStrings:Consent", $"{Server};Database={Database}")
            .UseSetting("Urls:Right:Right", $"http://127.0.0.1:{_rightPort}/rights")
            .UseSetting("Urls:Right:User", $"http://127.0.0.1:{_rightPort}/users"));
        // Creating a client starts the test host, so the program's startup runs here, once,
        // instead of inside the first test.
        Factory.CreateClient().Dispose();
    }

    public async Task DisposeAsync()
    {
        // The program is disposed before the Right API app it calls.
        await Factory.DisposeAsync();
        await _rightApi.DisposeAsync();
    }

    /// <summary>
    /// A client of a new user in a new domain, holding right 13 in the Right API when withRight13; the action
    /// codes READ and WRITE are in its domain's referential.
    /// </summary>
    public async Task<Caller> NewCallerAsync(bool withRight13 = true)
    {
        string[] actionCodes = ["READ", "WRITE"];
        // Interlocked gives each call its own domain id, even when calls overlap.
        var domainId = Interlocked.Increment(ref _lastDomain);
        var userId = Guid.NewGuid();
        using var rightClient = new HttpClient();
        // Without right 13 an empty array is sent, so the user still exists in the Right API but
        // holds no rights.
        var rights = withRight13 ? new[] { new { rightId = "13", rightKind = Lanlavik.Data.AuthorizationRightKindB.AuthorizationRightKindA } } : [];
        (await rightClient.PutAsJsonAsync($"http://127.0.0.1:{_rightPort}/users/{userId}/rights", rights)).EnsureSuccessStatusCode();

        // A scope is needed to resolve the DbContext. The action codes are saved in the caller's
        // domain before any request uses them.
        using (var scope = Factory.Services.CreateScope())
        {
            var dbContext = scope.ServiceProvider.GetRequiredService<ConsentDbContext>();
            dbContext.Actions.AddRange(actionCodes.Select(code => new ActionEntity { Code = code, DomainId = domainId, Name = code }));
            await dbContext.SaveChangesAsync();
        }

        var client = Factory.CreateClient();
        // Every request from this client carries the token, so the program sees the caller's user
        // and domain.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token(userId, domainId));
        return new Caller(client, domainId);
    }

    /// <summary>
    /// Signs a one-hour HMAC-SHA256 token with the issuer, audience and key the program reads from
    /// its own configuration, so its token checks accept it. The Id and DomainId claims carry the
    /// user and the domain.
    /// </summary>
    private string Token(Guid userId, int domainId)
    {
        var configuration = Factory.Services.GetRequiredService<IConfiguration>();
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = configuration["Jwt:Issuer"],
            Audience = configuration["Jwt:Audience"],
            Subject = new ClaimsIdentity([new Claim("Id", userId.ToString()), new Claim("DomainId", domainId.ToString())]),
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = new SigningCredentials(standins::TokenIssuer.SigningKey(configuration), SecurityAlgorithms.HmacSha256),
        });
    }
}

/// <summary>
/// An HTTP client bound to one user's token, together with the domain that holds its data.
/// </summary>
public sealed record Caller(HttpClient Client, int DomainId);

/// <summary>
/// Test classes marked with this collection share one fixture instance, and so one database and one
/// host.
/// </summary>
[CollectionDefinition(nameof(ConsentApiCollection))]
public sealed class ConsentApiCollection : ICollectionFixture<ConsentApiFixture>;
