// Stand-in for the ACL API's partner of the authenticated user (the route the external services' consent tool calls
// through 021 ACLAdapter), on 127.0.0.1:<PortBase+2> (5192). The user is the "Id" claim of the bearer token (a token of
// the token issuer stand-in, checked with Jwt:Key).
//   PUT  /authenticated-users/{userId}/partner   body {"partnerId":"<guid>","dataConsumptionModeCode":"OWNER"|"THIRD-PARTY"}
//        sets the partner of that user (stand-in route, no token needed).
//   GET  /authenticated-user/partner             (setting Urls:ACL:AuthenticatedUser = http://127.0.0.1:5192/authenticated-user)
//        answers {"partnerId","userId","dataConsumptionModeCode"} of the token's user; 401 without a valid token, 404 when
//        the user has no partner.
using System.Collections.Concurrent;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

public static class AclApiExternalServices
{
    public record UserPartnerBody(Guid PartnerId, string DataConsumptionModeCode);

    private static readonly ConcurrentDictionary<Guid, UserPartnerBody> Partners = new();

    public static WebApplication MapAclApiExternalServices(this WebApplication app, int port)
    {
        var host = $"*:{port}";

        app.MapPut("/authenticated-users/{userId:guid}/partner", (Guid userId, UserPartnerBody partner) =>
        {
            Partners[userId] = partner;
            return Results.NoContent();
        }).RequireHost(host);

        app.MapGet("/authenticated-user/partner", async (HttpRequest request, IConfiguration configuration) =>
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return Results.Unauthorized();
            var token = await new JsonWebTokenHandler().ValidateTokenAsync(header["Bearer ".Length..].Trim(), new TokenValidationParameters
            {
                ValidIssuer = configuration["Jwt:Issuer"] ?? TokenIssuer.DefaultIssuer,
                ValidAudience = configuration["Jwt:Audience"] ?? TokenIssuer.DefaultAudience,
                IssuerSigningKey = TokenIssuer.SigningKey(configuration),
            });
            if (!token.IsValid || !token.Claims.TryGetValue("Id", out var id) || !Guid.TryParse(id?.ToString(), out var userId))
                return Results.Unauthorized();
            if (!Partners.TryGetValue(userId, out var partner))
                return Results.NotFound(new { errors = new[] { new { code = "Partner.NotFound", message = "The user has no partner." } } });
            return Results.Ok(new { partnerId = partner.PartnerId, userId, dataConsumptionModeCode = partner.DataConsumptionModeCode });
        }).RequireHost(host);

        return app;
    }
}
