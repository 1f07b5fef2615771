using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Lanlavik.PV.GeofoliaConsent.Tests;

/// <summary>
/// Starts the GeofoliaConsent program (015) and the service stand-ins (token issuer, Right, ACL, Resource) as processes
/// on free ports of 127.0.0.1, with the Consent API and ParcelActivity boundary in process; the program's
/// appsettings.json is passed on with those ports.
/// </summary>
public sealed class Programs : IAsyncLifetime
{
    public ConsentApiBoundary Consent = null!;
    public HttpClient Api = null!, StandIns = null!;
    /// <summary>
    /// The first of five consecutive ports. The base itself issues tokens, +1 keeps users' farms
    /// and rights, +2 serves ACL client settings, and +3 is the one waited on.
    /// </summary>
    public int StandInsBase;
    readonly List<Process> _processes = [];
    readonly StringBuilder _output = new();

    public async Task InitializeAsync()
    {
        // Walks up from the test output folder until it reaches the folder holding
        // Lanlavik.PV.sln, which every built output path starts from.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Lanlavik.PV.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name;

        StandInsBase = FreePorts(5);
        int consentPort = FreePorts(1), apiPort = FreePorts(1);
        Consent = new ConsentApiBoundary(consentPort);
        await Consent.StartAsync();
        Start(Path.Combine(root, "stubs/ServiceStandIns/bin", configuration, "net10.0"), "ServiceStandIns.dll", "--PortBase", StandInsBase.ToString());

        // The program's own settings, every port moved: Consent API and ParcelActivity to the boundary, stand-ins to theirs.
        var apiDir = Path.Combine(root, "015_LanlavikPV/bin", configuration, "net10.0");
        var settings = new List<string>();
        Flatten(JsonDocument.Parse(File.ReadAllText(Path.Combine(apiDir, "appsettings.json"))).RootElement, "", settings);
        var args = settings.Where(s => !s.StartsWith("Jwt:")).Select(s => "--" + s
            .Replace(":5101", $":{consentPort}").Replace(":5103", $":{consentPort}").Replace(":5102", $":{apiPort}")
            .Replace(":5191", $":{StandInsBase + 1}").Replace(":5192", $":{StandInsBase + 2}").Replace(":5193", $":{StandInsBase + 3}"));
        Start(apiDir, "Lanlavik.PV.GeofoliaConsent.Api.dll", [.. args]);

        Api = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{apiPort}/api/geofolia-Consent/v2/") };
        StandIns = new HttpClient();
        await WaitFor(StandInsBase + 3);
        await WaitFor(apiPort);
        await WaitFor(consentPort);
    }

    /// <summary>A token of the token issuer stand-in for a new user of the domain, whose farms and rights the Right stand-in keeps.</summary>
    public async Task<string> SignIn(int domainId, Guid userId, Guid[] farms, bool consentAdmin = false)
    {
        var url = $"http://127.0.0.1:{StandInsBase + 1}/users/{userId}";
        (await StandIns.PutAsJsonAsync(url + "/farms", farms.Select(f => new { id = f, farmName = "Farm " + f }))).EnsureSuccessStatusCode();
        (await StandIns.PutAsJsonAsync(url + "/rights", consentAdmin ? [new { rightId = "ConsentAdminRight", rightKind = 16 }] : Array.Empty<object>())).EnsureSuccessStatusCode();
        // Both claims are sent as strings, the form the boundary's DomainId reader expects.
        var token = await (await StandIns.PostAsJsonAsync($"http://127.0.0.1:{StandInsBase}/token", new Dictionary<string, string> { ["Id"] = userId.ToString(), ["DomainId"] = domainId.ToString() }))
            .Content.ReadFromJsonAsync<JsonElement>();
        return token.GetProperty("access_token").GetString()!;
    }

    public HttpRequestMessage Request(HttpMethod method, string url, string token, object? body = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body is null ? null : JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    void Start(string dir, string dll, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(dir, dll));
        foreach (var a in args) info.ArgumentList.Add(a);
        var process = Process.Start(info)!;
        // Both redirected streams are read continuously into one buffer, locked because the two
        // handlers can run at once. This way a child never blocks on a full pipe, and its output
        // can appear in a timeout message.
        process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _processes.Add(process);
    }

    async Task WaitFor(int port)
    {
        // 300 attempts with 100 ms pauses after each refused connection, about 30 seconds before a
        // program that never listens fails with its output.
        for (var i = 0; i < 300; i++)
        {
            using var client = new TcpClient();
            try { await client.ConnectAsync(IPAddress.Loopback, port); return; }
            catch (SocketException) { await Task.Delay(100); }
        }
        throw new TimeoutException($"Nothing listens on {port}:\n{_output}");
    }

    static int FreePorts(int count)
    {
        // Picks random bases from 20000 to 39999 until count consecutive ports all bind, then
        // releases them for the caller.
        for (var port = Random.Shared.Next(20000, 40000); ; port = Random.Shared.Next(20000, 40000))
        {
            var listeners = new List<TcpListener>();
            try
            {
                for (var i = 0; i < count; i++) { var l = new TcpListener(IPAddress.Loopback, port + i); l.Start(); listeners.Add(l); }
                return port;
            }
            catch (SocketException) { }
            finally { listeners.ForEach(l => l.Stop()); }
        }
    }

    static void Flatten(JsonElement element, string prefix, List<string> into)
    {
        // Anything but an object, arrays included, is written whole as prefix=value, using a
        // string's raw text and JSON text for other kinds. Object members extend the prefix with
        // ':'.
        if (element.ValueKind != JsonValueKind.Object) { into.Add($"{prefix}={element}"); return; }
        foreach (var p in element.EnumerateObject()) Flatten(p.Value, prefix.Length == 0 ? p.Name : $"{prefix}:{p.Name}", into);
    }

    public async Task DisposeAsync()
    {
        // entireProcessTree also ends any process that a started dotnet spawned.
        foreach (var p in _processes) { p.Kill(entireProcessTree: true); await p.WaitForExitAsync(); }
        await Consent.DisposeAsync();
    }
}
