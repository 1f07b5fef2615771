// Stand-in for the Resource API's referential items that the ParcelActivity API reads (its 016 Adapters), on
// 127.0.0.1:<PortBase+3> (5193), beside the harvest years of ResourceApi.cs. It keeps in memory what is posted to it
// and answers from it.
//   POST /api/resources/v2/referential/{kind}        body: one JSON object or an array of them; each is kept under its
//        "id" ("resourceId" for translations; batch numbers also under "{supplyId}:{code}").
//   GET  /api/resources/v2/referential/{kind}/{key}  the object kept under that key, 404 when none.
//   GET  /api/resources/v2/referential/{kind}        all the objects of that kind.
// Kinds the adapters read: operations, motivations, units, translations ({resourceId, text}), phytos, seeds-plants,
// fertilizers, other-supplies, batch-numbers, supplies ({id, supplyCategoryId}), targets, treatment-kinds,
// thirds ({id, thirdKindIds}).
using System.Collections.Concurrent;
using System.Text.Json;

public static partial class ResourceApi
{
    private static readonly ConcurrentDictionary<string, JsonElement> ReferentialItems = new(StringComparer.OrdinalIgnoreCase);

    public static WebApplication MapResourceApiReferential(this WebApplication app, int port)
    {
        var referential = app.MapGroup("api/resources/v2/referential").RequireHost($"*:{port}");

        referential.MapPost("{kind}", (string kind, JsonElement body) =>
        {
            var items = body.ValueKind == JsonValueKind.Array ? body.EnumerateArray().ToList() : [body];
            foreach (var item in items)
            {
                var keys = KeysOf(kind, item).ToList();
                if (keys.Count == 0)
                    return Results.BadRequest(new { errors = new[] { new { code = "id", message = "Each item needs an \"id\" (\"resourceId\" for translations)." } } });
                foreach (var key in keys)
                    ReferentialItems[$"{kind}/{key}"] = item.Clone();
            }
            return Results.NoContent();
        });

        referential.MapGet("{kind}/{key}", (string kind, string key) =>
            ReferentialItems.TryGetValue($"{kind}/{key}", out var item) ? Results.Ok(item) : Results.NotFound());

        referential.MapGet("{kind}", (string kind) =>
            ReferentialItems.Where(p => p.Key.StartsWith(kind + "/", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value).Distinct().ToList());

        return app;
    }

    private static IEnumerable<string> KeysOf(string kind, JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object)
            yield break;
        string? Property(string name) =>
            item.EnumerateObject().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value is { ValueKind: not JsonValueKind.Undefined and not JsonValueKind.Null } value
                ? value.ToString() : null;

        var id = kind.Equals("translations", StringComparison.OrdinalIgnoreCase) ? Property("resourceId") : Property("id");
        if (id is not null)
            yield return id;
        if (kind.Equals("batch-numbers", StringComparison.OrdinalIgnoreCase) && Property("supplyId") is { } supplyId && Property("code") is { } code)
            yield return $"{supplyId}:{code}";
    }
}
