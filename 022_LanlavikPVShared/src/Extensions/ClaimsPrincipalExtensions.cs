/*
 * Reads single named claims from a ClaimsPrincipal and wraps each outcome in a Result, so callers
 * receive an Error value instead of an exception. Each getter looks up the first claim of its
 * type. A missing claim becomes a NotFound error. DomainId and Id must also parse as int and Guid,
 * and fail with a Validation error when they don't. The other claims are returned as raw strings,
 * so an empty value still counts as success. Both the plain value and an Error are returned
 * directly, which relies on Result<T> converting implicitly from each.
 */
using System.Security.Claims;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Extensions;

/// <summary>
///     Classe d'extension <see cref="ClaimsPrincipal" />.
/// </summary>
public static class ClaimsPrincipalExtensions
{
    public static Result<int> GetDomainId(this ClaimsPrincipal claimsPrincipal)
    {
        // FindFirstValue yields null only when no claim of this type exists; a present but empty
        // claim reaches TryParse and is reported as Invalid.
        var claimValue = claimsPrincipal.FindFirstValue("DomainId");

        if(claimValue == null)
        {
            return Error.NotFound(
                "DomainId.NotFound",
                "Claim 'DomainId' not found."
            );
        }

        // "42" becomes Result 42, while "abc", "" or a value beyond int range fails TryParse and
        // produces the DomainId.Invalid validation error.
        return int.TryParse(claimValue, out var domainIdClaim) ? domainIdClaim : Error.Validation(
            "DomainId.Invalid",
            "Claim 'DomainId' is invalid."
        );
    }
    public static Result<Guid> GetUserId(this ClaimsPrincipal claimsPrincipal)
    {
        var claimValue = claimsPrincipal.FindFirstValue("Id");

        if(claimValue is null)
        {
            return Error.NotFound(
                "Id.NotFound",
                "Claim 'Id' not found."
            );
        }

        // Guid.TryParse accepts the usual textual Guid forms; anything else, including an empty
        // claim, produces Id.Invalid.
        return Guid.TryParse(claimValue, out var idClaim) ? idClaim : Error.Validation(
            "Id.Invalid",
            "Claim 'Id' is invalid."
        );
    }

    public static Result<string> GetClientId(this ClaimsPrincipal claimsPrincipal)
    {
        var claim = claimsPrincipal.FindFirstValue("ClientId");

        if (claim == null)
        {
            return Error.NotFound(
                "ClientId.NotFound",
                "Claim 'ClientId' not found."
            );
        }

        // The claim value is returned untrimmed and unchecked, so an empty string is a successful
        // result.
        return claim;
    }

    public static Result<string> GetProviderClientId(this ClaimsPrincipal claimsPrincipal)
    {
        var claim = claimsPrincipal.FindFirstValue("ProviderClientId");

        if (claim == null)
        {
            return Error.NotFound(
                "ProviderClientId.NotFound",
                "Claim 'ProviderClientId' not found."
            );
        }

        return claim;
    }

    public static Result<string> GetDomainName(this ClaimsPrincipal claimsPrincipal)
    {
        var claimValue = claimsPrincipal.FindFirstValue("DomainName");

        if (claimValue == null)
        {
            return Error.NotFound(
                "DomainName.NotFound",
                "Claim 'DomainName' not found."
            );
        }

        return claimValue;

    }

    public static Result<string> GetLogin(this ClaimsPrincipal claimsPrincipal)
    {
        var claimValue = claimsPrincipal.FindFirstValue("Login");

        if (claimValue == null)
        {
            return Error.NotFound(
                "Login.NotFound",
                "Claim 'Login' not found."
            );
        }

        return claimValue;

    }

    public static Result<string> GetDataSetLabel(this ClaimsPrincipal claimsPrincipal)
    {
        var claimValue = claimsPrincipal.FindFirstValue("DataSetLabel");

        // The branches are inverted relative to the other getters, but the outcome is the same:
        // value on success, NotFound otherwise.
        if (claimValue != null)
        {
            return claimValue;
        }

        return Error.NotFound(
            "DataSetLabel.NotFound",
            "Claim 'DataSetLabel' not found."
        );
    }
}
