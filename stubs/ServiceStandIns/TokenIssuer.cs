// Stand-in for the sign-in service (token issuer) of the services: signs JWT bearer tokens with the local development key.
// POST http://127.0.0.1:<PortBase+0>/token with a JSON object of claims, e.g. {"Id":"<guid>","DomainId":"1"}
// answers {"access_token":"..."}: issuer Jwt:Issuer, audience Jwt:Audience, HMAC-SHA256 with Jwt:Key, valid 8 hours.
// A claim given as an array becomes one claim per element; numbers and booleans are written as their text.
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

public static class TokenIssuer
{
    public const string DefaultIssuer = "http://127.0.0.1:5190";
    public const string DefaultAudience = "lanlavik-pv";
    public const string DefaultKey = "lanlavik-pv-local-signing-key-0123456789abcdef";

    public static SymmetricSecurityKey SigningKey(IConfiguration configuration) =>
        new(Encoding.UTF8.GetBytes(configuration["Jwt:Key"] ?? DefaultKey));

    public static WebApplication MapTokenIssuer(this WebApplication app, int port)
    {
        app.MapPost("/token", (JsonElement body, IConfiguration configuration) =>
        {
            if (body.ValueKind != JsonValueKind.Object)
                return Results.BadRequest(new { error = "a JSON object of claims is expected" });

            var claims = new List<Claim>();
            foreach (var property in body.EnumerateObject())
            {
                var values = property.Value.ValueKind == JsonValueKind.Array
                    ? property.Value.EnumerateArray().ToList()
                    : new List<JsonElement> { property.Value };
                claims.AddRange(values.Select(v => new Claim(property.Name,
                    v.ValueKind == JsonValueKind.String ? v.GetString()! : v.GetRawText())));
            }

            var descriptor = new SecurityTokenDescriptor
            {
                Issuer = configuration["Jwt:Issuer"] ?? DefaultIssuer,
                Audience = configuration["Jwt:Audience"] ?? DefaultAudience,
                Subject = new ClaimsIdentity(claims),
                IssuedAt = DateTime.UtcNow,
                NotBefore = DateTime.UtcNow,
                Expires = DateTime.UtcNow.AddHours(8),
                SigningCredentials = new SigningCredentials(SigningKey(configuration), SecurityAlgorithms.HmacSha256),
            };
            return Results.Ok(new Dictionary<string, string> { ["access_token"] = new JsonWebTokenHandler().CreateToken(descriptor) });
        }).RequireHost($"*:{port}");
        return app;
    }
}
