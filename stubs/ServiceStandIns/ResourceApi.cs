// Stand-in for the Resource API (harvest years), on 127.0.0.1:<PortBase+3> (5193). It keeps in memory what is posted to it
// and answers from it.
//   GET  /api/resources/v2/harvest-years   [{id, name}]
//   POST /api/resources/v2/harvest-years   body {"id": optional guid, "name": "2025"}: adds (or replaces) a harvest year.
using System.Collections.Concurrent;

public static partial class ResourceApi
{
    public sealed record HarvestYear(Guid Id, string Name);

    public static readonly ConcurrentDictionary<Guid, HarvestYear> HarvestYears = new();

    public static WebApplication MapResourceApi(this WebApplication app, int port)
    {
        var resources = app.MapGroup("api/resources").RequireHost($"*:{port}");

        resources.MapGet("v2/harvest-years", () => HarvestYears.Values.OrderBy(h => h.Name).ToList());

        // Body {"id": optional Guid, "name": "2025"}: adds or replaces a harvest year.
        resources.MapPost("v2/harvest-years", (HarvestYearInput input) =>
        {
            if (string.IsNullOrWhiteSpace(input.Name)) return Results.BadRequest(new { errors = new[] { new { code = "name", message = "name is required." } } });
            var year = new HarvestYear(input.Id ?? Guid.NewGuid(), input.Name);
            HarvestYears[year.Id] = year;
            return Results.Created($"v2/harvest-years/{year.Id}", year);
        });

        return app;
    }

    public sealed record HarvestYearInput(Guid? Id, string? Name);
}
