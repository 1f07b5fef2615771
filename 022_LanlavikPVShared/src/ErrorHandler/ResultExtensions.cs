using Microsoft.AspNetCore.Http;

namespace Lanlavik.PV.Shared.ErrorHandler;

/// <summary>
/// Minimal-API counterpart of <see cref="PVServiceProviderController.Problem(List{Error})"/>.
/// </summary>
public static class ResultExtensions
{
    /// <summary>
    /// Problem answer of the errors: status of the first error's type and body
    /// { type, title, status, errors: [{ code, message }] }.
    /// </summary>
    public static IResult ToProblemResult(this List<Error> errors)
    {
        var status = errors is { Count: > 0 } ? (int)ApiBusinessResult.ToHttpStatus(errors[0].ErrorType) : StatusCodes.Status500InternalServerError;
        return Results.Problem(
            statusCode: status,
            extensions: new Dictionary<string, object?>
            {
                ["errors"] = (errors ?? []).Select(e => new ApiBusinessViolation { Code = e.Code, Message = e.Message }).ToList()
            });
    }
}
