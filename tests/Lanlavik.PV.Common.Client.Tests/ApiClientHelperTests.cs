/*
 * Runs ApiClientHelper and MobilityClient against the local fake API that ClientServer starts. The
 * tests cover three cases: a page read that succeeds, each kind of error answer turned into an
 * ApiErrors, and Mobility calls that the server refuses throwing instead. The test that changes
 * the shared access token puts it back afterwards, so the other tests still pass.
 */
using Lanlavik.Progiciel.Authentication;
using Lanlavik.ComponentModel;
using Xunit;

namespace Lanlavik.PV.Common.Client.Tests;

public class ApiClientHelperTests
{
    public class Team
    {
        public string? Name { get; set; }
    }

    /// <summary>
    /// Calling the empty Start forces ClientServer's static constructor to run first. That
    /// constructor starts the listener, writes the settings and stores the token before any helper
    /// call.
    /// </summary>
    public ApiClientHelperTests() => ClientServer.Start();

    [Fact]
    public void Get_reads_a_page_from_the_configured_api_with_the_users_token()
    {
        // The server answers 200 only for the query "?page=1" on v1/teams. This pair is expected
        // to build exactly that query.
        var (result, errors) = new ApiClientHelper<Team>().Get("v1/teams", ("page", "1"));

        Assert.Null(errors);
        Assert.Equal(new[] { "North", "South" }, result.Results.Select(t => t.Name));
        // The server sends Total 3 and Limit 2, so three results at two per page make 2 pages. Its
        // Page is 1, so this is not the last page.
        Assert.Equal(2, result.TotalPagesCount);
        Assert.False(result.IsLastPage());
    }

    [Fact]
    public void Error_answers_come_back_as_api_errors()
    {
        var helper = new ApiClientHelper<Team>();

        // The server answers 500 with the plain text "server error", which is not JSON. The helper
        // is still expected to give a single error coded InternalServerError.
        var (_, serverError) = helper.Get("v1/fails");
        Assert.Equal(500, serverError.Status);
        Assert.Equal("InternalServerError", serverError.Errors.Single().Code);

        // "page=x" misses the "?page=1" case, so the server sends its 400 JSON body, which holds
        // one error coded PAGE.
        var (_, badRequest) = helper.Get("v1/teams", ("page", "x"));
        Assert.Equal("PAGE", badRequest.Errors.Single().Code);

        // The Owner reaches the same tokens context that ClientServer wrote. A wrong token makes
        // every call get 401 with an empty body, so the finally block restores ClientServer.Token
        // for later tests.
        var tokens = (ClientTokensContext)new Owner().InstanceFor(IProvidersHelper.IClientTokensContextDescription);
        tokens.WriteAccessToken("PV", "expired");
        try
        {
            ApiErrors unauthorized = helper.Delete("v1/teams", Guid.NewGuid());
            Assert.Equal(401, unauthorized.Status);
            Assert.Equal("Unauthorized_DELETE", unauthorized.Errors.Single().Code);
        }
        finally
        {
            tokens.WriteAccessToken("PV", ClientServer.Token);
        }
    }

    [Fact]
    public void Error_codes_with_an_empty_body_come_back_as_api_errors()
    {
        var helper = new ApiClientHelper<Team>();

        // v1/missing falls through to the server's 404 with an empty body. POST, PUT and DELETE
        // must each still give an error with that status.
        var (created, postError) = helper.Post("v1/missing", "{}");
        Assert.Null(created);
        Assert.Equal(404, postError.Status);
        Assert.Equal(404, helper.Put("v1/missing", Guid.NewGuid(), "{}").errors.Status);
        Assert.Equal(404, helper.Delete("v1/missing", Guid.NewGuid()).Status);
    }

    [Fact]
    public void Mobility_calls_refused_by_the_server_fail_with_an_http_error()
    {
        // Any token other than ClientServer.Token is refused, and each Mobility call is expected
        // to throw HttpRequestException rather than return.
        using var client = new MobilityClient { AccessToken = "expired" };
        var taskId = Guid.NewGuid();

        Assert.Throws<HttpRequestException>(() => client.SendFolderToDataServer("{}"));
        Assert.Throws<HttpRequestException>(() => client.HasTaskEnded(taskId));
        Assert.Throws<HttpRequestException>(() => client.JsonTransferSuccess(taskId));
    }

    /// <summary>
    /// This empty subclass only supplies an owner whose InstanceFor can resolve the client tokens
    /// context.
    /// </summary>
    private sealed class Owner : DescriptableObjectContextOwnerBase
    {
    }
}
