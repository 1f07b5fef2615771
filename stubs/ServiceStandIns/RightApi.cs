// Stand-in for the Right API (rights and authorized farms of a user), on 127.0.0.1:<PortBase+1> (5191).
// The user is the "Id" claim of the bearer token (a token of the token issuer stand-in, checked with Jwt:Key).
//
// How to set what it holds (stand-in routes, no token needed):
//   PUT    /users/{userId}/rights   body [{"rightId":"13","rightKind":1}, ...]   replaces the user's rights.
//          "rightKind" may be left out (or null): the right is then held for every kind.
//   PUT    /users/{userId}/farms    body [{"id":"<guid>","farmName":"..","farmGroupId":"<guid>","nationalCode":".."}, ...]
//          replaces the user's authorized farms.
//   DELETE /users/{userId}          forgets the user.
// Real routes (as 021 RightAdapter and AuthorizedFarmAdapter call them, with settings
// Urls:Right:Right = http://127.0.0.1:5191/rights and Urls:Right:User = http://127.0.0.1:5191/users):
//   POST /rights/has-rights              body [{"rightId":"13","rightKind":1,"isRightKindOnly":false}, ...]
//        answers {"13": true|false, ...}: one key a requested right id, true when the token's user holds that right
//        with that kind (isRightKindOnly: any right of that kind). 401 without a valid token.
//   GET  /users/{userId}/authorized-farms   the farms of that user ([] when none).
//   GET  /users/authorized-farms            the farms of the token's user (401 without a valid token).
using System.Collections.Concurrent;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

public static class RightApi
{
    public record HeldRight(string RightId, int? RightKind);

    public record RightQuery(string? RightId, int RightKind, bool IsRightKindOnly);

    public record Farm(Guid Id, string? FarmName, Guid FarmGroupId, string? NationalCode);

    private static readonly ConcurrentDictionary<Guid, List<HeldRight>> Rights = new();
    private static readonly ConcurrentDictionary<Guid, List<Farm>> Farms = new();

    public static WebApplication MapRightApi(this WebApplication app, int port)
    {
        var host = $"*:{port}";

        app.MapPut("/users/{userId:guid}/rights", (Guid userId, List<HeldRight> rights) =>
        {
            Rights[userId] = rights;
            return Results.NoContent();
        }).RequireHost(host);

        app.MapPut("/users/{userId:guid}/farms", (Guid userId, List<Farm> farms) =>
        {
            Farms[userId] = farms;
            return Results.NoContent();
        }).RequireHost(host);

        app.MapDelete("/users/{userId:guid}", (Guid userId) =>
        {
            Rights.TryRemove(userId, out _);
            Farms.TryRemove(userId, out _);
            return Results.NoContent();
        }).RequireHost(host);

        app.MapPost("/rights/has-rights", async (HttpRequest request, List<RightQuery> queries, IConfiguration configuration) =>
        {
            var userId = await UserOf(request, configuration);
            if (userId is null)
                return Results.Unauthorized();

            var held = Rights.TryGetValue(userId.Value, out var list) ? list : new List<HeldRight>();
            var answer = new Dictionary<string, bool>();
            foreach (var query in queries.Where(q => q.RightId is not null))
            {
                var granted = held.Any(h =>
                    (query.IsRightKindOnly || h.RightId == query.RightId) &&
                    (h.RightKind is null || h.RightKind == query.RightKind));
                answer[query.RightId!] = answer.GetValueOrDefault(query.RightId!) || granted;
            }

            return Results.Ok(answer);
        }).RequireHost(host);

        app.MapGet("/users/{userId:guid}/authorized-farms", (Guid userId) =>
            Results.Ok(Farms.TryGetValue(userId, out var farms) ? farms : new List<Farm>())).RequireHost(host);

        app.MapGet("/users/authorized-farms", async (HttpRequest request, IConfiguration configuration) =>
        {
            var userId = await UserOf(request, configuration);
            if (userId is null)
                return Results.Unauthorized();
            return Results.Ok(Farms.TryGetValue(userId.Value, out var farms) ? farms : new List<Farm>());
        }).RequireHost(host);

        return app;
    }

    // The "Id" claim of a valid bearer token, or null.
    private static async Task<Guid?> UserOf(HttpRequest request, IConfiguration configuration)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;

        var result = await new JsonWebTokenHandler().ValidateTokenAsync(header["Bearer ".Length..].Trim(), new TokenValidationParameters
        {
            ValidIssuer = configuration["Jwt:Issuer"] ?? TokenIssuer.DefaultIssuer,
            ValidAudience = configuration["Jwt:Audience"] ?? TokenIssuer.DefaultAudience,
            IssuerSigningKey = TokenIssuer.SigningKey(configuration),
        });
        if (!result.IsValid || !result.Claims.TryGetValue("Id", out var id))
            return null;
        return Guid.TryParse(id?.ToString(), out var userId) ? userId : null;
    }
}
