/*
 * Fakes the platform's web API inside the test process and points the client configuration at it.
 * The static constructor runs once and does the setup in order: it picks a free loopback port,
 * binds the HttpListener, starts the serving loop, writes a settings file with that port, sets the
 * configuration type and application information, and stores the token. Serve answers requests one
 * by one through Answer, which maps path, query and Authorization header to fixed status and body
 * pairs. Start is empty, and calling it only triggers this setup.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Configuration;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common.Client.Tests;

/// <summary>
/// The platform's web API on 127.0.0.1 (an HttpListener on a free port), named in the client settings file as the Local
/// services address, and the signed-in user's token in the client's tokens context.
/// </summary>
public static class ClientServer
{
    /// <summary>
    /// Answer compares the Authorization header against "Bearer " plus this value. Tests that swap
    /// the stored token must write this value back.
    /// </summary>
    public const string Token = "test-access-token";
    private static readonly HttpListener Listener = new();

    public static int Port { get; }

    static ClientServer()
    {
        // Port 0 lets the system choose a free loopback port. The probe is stopped so that the
        // HttpListener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        // HttpListener prefixes must end with a slash.
        Listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        Listener.Start();
        // The loop runs in the background and is not awaited, for as long as the listener keeps
        // listening.
        _ = System.Threading.Tasks.Task.Run(Serve);

        // A new Guid in the file name gives each test process its own settings file.
        string settings = Path.Combine(Path.GetTempPath(), $"lanlavik.client.{Guid.NewGuid():N}.json");
        // The double-dollar raw string keeps single braces as literal JSON, while {{Port}} is
        // interpolated.
        File.WriteAllText(settings, $$"""
            {
              "Client": { "ClientConfigurationDefault": "PV", "ConfigurationTypeDefault": "Local", "RadicalApplication": "PV" },
              "InstalledClientConfigurations": [
                { "ConfigurationName": "PV", "ConfigurationType": "Local", "DefaultMachineAddress": "127.0.0.1:{{Port}}", "RadicalApplication": "PV" }
              ]
            }
            """);
        SetupParameters.SettingsFile = settings;
        ServiceProvider.Instance.CurrentConfigurationType = ConfigurationType.Local;
        ConfigurationDeployment.ApplicationInformations = new ApplicationInformations { ApplicationName = "PV", Version = "1" };
        // The token is stored under "PV", the same name used as the configuration, the radical
        // application and the application name.
        var tokens = (ClientTokensContext)new Owner().InstanceFor(IProvidersHelper.IClientTokensContextDescription);
        tokens.WriteAccessToken("PV", Token);
    }

    /// <summary>Makes sure the server and settings are up.</summary>
    public static void Start()
    {
    }

    private sealed class Owner : DescriptableObjectContextOwnerBase
    {
    }

    private static async System.Threading.Tasks.Task Serve()
    {
        // Each request is fully answered before the next GetContextAsync, so requests are served
        // one at a time.
        while (Listener.IsListening)
        {
            HttpListenerContext context = await Listener.GetContextAsync();
            HttpListenerRequest request = context.Request;
            // The client builds its base address as "/" + "/{app}_{version}_WebCore/api/", so the path starts with "//";
            // like the platform's server, empty leading segments are ignored.
            (int status, string body) = Answer("/" + request.Url!.AbsolutePath.TrimStart('/'), request.Url.Query, request.Headers["Authorization"]);
            // The status must be set before the body is written, since HttpListener sends headers
            // on the first write.
            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private static (int, string) Answer(string path, string query, string? authorization)
    {
        // The token is checked first, so a wrong token gives 401 even on an unknown path.
        if (authorization != "Bearer " + Token)
            return (401, "");

        // Paths begin with "/PV_1_WebCore" because the application information is "PV" version
        // "1". For example, v1/teams with "?page=1" gives 200, while "?page=x" reaches the next
        // case and gives 400. The case with the when clause must therefore come first.
        return path switch
        {
            "/PV_1_WebCore/api/v1/teams" when query == "?page=1" =>
                (200, """{"Total":3,"Limit":2,"Page":1,"Results":[{"Name":"North"},{"Name":"South"}]}"""),
            "/PV_1_WebCore/api/v1/teams" => (400, """{"Title":"BadRequest","Status":400,"Errors":[{"Code":"PAGE","Message":"bad page"}]}"""),
            "/PV_1_WebCore/api/v1/fails" => (500, "server error"),
            "/PV_1_WebCore/api/transport/file" when query == "?name=plots.csv" => (200, "id;name\n1;North"),
            _ => (404, "")
        };
    }
}
