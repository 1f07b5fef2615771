/*
 * Pairs the orchestrator, built by WebApplicationFactory, with a Kestrel app on a loopback port.
 * The orchestrator's v1 and v2 field URLs are pointed at that app. Each test makes one call and
 * checks two things: what the orchestrator returns, and the exact line the fake recorded for the
 * request it forwarded. _calls holds those lines in arrival order. The last test builds the
 * orchestrator with one URL blanked to check its option validation.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Options;
using Xunit;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Tests;

/// <summary>
/// The orchestrator as its Program.cs builds it, in front of the ParcelActivity API's internal field
/// routes played on 127.0.0.1 by a listener of this test: it forwards each call there with the
/// caller's bearer token and returns the answer, a refusal included.
/// </summary>
public sealed class OrchestratorForwardingTests : IAsyncLifetime
{
    /// <summary>
    /// Fixed ids, so the expected forwarded paths and bodies can be written out in the assertions.
    /// </summary>
    private static readonly Guid FieldId = Guid.Parse("9b1f3c52-4e7a-4d0b-8a66-1c2d3e4f5a6b");
    private static readonly Guid CropId = Guid.Parse("2d4e6f80-1a3b-4c5d-9e7f-8a9b0c1d2e3f");

    private readonly List<string> _calls = [];
    private WebApplication _parcelActivityApi = null!;
    private WebApplicationFactory<FieldController> _orchestrator = null!;
    private HttpClient _client = null!;
    private string _token = null!;

    public async Task InitializeAsync()
    {
        _parcelActivityApi = MapParcelActivityApi();
        await _parcelActivityApi.StartAsync();
        // Port 0 lets the system choose, and the bound address is known only after StartAsync, so
        // the fake starts before the orchestrator's settings are built from it.
        var baseUrl = _parcelActivityApi.Urls.First();

        // Only the v1 and v2 field URLs are moved to the fake; the other URLs keep their
        // configured values.
        _orchestrator = new WebApplicationFactory<FieldController>().WithWebHostBuilder(builder => builder
            .UseSetting("Urls:ParcelActivity:Field", $"{baseUrl}/api/parcelactivity/v1/fields/internal")
            .UseSetting("Urls:ParcelActivity:FieldV2", $"{baseUrl}/api/parcelactivity/v2/fields/internal"));
        _client = _orchestrator.CreateClient();
        _token = Tokens.For(Guid.NewGuid());
        // Every client request carries this token, and the assertions expect the very same header
        // on the forwarded call.
        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
    }

    public async Task DisposeAsync()
    {
        // The client and the orchestrator are released before the fake they call.
        _client.Dispose();
        await _orchestrator.DisposeAsync();
        await _parcelActivityApi.DisposeAsync();
    }

    [Fact]
    public async Task A_field_crop_read_is_forwarded_with_the_callers_token_and_its_answer_returned()
    {
        var response = await _client.GetAsync($"/api/parcelactivity/v1/fields/{FieldId}/crops");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal(CropId, body!["result"]!["cropId"]!.GetValue<Guid>());
        Assert.Equal("Blé tendre d'hiver", body["result"]!["cropName"]!.GetValue<string>());
        // The public route maps to the internal one by inserting internal after fields, and the v1
        // result comes back as the fake wrote it.
        Assert.Equal($"GET /api/parcelactivity/v1/fields/internal/{FieldId}/crops Bearer {_token}", Assert.Single(_calls));
    }

    [Fact]
    public async Task A_user_without_the_right_is_refused_with_the_answer_of_the_parcel_activity_api()
    {
        var response = await _client.GetAsync($"/api/parcelactivity/v1/fields/{FieldId}/activities?status=1&operationKindIds=3,4&page=2&limit=10");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal("FORBIDDEN", body!["errors"]![0]!["code"]!.GetValue<string>());
        // The 403 and its error body pass through unchanged. The forwarded query is rebuilt in its
        // own order: operationKindIds before status, with paging last.
        Assert.Equal($"GET /api/parcelactivity/v1/fields/internal/{FieldId}/activities?operationKindIds=3,4&status=1&page=2&limit=10 Bearer {_token}", Assert.Single(_calls));
    }

    [Fact]
    public async Task A_v2_fields_search_posts_its_business_request_and_pages_in_the_query()
    {
        var response = await _client.PostAsJsonAsync(
            "/api/parcelactivity/v2/fields/filters?fromDateTime=2025-03-01T10:00:00%2B02:00&page=1&limit=20&sort=name",
            new { harvestYearId = CropId, fieldKind = 1 });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal(1, body!["total"]!.GetValue<int>());
        Assert.Equal("Les Grands Champs", body["results"]![0]!["name"]!.GetValue<string>());
        // The +02:00 time reaches the fake as 08:00Z with encoded colons, and sort moves ahead of
        // page and limit. The forwarded body lists properties the caller never sent, with the
        // values this string fixes.
        Assert.Equal(
            $"POST /api/parcelactivity/v2/fields/internal/filters?fromDateTime=2025-03-01T08%3A00%3A00Z&sort=name&page=1&limit=20 Bearer {_token} {{\"harvestYearId\":\"{CropId}\",\"fieldIds\":null,\"farmIds\":null,\"fieldKind\":1,\"projectionLevel\":6,\"cropIds\":null,\"cropFilter\":0}}",
            Assert.Single(_calls));
    }

    [Fact]
    public void The_orchestrator_does_not_start_without_its_four_parcel_activity_urls()
    {
        using var factory = new WebApplicationFactory<FieldController>().WithWebHostBuilder(builder => builder
            .UseSetting("Urls:ParcelActivity:ActivityV2", ""));

        // Options are validated when the host is built, which CreateClient triggers, and the
        // message names the blank setting.
        var error = Assert.Throws<OptionsValidationException>(() => factory.CreateClient());
        Assert.Contains("ActivityV2", error.Message);
    }

    /// <summary>
    /// The internal field routes of the ParcelActivity API, as that API answers them: v1 in the
    /// { result, errors, warnings } body, v2 with the page itself; the activities route refuses
    /// (this user holds no right 99). Each call is recorded with its Authorization header.
    /// </summary>
    private WebApplication MapParcelActivityApi()
    {
        var builder = WebApplication.CreateBuilder();
        // Not the orchestrator's appsettings.json copied beside the tests: its Kestrel endpoint is the orchestrator's own port.
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddInMemoryCollection();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            // Buffering, then rewinding to 0 after the read, lets the route still read the body
            // after the recorder has; leaveOpen keeps the reader from disposing the request
            // stream.
            context.Request.EnableBuffering();
            var body = await new StreamReader(context.Request.Body, Encoding.UTF8, leaveOpen: true).ReadToEndAsync();
            context.Request.Body.Position = 0;
            // The body is appended only when there is one, so a recorded GET ends at the
            // Authorization header.
            _calls.Add($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} {context.Request.Headers.Authorization}{(body.Length > 0 ? " " + body : "")}");
            await next();
        });
        app.MapGet("/api/parcelactivity/v1/fields/internal/{id:guid}/crops", (Guid id) => Results.Ok(new
        {
            result = new { fieldId = id, cropId = CropId, cropName = "Blé tendre d'hiver" },
            errors = Array.Empty<object>(),
            warnings = Array.Empty<object>()
        }));
        app.MapGet("/api/parcelactivity/v1/fields/internal/{id:guid}/activities", () => Results.Json(new
        {
            result = (object?)null,
            errors = new[] { new { code = "FORBIDDEN", message = "The user does not hold the right to read activities." } },
            warnings = Array.Empty<object>()
        }, statusCode: StatusCodes.Status403Forbidden));
        // Returns the same one-row page for any body and query, so forwarding is checked only
        // through the recorded call.
        app.MapPost("/api/parcelactivity/v2/fields/internal/filters", () => Results.Ok(new
        {
            total = 1,
            limit = 20,
            page = 1,
            results = new[] { new { id = FieldId, farmId = Guid.NewGuid(), harvestYearId = CropId, name = "Les Grands Champs", kind = 1 } }
        }));
        return app;
    }
}
