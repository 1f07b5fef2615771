// Stand-in for the ACL API (partner API secrets, partner users, sending technical information, the partner of the
// signed-in user), on 127.0.0.1:<PortBase+2> (5192). It keeps in memory what is posted to it and answers from it.
// Settings of the callers: Urls:ACL:Partners = http://127.0.0.1:5192/api/acl/v2/partners,
// Urls:ACL:PartnersV3 = http://127.0.0.1:5192/api/acl/v3/partners, Urls:ACL:PartnerUsers = http://127.0.0.1:5192/api/acl/v2/partner-users,
// Urls:ACL:AuthenticatedUser = http://127.0.0.1:5192/api/acl/v2/authenticated-user.
//   GET|POST {Partners}/{id}/client-settings      the partner's secret {lastGenerationDate, lastSendingDate, label}; POST makes a new one.
//   POST {PartnersV3}/{id}/user?DataConsumptionModeCode=OWNER&userId=.. | =THIRD-PARTY   links a user to the partner (a third
//        party gets a technical user of its own); errors {"errors":[{"code","message"}]}.
//   POST {PartnersV3}/{id}/send-information?DataConsumptionModeCode=..   sends the secret (sets lastSendingDate); 404 without one.
//   PUT  {PartnerUsers}/{id}  body {"dataConsumptionModeCode":"OWNER|THIRD-PARTY"}   changes the mode of the partner's users.
//   GET  {PartnerUsers}/{id}   {partnerId, userId, dataConsumptionModeCode} of the partner's user; 404 if none.
//   POST {PartnerUsers}/{id}  body {"userId":..}   links the user to the partner as its owner; DELETE {PartnerUsers}/{id}/{userId} unlinks it.
//   GET  {AuthenticatedUser}/partner   {partnerId, userId, dataConsumptionModeCode} of the token's user ("Id" claim); 404 if none.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

public static partial class AclApi
{
    /// <summary>A partner's API secret: when it was last generated and last sent to the partner.</summary>
    public sealed record PartnerSecret(Guid PartnerId, string Secret, DateTime? LastGenerationDate, DateTime? LastSendingDate, string? Label);

    /// <summary>A user linked to a partner with a data consumption mode ("OWNER" or "THIRD-PARTY").</summary>
    public sealed record PartnerUserLink(Guid PartnerId, Guid UserId, string DataConsumptionModeCode, int? DomainId);

    /// <summary>Technical information sent to a partner.</summary>
    public sealed record SentInformation(Guid PartnerId, string DataConsumptionModeCode, DateTime SendingDate);

    public static readonly ConcurrentDictionary<Guid, PartnerSecret> Secrets = new();
    public static readonly ConcurrentDictionary<Guid, PartnerUserLink> UsersById = new();
    public static readonly ConcurrentQueue<SentInformation> Sent = new();

    static readonly string[] Modes = ["OWNER", "THIRD-PARTY"];

