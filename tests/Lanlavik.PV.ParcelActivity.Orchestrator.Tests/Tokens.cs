/*
 * Builds a signed bearer token for one user, carrying the Id claim and a DomainId claim that is
 * always 1, with the issuer and audience set. It is signed with HMAC-SHA256 over a fixed symmetric
 * key so that the programs under test accept it.
 */
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Tests;

/// <summary>Bearer tokens as the token issuer signs them (settings Jwt:* of the programs).</summary>
internal static class Tokens
{
    public static string For(Guid userId) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = "http://127.0.0.1:5190",
        Audience = "lanlavik-pv",
        Subject = new ClaimsIdentity([new Claim("Id", userId.ToString()), new Claim("DomainId", "1")]),
        SigningCredentials = new SigningCredentials(
            new SymmetricSecurityKey(Encoding.UTF8.GetBytes("lanlavik-pv-local-signing-key-0123456789abcdef")), SecurityAlgorithms.HmacSha256)
    });
}
