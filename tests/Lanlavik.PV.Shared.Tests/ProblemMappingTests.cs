/*
 * Hosts a probe controller on a test server and checks how PVServiceProviderController turns
 * results into HTTP answers. Errors become problem+json with the status of their error type.
 * Warnings turn the answer into 206, and an empty list without warnings gives 204. The older
 * ApiBusinessResult becomes the status and the errors it carries. Each probe action builds one
 * such result from its route or query values, and the tests read the status, content type and
 * body.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanlavik.PV.Shared.Tests;

[Route("probe")]
public sealed class ProbeController : PVServiceProviderController
{
    public sealed record Item(string Name);

    /// <summary>
    /// The route's error type is both the type of the single error and the suffix of its code, so
    /// each theory case checks the status of one type.
    /// </summary>
    [HttpGet("problem/{errorType}")]
    public ActionResult GetProblem(ErrorType errorType)
        => Result.Failure<Item>(Error.Custom($"Code.{errorType}", "Refused.", errorType)).Match((item, warnings) => Ok(item, warnings), Problem);

    /// <summary>
    /// Match sends a success to Ok with its warnings and a failure to Problem; with warn set, the
    /// single warning W1 turns the answer into 206.
    /// </summary>
    [HttpGet("item")]
    public ActionResult GetItem(bool warn)
        => Result.Success(new Item("a"), warn ? [Warning.Create("W1", "Careful.")] : []).Match((item, warnings) => Ok(item, warnings), Problem);

    /// <summary>
    /// With count 0 and warn false, OkOrNoContent gets an empty list and null warnings, which the
    /// theory expects as 204.
    /// </summary>
    [HttpGet("items")]
    public ActionResult GetItems(int count, bool warn)
        => OkOrNoContent(Enumerable.Range(0, count).Select(i => new Item($"{i}")).ToList(), warn ? [Warning.Create("W1", "Careful.")] : null);

    [HttpGet("legacy/{id}")]
    public ActionResult<ApiBusinessResult<Item>> GetLegacy(string id)
    {
        var apiBr = new ApiBusinessResult<Item>();
        // A non-Guid id is answered by InvalidParameter straight away, giving 400 with
        // InvalidParameterCode.
        if (!Guid.TryParse(id, out _))
            return InvalidParameter(apiBr, nameof(id));
        // A Guid id always ends in not-found. Error 404 is added to a framework BusinessResult and
        // merged in, and HttpGetResult turns that code into the status.
        var found = new Lanlavik.Data.BusinessResult();
        found.AddError(404, "No such item.");
        apiBr.Merge(found);
        return HttpGetResult(apiBr);
    }
}

/// <summary>
/// How <see cref="PVServiceProviderController"/> answers a Result or an ApiBusinessResult over HTTP.
/// </summary>
public sealed class ProblemMappingTests : IAsyncLifetime
{
    private WebApplication _app = null!;
    private HttpClient _client = null!;

    public async Task InitializeAsync()
    {
        // This is a minimal host on the test server. The controllers of this assembly are added as
        // an application part so that ProbeController is found.
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddControllers().AddApplicationPart(typeof(ProbeController).Assembly);
        _app = builder.Build();
        _app.MapControllers();
        await _app.StartAsync();
        // The client sends its requests straight to the in-memory server, with no port opened.
        _client = _app.GetTestClient();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    [Theory]
    [InlineData(ErrorType.Validation, 400)]
    [InlineData(ErrorType.Unauthorized, 401)]
    [InlineData(ErrorType.Forbidden, 403)]
    [InlineData(ErrorType.NotFound, 404)]
    [InlineData(ErrorType.Conflict, 409)]
    [InlineData(ErrorType.Business, 422)]
    [InlineData(ErrorType.UnprocessableEntity, 422)]
    [InlineData(ErrorType.Failure, 500)]
    public async Task Errors_become_a_problem_with_the_status_of_their_type(ErrorType errorType, int status)
    {
        var response = await _client.GetAsync($"probe/problem/{errorType}");
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal(status, (int)response.StatusCode);
        Assert.Equal("application/problem+json", response.Content.Headers.ContentType?.MediaType);
        var error = Assert.Single(body.GetProperty("errors").EnumerateArray());
        Assert.Equal($"Code.{errorType}", error.GetProperty("code").GetString());
        Assert.Equal("Refused.", error.GetProperty("message").GetString());
    }

    [Fact]
    public async Task Warnings_give_206_with_the_value_and_its_warnings()
    {
        var plain = await _client.GetAsync("probe/item?warn=false");
        var warned = await _client.GetAsync("probe/item?warn=true");
        var body = await warned.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal(HttpStatusCode.OK, plain.StatusCode);
        // Without warnings the body is the bare item, with no wrapper and no warnings property.
        Assert.Equal("{\"name\":\"a\"}", await plain.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.PartialContent, warned.StatusCode);
        Assert.Equal("a", body.GetProperty("name").GetString());
        // With a warning, the item's properties and a warnings array sit side by side in one
        // object.
        Assert.Equal("W1", body.GetProperty("warnings")[0].GetProperty("code").GetString());
    }

    [Theory]
    [InlineData(0, false, 204)]
    [InlineData(0, true, 206)]
    [InlineData(2, false, 200)]
    public async Task An_empty_result_without_warnings_gives_no_content_a_list_comes_in_results(int count, bool warn, int status)
    {
        var response = await _client.GetAsync($"probe/items?count={count}&warn={warn}");

        Assert.Equal(status, (int)response.StatusCode);
        // A 204 answer has no body, so only the other cases parse one.
        if (status != 204)
        {
            var body = await response.Content.ReadFromJsonAsync<JsonElement>();
            // Lists come wrapped in a results property, even an empty list that carries warnings.
            Assert.Equal(count, body.GetProperty("results").GetArrayLength());
        }
    }

    [Fact]
    public async Task The_older_answer_carries_the_status_and_the_errors_of_its_result()
    {
        var notFound = await _client.GetAsync($"probe/legacy/{Guid.NewGuid()}");
        var invalid = await _client.GetAsync("probe/legacy/not-a-guid");
        var notFoundBody = await notFound.Content.ReadFromJsonAsync<JsonElement>();
        var invalidBody = await invalid.Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
        // The framework's error number comes back as the code, in text form.
        Assert.Equal("404", notFoundBody.GetProperty("errors")[0].GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal(PVServiceProviderController.InvalidParameterCode, invalidBody.GetProperty("errors")[0].GetProperty("code").GetString());
    }
}
