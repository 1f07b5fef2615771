/*
 * Runs an HttpListener on a free loopback port that records the last request and answers every
 * request with a status and body the test can change. Each test sets that answer, calls
 * TestCredentials with settings that point at the listener, and checks the boolean value and the
 * violation kinds. xUnit builds a new instance per test, so each test gets its own listener, and
 * Dispose closes it, which also ends the serving loop.
 */
using System.Net;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.SpecificationDiagnosis;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// Testing the credentials of the specification diagnosis web service: the engine logs in (api/login) and accepts only a
/// three-part token. The service is answered here by a listener on 127.0.0.1 started by the test.
/// </summary>
public sealed class SpecificationDiagnosisCredentialsTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _url;
    /// <summary>
    /// Body returned to every request: by default a JSON string holding a three-part token; tests
    /// replace it before calling the service.
    /// </summary>
    private string _answer = "\"header.payload.signature\"";
    /// <summary>
    /// Status of every answer, OK unless a test sets a failure.
    /// </summary>
    private HttpStatusCode _status = HttpStatusCode.OK;
    /// <summary>
    /// Last request seen, as method, path and body; it stays null when the service is never called.
    /// </summary>
    public string? PostedBody;

    public SpecificationDiagnosisCredentialsTests()
    {
        int port = FreePort();
        // HttpListener prefixes must end with a slash.
        _url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(_url);
        _listener.Start();
        // The serving loop runs in the background without being awaited, while the test thread
        // calls the service.
        _ = Task.Run(Serve);
    }

    private static int FreePort()
    {
        // Binding port 0 lets the system choose an unused port, which is read back and then
        // released for the HttpListener.
        var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Closing the listener makes GetContextAsync throw, and the catch ends the loop.
            try { context = await _listener.GetContextAsync(); } catch { return; }
            // The request is read in full before the answer is written, so PostedBody is set by
            // the time the client receives the response.
            using (var reader = new StreamReader(context.Request.InputStream))
                PostedBody = $"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath} {await reader.ReadToEndAsync()}";
            context.Response.StatusCode = (int)_status;
            byte[] body = Encoding.UTF8.GetBytes(_answer);
            await context.Response.OutputStream.WriteAsync(body);
            // Closing the response sends it and ends this request, and the loop then waits for the
            // next one.
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    private SpecificationDiagnosisSettings Settings() => new() { Url = _url, Login = "farm-user", Password = "secret" };

    [Fact]
    public void Credentials_the_service_answers_with_a_token_are_valid()
    {
        BusinessResult<bool> result = new SpecificationDiagnosisService().TestCredentials(Settings());

        Assert.True(result.Value);
        Assert.True(result.IsSuccess);
        // The login is a POST to api/login with a JSON body holding the settings' login and
        // password under UserName and Password.
        Assert.Equal("POST /api/login {\"UserName\":\"farm-user\",\"Password\":\"secret\"}", PostedBody);
    }

    [Theory]
    [InlineData("\"WrongPassword\"", BusinessErrorKindsPV.SpecificationDiagnosis.WrongPassword)]
    [InlineData("\"WrongLogin\"", BusinessErrorKindsPV.SpecificationDiagnosis.WrongLogin)]
    [InlineData("\"not-a-token\"", BusinessErrorKindsPV.SpecificationDiagnosis.WrongLogin)]
    public void A_refused_login_is_invalid_and_says_why(string answer, int errorKind)
    {
        // Serve reads the field on each request, so the next call gets this answer; a body without
        // three parts, such as not-a-token, also counts as a wrong login.
        _answer = answer;

        BusinessResult<bool> result = new SpecificationDiagnosisService().TestCredentials(Settings());

        Assert.False(result.Value);
        Assert.True(result.HasViolations(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError));
        Assert.True(result.HasViolations(errorKind));
    }

    [Fact]
    public void A_failing_service_gives_the_api_error()
    {
        _status = HttpStatusCode.InternalServerError;

        BusinessResult<bool> result = new SpecificationDiagnosisService().TestCredentials(Settings());

        Assert.False(result.Value);
        Assert.True(result.HasViolations(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError));
        // A server error gives only the API error, never a wrong login.
        Assert.False(result.HasViolations(BusinessErrorKindsPV.SpecificationDiagnosis.WrongLogin));
    }

    [Fact]
    public void Missing_settings_are_invalid_without_calling_the_service()
    {
        // Without a password the service is never reached, so PostedBody stays null; null settings
        // are refused the same way.
        BusinessResult<bool> result = new SpecificationDiagnosisService().TestCredentials(new SpecificationDiagnosisSettings { Url = _url, Login = "farm-user" });

        Assert.False(result.Value);
        Assert.Null(PostedBody);
        Assert.False(new SpecificationDiagnosisService().TestCredentials(null).Value);
    }
}
