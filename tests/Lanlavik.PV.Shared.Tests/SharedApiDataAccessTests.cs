using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanlavik.PV.Shared.Tests;

/// <summary>
/// The adapters of 021 as <c>AddSharedApiDataAccess</c> joins them: called while serving a request on
/// 127.0.0.1, they reach the Right and ACL routes relative to that request's base URL and pass on
/// its Authorization and caller-domain headers. The same listener plays the Right and ACL services.
/// </summary>
public sealed class SharedApiDataAccessTests : IAsyncLifetime
{
    private static readonly Guid PartnerId = Guid.Parse("6a1f1e5e-8f4c-4d35-9d0e-0b1d6f3c2a10");
    private static readonly Guid UserId = Guid.Parse("0c7d2b44-5e1a-4f7e-9a55-2f0f3a5b9e21");
    private static readonly Guid FarmId = Guid.Parse("e2b8a1c4-7d3f-4b6a-8e19-5c0d4f2a7b36");

    private WebApplication _app = null!;
    private HttpClient _client = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Urls:Right:Right"] = "right",
            ["Urls:Right:User"] = "right/user",
            ["Urls:ACL:AuthenticatedUser"] = "acl/authenticated-user",
        });
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddSharedApiDataAccess(builder.Configuration);

        _app = builder.Build();
        _app.UseHeaderPropagation();
        MapStandIns(_app);
        MapProbes(_app);
        await _app.StartAsync();

        _client = new HttpClient { BaseAddress = new Uri(_app.Urls.First()) };
        _client.DefaultRequestHeaders.Authorization = new("Bearer", "token-1");
    }

    public async Task DisposeAsync()
    {
        _client.Dispose();
        await _app.DisposeAsync();
    }

    /// <summary>
    /// Right and ACL services: they answer only a caller carrying the propagated bearer token; the
    /// caller-domain header "missing" plays an unknown user.
    /// </summary>
    private static void MapStandIns(WebApplication app)
    {
        static bool Authorized(HttpRequest request) => request.Headers.Authorization == "Bearer token-1";

        app.MapPost("right/has-rights", (HttpRequest request, List<HasRightParameter> rights) =>
            Authorized(request)
                ? Results.Ok(rights.ToDictionary(r => r.RightId!, r => r.RightId == "13" && r.RightKind == 2))
                : Results.Unauthorized());

        app.MapGet("right/user/authorized-farms", (HttpRequest request) =>
            request.Headers["caller-domain"] == "missing"
                ? Results.StatusCode(500)
                : Results.Ok(new[] { new { id = FarmId, farmName = "North", farmGroupId = Guid.Empty, nationalCode = "123" } }));

        app.MapGet("acl/authenticated-user/partner", (HttpRequest request) =>
            request.Headers["caller-domain"] == "missing"
                ? Results.Json(new { errors = new[] { new { code = "User.Partner.NotFound", message = "No partner." } } }, statusCode: 404)
                : Results.Ok(new
                {
                    partnerId = PartnerId,
                    userId = UserId,
                    dataConsumptionModeCode = "THIRD-PARTY",
                    warnings = new[] { new { code = "W1", message = "Partial." } }
                }));
    }

    private static void MapProbes(WebApplication app)
    {
        app.MapGet("probe/rights", async (IRightAdapter rights) =>
        {
            var granted = await rights.GetRightsAsync([Right("13"), Right("14")]);
            var checkResult = await rights.CheckRightsAsync(
            [
                new HasRightParameterWithErrorMessage { HasRightParameter = Right("13"), ErrorMessage = "no 13" },
                new HasRightParameterWithErrorMessage { HasRightParameter = Right("14"), ErrorMessage = "no 14", ErrorCode = "RIGHT_14" },
            ]);
            return Results.Ok(new { granted, forbidden = checkResult.IsError ? checkResult.Errors.Select(e => $"{e.ErrorType}:{e.Code}:{e.Message}") : [] });
        });

        app.MapGet("probe/farms", async (IAuthorizedFarmAdapter farms) =>
        {
            try
            {
                return Results.Ok((await farms.GetAuthorizedFarmsAsync()).Select(f => f.Id));
            }
            catch (AdapterCallException ex)
            {
                return Results.Text($"{ex.Message}:{ex.StatusCode}");
            }
        });

        app.MapGet("probe/partner", async (IACLAdapter acl) =>
        {
            var partner = await acl.GetPartnerFromAutenticatedUserAsync();
            return partner.IsSuccess
                ? Results.Ok(new { partner.Value.PartnerId, mode = partner.Value.DataConsumptionMode.ToString(), warnings = partner.Warnings.Select(w => w.Code) })
                : Results.Ok(new { errors = partner.Errors.Select(e => $"{e.ErrorType}:{e.Code}") });
        });
    }

    private static HasRightParameter Right(string id) => new() { RightId = id, RightKind = 2 };

    private Task<JsonElement> GetAsync(string url, string? callerDomain = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (callerDomain is not null)
            request.Headers.Add("caller-domain", callerDomain);
        return SendAsync(request);

        async Task<JsonElement> SendAsync(HttpRequestMessage message)
        {
            var response = await _client.SendAsync(message);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }
    }

    [Fact]
    public async Task Rights_are_asked_of_the_Right_service_with_the_callers_token()
    {
        var body = await GetAsync("probe/rights");

        Assert.True(body.GetProperty("granted").GetProperty("13").GetBoolean());
        Assert.False(body.GetProperty("granted").GetProperty("14").GetBoolean());
        Assert.Equal(["Forbidden:RIGHT_14:no 14"], body.GetProperty("forbidden").EnumerateArray().Select(e => e.GetString()));
    }

    [Fact]
    public async Task Authorized_farms_are_read_and_a_failing_service_raises_an_adapter_error()
    {
        var farms = await GetAsync("probe/farms");
        var failed = await _client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "probe/farms") { Headers = { { "caller-domain", "missing" } } });

        Assert.Equal([FarmId], farms.EnumerateArray().Select(f => f.GetGuid()));
        Assert.Equal("AuthorizedFarm API error:InternalServerError", await failed.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_partner_of_the_user_is_read_with_its_mode_and_warnings_or_the_errors_of_the_ACL()
    {
        var found = await GetAsync("probe/partner");
        var missing = await GetAsync("probe/partner", callerDomain: "missing");

        Assert.Equal(PartnerId, found.GetProperty("partnerId").GetGuid());
        Assert.Equal(nameof(DataConsumptionModes.ThirdParty), found.GetProperty("mode").GetString());
        Assert.Equal(["W1"], found.GetProperty("warnings").EnumerateArray().Select(w => w.GetString()));
        Assert.Equal([$"{ErrorType.NotFound}:User.Partner.NotFound"], missing.GetProperty("errors").EnumerateArray().Select(e => e.GetString()));
    }
}
