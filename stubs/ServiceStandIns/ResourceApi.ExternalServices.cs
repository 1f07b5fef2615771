// Stand-in for the Resource API's referentials and farm resources read by the external services (011 adapters), on
// 127.0.0.1:<PortBase+3> (5193), under /resources/{kind} (kind: crops, farms, units, cities, operations, motivations,
// specifications, varieties, harvest-years, ... one setting Urls:Resource:<Name> = http://127.0.0.1:5193/resources/<kind>).
// Items are JSON objects with an "id"; the store keeps them in memory by kind.
//   PUT  /resources/{kind}                 body [ {...}, ... ]  adds or replaces items by id (stand-in route).
//   GET  /resources/{kind}[?Page=&Limit=]  with Page: {"total","limit","page","results"}; without: the whole list.
//   GET  /resources/{kind}/{id}            the item, 404 {"errors":[...]} when unknown.
//   GET  /resources/{kind}/{id}/{part}     the item of kind "{kind}-{part}" with that id (e.g. farms/{id}/contact-details).
//   POST /resources/{kind}/filters?Page=&Limit=   body {"ids":[...]|null, "fieldIds":[...]|null, ...}: a page of the items
//        whose "id" is in "ids" and whose "fieldId" is in "fieldIds" (a missing or null list does not filter).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ResourceApiExternalServices
{
    public static WebApplication MapResourceApiExternalServices(this WebApplication app, int port)
    {
        ItemStore.Map(app, $"*:{port}", "/resources/{kind}");
        return app;
    }
}

/// <summary>In-memory items by kind, served with the paging and filters the PV adapters use.</summary>
public static class ItemStore
{
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>> Kinds = new();

    private static ConcurrentDictionary<string, JsonObject> Of(string kind) =>
        Kinds.GetOrAdd(kind, _ => new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase));

    private static string? Property(JsonObject item, string name) =>
        item.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString();

    private static IResult NotFound(string kind, string id) =>
        Results.NotFound(new { errors = new[] { new { code = "Id.NotFound", message = $"No {kind} with id {id}." } } });

    private static IResult Page(IEnumerable<JsonObject> items, int page, int limit)
    {
        var all = items.ToList();
        return Results.Ok(new { total = all.Count, limit, page, results = all.Skip((Math.Max(page, 1) - 1) * limit).Take(limit) });
    }

    public static void Map(WebApplication app, string host, string prefix)
    {
        app.MapPut(prefix, (string kind, List<JsonObject> items) =>
        {
            foreach (var item in items)
            {
                var id = Property(item, "id");
                if (id is null)
                    return Results.BadRequest(new { errors = new[] { new { code = "Id.Required", message = "Every item needs an id." } } });
                Of(kind)[id] = item;
            }
            return Results.NoContent();
        }).RequireHost(host);

        app.MapGet(prefix, (string kind, int? page, int? limit) =>
            page is null ? Results.Ok(Of(kind).Values) : Page(Of(kind).Values, page.Value, limit ?? 50)).RequireHost(host);

        app.MapGet(prefix + "/{id}", (string kind, string id) =>
            Of(kind).TryGetValue(id, out var item) ? Results.Ok(item) : NotFound(kind, id)).RequireHost(host);

        app.MapGet(prefix + "/{id}/{part}", (string kind, string id, string part) =>
            Of($"{kind}-{part}").TryGetValue(id, out var item) ? Results.Ok(item) : NotFound($"{kind}-{part}", id)).RequireHost(host);

        app.MapPost(prefix + "/filters", (string kind, int? page, int? limit, JsonObject? body) =>
        {
            IEnumerable<JsonObject> items = Of(kind).Values;
            foreach (var (listName, itemProperty) in new[] { ("ids", "id"), ("fieldIds", "fieldId") })
            {
                var list = body?.FirstOrDefault(p => string.Equals(p.Key, listName, StringComparison.OrdinalIgnoreCase)).Value as JsonArray;
                if (list is null)
                    continue;
                var wanted = list.Select(v => v?.ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
                items = items.Where(i => wanted.Contains(Property(i, itemProperty)));
            }
            return Page(items, page ?? 1, limit ?? 50);
        }).RequireHost(host);
    }
}
