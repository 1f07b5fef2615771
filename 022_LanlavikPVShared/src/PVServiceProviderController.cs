using System.Collections;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Base of the PV API controllers. Turns a <see cref="Result"/> into an answer (its errors into a
/// problem answer whose status comes from their <see cref="ErrorType"/>, its warnings into a 206
/// answer) and an <see cref="ApiBusinessResult{T}"/> into the answer of the older API versions.
/// </summary>
[ApiController]
public abstract class PVServiceProviderController : ControllerBase
{
    /// <summary>
    /// Who calls, from the claims of the request.
    /// </summary>
    protected ClientContext ClientContext => new(User);

    /// <summary>
    /// Problem answer of the errors: status of the first error's type (Validation 400,
    /// Unauthorized 401, Forbidden 403, NotFound 404, Conflict 409, Business 422, Failure 500) and
    /// body { type, title, status, errors: [{ code, message }] }.
    /// </summary>
    [NonAction]
    public ActionResult Problem(List<Error> errors)
    {
        var status = errors is { Count: > 0 } ? (int)ApiBusinessResult.ToHttpStatus(errors[0].ErrorType) : StatusCodes.Status500InternalServerError;
        var problem = ProblemDetailsFactory.CreateProblemDetails(HttpContext, statusCode: status);
        problem.Extensions["errors"] = (errors ?? []).Select(e => new ApiBusinessViolation { Code = e.Code, Message = e.Message }).ToList();
        return new ObjectResult(problem) { StatusCode = status, ContentTypes = { "application/problem+json" } };
    }

    /// <summary>
    /// 200 with the value, or 206 when there are warnings: the value's own fields plus "warnings"
    /// when it is a JSON object, else { results, warnings }.
    /// </summary>
    [NonAction]
    public ActionResult Ok(object? value, List<Warning>? warnings)
        => warnings is { Count: > 0 }
            ? new ObjectResult(WithWarnings(value, warnings)) { StatusCode = StatusCodes.Status206PartialContent }
            : base.Ok(value);

    /// <summary>
    /// As <see cref="Ok(object?, List{Warning}?)"/>, but 204 without a body when the value is null
    /// or an empty collection and there is no warning, and a collection always in the
    /// <see cref="ApiResultWrapper{T}"/> body { results, warnings }.
    /// </summary>
    [NonAction]
    public ActionResult OkOrNoContent(object? value, List<Warning>? warnings)
    {
        var empty = value is null || (value is IEnumerable items and not string && !items.Cast<object>().Any());
        if (empty && warnings is not { Count: > 0 })
            return NoContent();
        if (value is IEnumerable and not string && warnings is not { Count: > 0 })
            return base.Ok(new ApiResultWrapper<object> { Results = value });
        return Ok(value, warnings);
    }

    /// <summary>
    /// 201 with the value and its warnings (same body as <see cref="Ok(object?, List{Warning}?)"/>).
    /// </summary>
    [NonAction]
    public ActionResult Created(object? value, List<Warning>? warnings)
        => new ObjectResult(warnings is { Count: > 0 } ? WithWarnings(value, warnings) : value) { StatusCode = StatusCodes.Status201Created };

    /// <summary>
    /// 403 without a body.
    /// </summary>
    [NonAction]
    public ActionResult Forbidden() => StatusCode(StatusCodes.Status403Forbidden);

    /// <summary>
    /// The answer of an older API result for the verb of the request (GET, POST, PUT, DELETE).
    /// </summary>
    [NonAction]
    public ActionResult HttpResult<T>(ApiBusinessResult<T> apiBusinessResult) => HttpContext?.Request.Method switch
    {
        "POST" => HttpPostResult(apiBusinessResult),
        "PUT" => HttpPutResult(apiBusinessResult),
        "DELETE" => HttpDeleteResult(apiBusinessResult),
        _ => HttpGetResult(apiBusinessResult)
    };

    /// <summary>200 with the result body, or its error status.</summary>
    [NonAction]
    public ActionResult HttpGetResult<T>(ApiBusinessResult<T> apiBusinessResult) => ApiResult(apiBusinessResult, HttpStatusCode.OK);

    /// <summary>201 with the result body, or its error status.</summary>
    [NonAction]
    public ActionResult HttpPostResult<T>(ApiBusinessResult<T> apiBusinessResult) => ApiResult(apiBusinessResult, HttpStatusCode.Created);

    /// <summary>200 with the result body, or its error status.</summary>
    [NonAction]
    public ActionResult HttpPutResult<T>(ApiBusinessResult<T> apiBusinessResult) => ApiResult(apiBusinessResult, HttpStatusCode.OK);

    /// <summary>200 with the result body, or its error status.</summary>
    [NonAction]
    public ActionResult HttpDeleteResult<T>(ApiBusinessResult<T> apiBusinessResult) => ApiResult(apiBusinessResult, HttpStatusCode.OK);

    /// <summary>
    /// 400: adds the error INVALID_PARAMETER_VALUE naming the parameter.
    /// </summary>
    [NonAction]
    public ActionResult InvalidParameter<T>(ApiBusinessResult<T> apiBusinessResult, string parameterName)
    {
        apiBusinessResult.AddBadRequest($"The parameter '{parameterName}' is invalid.", InvalidParameterCode);
        return StatusCode(StatusCodes.Status400BadRequest, apiBusinessResult);
    }

    /// <summary>
    /// 400 with a new result holding only the error INVALID_PARAMETER_VALUE.
    /// </summary>
    [NonAction]
    public ActionResult InvalidParameter<T>(string parameterName) => InvalidParameter(new ApiBusinessResult<T>(), parameterName);

    /// <summary>
    /// 500 with the result body.
    /// </summary>
    [NonAction]
    public ActionResult InternalServerError<T>(ApiBusinessResult<T> apiBusinessResult)
        => StatusCode(StatusCodes.Status500InternalServerError, apiBusinessResult);

    /// <summary>
    /// 403: the errors of the result are replaced by the standard "no permission" error.
    /// </summary>
    [NonAction]
    public ActionResult ForbiddenWithStandardMessageAndClearAllErrors<T>(ApiBusinessResult<T> apiBusinessResult)
    {
        apiBusinessResult.ClearErrors();
        apiBusinessResult.AddForbidden(ErrorMessage.NoPermission, ForbiddenCode);
        return StatusCode(StatusCodes.Status403Forbidden, apiBusinessResult);
    }

    public const string InvalidParameterCode = "INVALID_PARAMETER_VALUE";

    public const string ForbiddenCode = "FORBIDDEN";

    private ObjectResult ApiResult(ApiBusinessResult apiBusinessResult, HttpStatusCode successStatus)
        => StatusCode((int)(apiBusinessResult.IsSuccess ? successStatus : apiBusinessResult.Status), apiBusinessResult);

    private JsonNode WithWarnings(object? value, List<Warning> warnings)
    {
        var options = HttpContext?.RequestServices?.GetService<IOptions<JsonOptions>>()?.Value.JsonSerializerOptions
            ?? JsonSerializerOptions.Web;
        var warningsNode = JsonSerializer.SerializeToNode(
            warnings.Select(w => new ApiBusinessViolation { Code = w.Code, Message = w.Message }).ToList(), options);

        var valueNode = value is null ? null : JsonSerializer.SerializeToNode(value, value.GetType(), options);
        if (valueNode is JsonObject body)
        {
            body["warnings"] = warningsNode;
            return body;
        }

        return new JsonObject { ["results"] = valueNode, ["warnings"] = warningsNode };
    }
}