    public static WebApplication MapAclApi(this WebApplication app, int port)
    {
        var acl = app.MapGroup("api/acl").RequireHost($"*:{port}");

        // Urls:ACL:Partners = .../api/acl/v2/partners
        acl.MapGet("v2/partners/{id:guid}/client-settings", (Guid id) =>
            Secrets.TryGetValue(id, out var s) ? Results.Ok(ToDto(s)) : Results.NotFound(Problem("0001", "No client settings for this partner.")));

        acl.MapPost("v2/partners/{id:guid}/client-settings", (Guid id) =>
        {
            // A new secret each time; the last sending date is kept, so it reads as older than the generation.
            var secret = Secrets.AddOrUpdate(id,
                _ => new PartnerSecret(id, NewSecret(), DateTime.UtcNow, null, null),
                (_, old) => old with { Secret = NewSecret(), LastGenerationDate = DateTime.UtcNow });
            return Results.Ok(ToDto(secret));
        });

        // Urls:ACL:PartnersV3 = .../api/acl/v3/partners
        acl.MapPost("v3/partners/{id:guid}/user", async (Guid id, string? dataConsumptionModeCode, Guid? userId, HttpContext context) =>
        {
            var mode = dataConsumptionModeCode?.ToUpperInvariant();
            if (mode is null || !Modes.Contains(mode))
                return Results.BadRequest(Problem("0003", "Unknown data consumption mode."));
            if (mode == "OWNER" && userId is null)
                return Results.BadRequest(Problem("0002", "The userId must be provided for an owner."));
            if (mode == "THIRD-PARTY" && userId is not null)
                return Results.BadRequest(Problem("0002", "There cannot be a userId for a third party."));

            // A third party gets one technical user of its own, made on its first link.
            var link = mode == "OWNER"
                ? new PartnerUserLink(id, userId!.Value, mode, await DomainId(context))
                : UsersById.Values.FirstOrDefault(u => u.PartnerId == id && u.DataConsumptionModeCode == mode)
                  ?? new PartnerUserLink(id, Guid.NewGuid(), mode, await DomainId(context));
            UsersById[link.UserId] = link;
            return Results.Ok(new { partnerId = id, userId = link.UserId, dataConsumptionModeCode = mode, domainId = link.DomainId });
        });

        acl.MapPost("v3/partners/{id:guid}/send-information", (Guid id, string? dataConsumptionModeCode) =>
        {
            if (!Secrets.TryGetValue(id, out var secret))
                return Results.NotFound(Problem("0001", "No client settings for this partner."));
            var now = DateTime.UtcNow;
            Secrets[id] = secret with { LastSendingDate = now };
            Sent.Enqueue(new SentInformation(id, dataConsumptionModeCode?.ToUpperInvariant() ?? "", now));
            return Results.NoContent();
        });

        // Urls:ACL:PartnerUsers = .../api/acl/v2/partner-users: changes the mode of the partner's users.
        acl.MapPut("v2/partner-users/{id:guid}", (Guid id, JsonElement body) =>
        {
            var mode = body.EnumerateObject().FirstOrDefault(p => p.Name.Equals("dataConsumptionModeCode", StringComparison.OrdinalIgnoreCase)).Value;
            var code = mode.ValueKind == JsonValueKind.String ? mode.GetString()!.ToUpperInvariant() : null;
            if (code is null || !Modes.Contains(code))
                return Results.BadRequest(Problem("0003", "Unknown data consumption mode."));
            var links = UsersById.Values.Where(u => u.PartnerId == id).ToList();
            if (links.Count == 0)
                return Results.NotFound(Problem("0001", "No user for this partner."));
            foreach (var link in links) UsersById[link.UserId] = link with { DataConsumptionModeCode = code };
            return Results.NoContent();
        });

        acl.MapGet("v2/partner-users/{id:guid}", (Guid id) =>
            UsersById.Values.FirstOrDefault(u => u.PartnerId == id) is { } link
                ? Results.Ok(new { partnerId = link.PartnerId, userId = link.UserId, dataConsumptionModeCode = link.DataConsumptionModeCode })
                : Results.NotFound(Problem("0001", "No user for this partner.")));

        acl.MapPost("v2/partner-users/{id:guid}", async (Guid id, JsonElement body, HttpContext context) =>
        {
            var user = body.EnumerateObject().FirstOrDefault(p => p.Name.Equals("userId", StringComparison.OrdinalIgnoreCase)).Value;
            if (user.ValueKind != JsonValueKind.String || !Guid.TryParse(user.GetString(), out var userId))
                return Results.BadRequest(Problem("0002", "The userId must be provided."));
            UsersById[userId] = new PartnerUserLink(id, userId, "OWNER", await DomainId(context));
            return Results.NoContent();
        });

        acl.MapDelete("v2/partner-users/{id:guid}/{userId:guid}", (Guid id, Guid userId) =>
            UsersById.TryGetValue(userId, out var link) && link.PartnerId == id && UsersById.TryRemove(userId, out _)
                ? Results.NoContent()
                : Results.NotFound(Problem("0001", "This user is not linked to this partner.")));

        // Urls:ACL:AuthenticatedUser = .../api/acl/v2/authenticated-user: the partner of the user of the bearer token.
        acl.MapGet("v2/authenticated-user/partner", async (HttpContext context) =>
        {
            var userId = await Claim(context, "Id");
            return Guid.TryParse(userId, out var id) && UsersById.TryGetValue(id, out var link)
                ? Results.Ok(new { partnerId = link.PartnerId, userId = link.UserId, dataConsumptionModeCode = link.DataConsumptionModeCode })
                : Results.NotFound(Problem("0001", "The user is linked to no partner."));
        });

        return app;
    }

    static object ToDto(PartnerSecret s) => new { lastGenerationDate = s.LastGenerationDate, lastSendingDate = s.LastSendingDate, label = s.Label };

    static object Problem(string code, string message) => new { errors = new[] { new { code, message } } };

    static string NewSecret() => Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray());

    static async Task<int?> DomainId(HttpContext context) => int.TryParse(await Claim(context, "DomainId"), out var d) ? d : null;

    /// <summary>A claim of the valid bearer token of the request (a token of the token issuer stand-in), or null.</summary>
    static async Task<string?> Claim(HttpContext context, string name)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        var configuration = context.RequestServices.GetRequiredService<IConfiguration>();
        var result = await new JsonWebTokenHandler().ValidateTokenAsync(header["Bearer ".Length..].Trim(), new TokenValidationParameters
        {
            ValidIssuer = configuration["Jwt:Issuer"] ?? TokenIssuer.DefaultIssuer,
            ValidAudience = configuration["Jwt:Audience"] ?? TokenIssuer.DefaultAudience,
            IssuerSigningKey = TokenIssuer.SigningKey(configuration),
        });
        return result.IsValid && result.Claims.TryGetValue(name, out var value) ? value?.ToString() : null;
    }
}
