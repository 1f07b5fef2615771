/*
 * Runs the orchestrator in memory and sends every HttpClient it builds through the fixture's
 * in-process API server, so forwarded calls reach the real API program. Each test builds a fresh
 * orchestrator host with a bearer token for one fixture user. Each test then checks that the API's
 * status and error code come back through the orchestrator unchanged.
 */
extern alias orchestrator;

using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Xunit;
using OrchestratorFieldController = orchestrator::Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldController;

namespace Lanlavik.PV.ParcelActivity.Tests;

/// <summary>
/// The orchestrator (018) as its Program.cs builds it, its calls to the ParcelActivity API answered by the real API
/// program (019) of the fixture: the orchestrator forwards with the caller's token and returns the API's answer.
/// </summary>
[Collection(nameof(ParcelActivityApiFixture))]
public sealed class OrchestratorThroughApiTests(ParcelActivityApiFixture fixture)
{
    private HttpClient OrchestratorClientFor(Guid userId)
    {
        // ConfigureAll reaches every named and typed client, so whichever client the orchestrator
        // uses gets the test server's handler as its primary handler instead of opening a network
        // connection.
        var orchestrator = new WebApplicationFactory<OrchestratorFieldController>().WithWebHostBuilder(host => host.ConfigureServices(services =>
            services.ConfigureAll<HttpClientFactoryOptions>(options =>
                options.HttpMessageHandlerBuilderActions.Add(handler => handler.PrimaryHandler = fixture.Factory.Server.CreateHandler()))));
        var client = orchestrator.CreateClient();
        // This is the token the orchestrator forwards, so the API judges rights by this user.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", fixture.TokenOf(userId));
        return client;
    }

    [Fact]
    public async Task A_fields_read_is_forwarded_and_the_answer_of_the_API_returned()
    {
        // The API refuses this farm code with 400 INVALID_FARMCODE. Finding that code in the body
        // shows the orchestrator returned the API's own answer.
        var response = await OrchestratorClientFor(fixture.UserId).GetAsync("api/parcelactivity/v1/fields?harvestYear=2025&farmNationalCode=00000000000000");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("INVALID_FARMCODE", body.GetProperty("errors")[0].GetProperty("code").GetString());
    }

    [Fact]
    public async Task A_user_without_the_activities_right_is_refused_by_the_API_through_the_orchestrator()
    {
        // The field id is random. The 403 with RightId.99.Forbidden shows the API's refusal
        // passing back through the orchestrator.
        var response = await OrchestratorClientFor(fixture.UserWithoutRights).GetAsync($"api/parcelactivity/v1/fields/{Guid.NewGuid()}/activities");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("RightId.99.Forbidden", body.GetProperty("errors")[0].GetProperty("code").GetString());
    }
}
