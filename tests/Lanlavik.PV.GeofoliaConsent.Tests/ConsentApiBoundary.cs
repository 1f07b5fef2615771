using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Lanlavik.PV.GeofoliaConsent.Tests;

/// <summary>
/// The HTTP boundary of the Consent API (005) and of ParcelActivity's internal fields filters (019), as the 013
/// adapters call them, on one port of 127.0.0.1: partners, a partner's contracts, consents kept per caller domain
/// (from the bearer token), and the fields of a harvest year.
/// </summary>
public sealed class ConsentApiBoundary : IAsyncDisposable
{
    /// <summary>
    /// One consent as kept here: contract, concept id and instance id as strings, and the starting
    /// date that get-consented returns as its consented date.
    /// </summary>
    public sealed record Stored(Guid ContractId, string ConceptId, string ConceptInstanceId, DateTime Starting);
    public sealed record FieldRow(Guid Id, string Name, Guid HarvestYearId, Guid FarmId, string FarmName, Guid? CropId, string? CropName, decimal Surface);

    /// <summary>
    /// Partner id to its name and contract ids; the contracts route indexes this map directly, so
    /// it answers only for a partner seeded here.
    /// </summary>
    public readonly ConcurrentDictionary<Guid, (string Name, Guid[] Contracts)> Partners = new();
    public readonly ConcurrentDictionary<int, List<Stored>> Consents = new();
    public readonly List<FieldRow> Fields = [];
    readonly WebApplication _app;

    public ConsentApiBoundary(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(o => o.Listen(System.Net.IPAddress.Loopback, port));
        _app = builder.Build();
        var app = _app;

        app.MapGet("api/consent/v2/partners", () => Partners.Select(p => new { id = p.Key, name = p.Value.Name }));
        app.MapGet("api/consent/v2/partners/{id:guid}", (Guid id) =>
            Partners.TryGetValue(id, out var p) ? Results.Ok(new { name = p.Name, code = "P" }) : Results.NotFound());
        app.MapGet("api/consent/v3/partners/{id:guid}/partner-contracts", (Guid id) =>
            Partners[id].Contracts.Select(c => new { id = c, name = "Contract " + c, creationDate = DateTime.UtcNow }));

        app.MapPost("api/consent/v3/get-consented", (HttpContext context, JsonElement body) =>
        {
            var contracts = body.GetProperty("contractIds").EnumerateArray().Select(e => e.GetGuid()).ToList();
            var concept = body.GetProperty("conceptId").GetString();
            var instances = body.GetProperty("conceptInstanceIds").EnumerateArray().Select(e => e.GetString()).ToList();
            // Only stored matches come back, each with isConsented true; an asked instance without
            // a consent is absent from the answer rather than listed as false.
            return Of(context).Where(c => contracts.Contains(c.ContractId) && c.ConceptId == concept && instances.Contains(c.ConceptInstanceId))
                .Select(c => new { contractId = c.ContractId, conceptInstanceId = c.ConceptInstanceId, isConsented = true, consented = c.Starting }).ToList();
        });
        app.MapPost("api/consent/v2/partnercontracts/{contractId:guid}/save-consents", (HttpContext context, Guid contractId, JsonElement body) =>
        {
            var list = Of(context);
            // Deletions run before additions under the list's lock, so a pair both deleted and
            // added in one request ends up stored once, and two requests of one domain never
            // interleave their changes.
            lock (list)
            {
                foreach (var c in body.GetProperty("toDelete").EnumerateArray())
                    list.RemoveAll(s => s.ContractId == contractId && s.ConceptId == c.GetProperty("conceptId").GetString() && s.ConceptInstanceId == c.GetProperty("conceptInstanceId").GetString());
                foreach (var c in body.GetProperty("toAdd").EnumerateArray())
                    list.Add(new Stored(contractId, c.GetProperty("conceptId").GetString()!, c.GetProperty("conceptInstanceId").GetString()!, c.GetProperty("startingDate").GetDateTime()));
            }
            return Results.StatusCode(201);
        });
        app.MapDelete("api/consent/v2/partnercontracts/{contractId:guid}/consents", (HttpContext context, Guid contractId) =>
        {
            var list = Of(context);
            lock (list) list.RemoveAll(s => s.ContractId == contractId);
            return Results.Ok(new { warnings = Array.Empty<object>() });
        });
        app.MapPost("api/consent/v3/delete-batch-consents", (HttpContext context, JsonElement body) =>
        {
            var contractId = body.GetProperty("contractId").GetGuid();
            var concept = body.GetProperty("conceptId").GetString();
            // Instance ids are parsed as Guids and compared in Guid.ToString form, so only
            // consents stored in that form can match, and a body id that isn't a Guid makes
            // GetGuid throw.
            var ids = body.GetProperty("conceptInstanceIds").EnumerateArray().Select(e => e.GetGuid().ToString()).ToList();
            var list = Of(context);
            lock (list) list.RemoveAll(s => s.ContractId == contractId && s.ConceptId == concept && ids.Contains(s.ConceptInstanceId));
            return Results.NoContent();
        });

        app.MapPost("api/parcelactivity/v2/fields/internal/filters", (int page, int limit, JsonElement body) =>
        {
            var year = body.GetProperty("harvestYearId").GetGuid();
            var farms = body.GetProperty("farmIds").EnumerateArray().Select(e => e.GetGuid()).ToList();
            var rows = Fields.Where(f => f.HarvestYearId == year && farms.Contains(f.FarmId)).OrderBy(f => f.FarmName).ThenBy(f => f.Name).ToList();
            // Pages are 1-based: page 2 with limit 10 skips the first 10 sorted rows and takes the
            // next 10, while total counts every match before paging.
            return new { total = rows.Count, limit, page, results = rows.Skip((page - 1) * limit).Take(limit) };
        });
    }

    public Task StartAsync() => _app.StartAsync();

    /// <summary>
    /// GetOrAdd creates the domain's list empty on first access, so tests and routes always share
    /// one list per domain.
    /// </summary>
    public List<Stored> Of(int domainId) => Consents.GetOrAdd(domainId, _ => []);

    List<Stored> Of(HttpContext context) => Of(DomainId(context));

    /// <summary>The DomainId claim of the bearer token (its signature is the program's to check).</summary>
    static int DomainId(HttpContext context)
    {
        // Takes the payload, the middle segment of the JWT, and turns base64url into base64 by
        // mapping '-' to '+' and '_' to '/'.
        var payload = context.Request.Headers.Authorization.ToString().Split('.')[1].Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of four: a length of 10 gets (4 - 10 % 4) % 4 = 2 '=' signs, and a
        // length of 12 gets none.
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        // The claim must be a JSON string holding an integer: a numeric claim makes GetString
        // throw, and non-integer text makes int.Parse throw.
        return int.Parse(doc.RootElement.GetProperty("DomainId").GetString()!);
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
