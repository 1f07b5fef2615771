using System.Net;
using System.Text.Json.Serialization;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Body of the older (v1/v2) API answers: { result, errors, warnings, metadata }. Collects the
/// errors and warnings of the calls an action makes; <see cref="Status"/> is the HTTP status of the
/// first error (200 while there is none).
/// </summary>
public class ApiBusinessResult
{
    public List<ApiBusinessViolation> Errors { get; } = [];

    public List<ApiBusinessViolation> Warnings { get; } = [];

    /// <summary>
    /// Pagination of the result (limit, page, total), null when the result is not paged.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Dictionary<string, object>? Metadata { get; private set; }

    [JsonIgnore]
    public HttpStatusCode Status { get; private set; } = HttpStatusCode.OK;

    [JsonIgnore]
    public bool IsSuccess => Errors.Count == 0;

    public void AddError(HttpStatusCode status, string message, string code)
    {
        if (IsSuccess)
            Status = status;
        Errors.Add(new ApiBusinessViolation { Code = code, Message = message });
    }

    public void AddWarning(string message, string code) => Warnings.Add(new ApiBusinessViolation { Code = code, Message = message });

    public void AddBadRequest(string message, string code) => AddError(HttpStatusCode.BadRequest, message, code);

    public void AddForbidden(string message, string code) => AddError(HttpStatusCode.Forbidden, message, code);

    public void AddPaginationMetadata(int limit, int page, int total)
        => Metadata = new Dictionary<string, object> { ["limit"] = limit, ["page"] = page, ["total"] = total };

    /// <summary>
    /// Removes the errors and puts the status back to 200.
    /// </summary>
    public void ClearErrors()
    {
        Errors.Clear();
        Status = HttpStatusCode.OK;
    }

    /// <summary>
    /// Takes the errors and warnings of another result; its status counts only when this one has no
    /// error yet.
    /// </summary>
    public void Merge(ApiBusinessResult other)
    {
        if (other is null || ReferenceEquals(other, this))
            return;
        if (IsSuccess && !other.IsSuccess)
            Status = other.Status;
        Errors.AddRange(other.Errors);
        Warnings.AddRange(other.Warnings);
        Metadata ??= other.Metadata;
    }

    /// <summary>
    /// Takes the violations of a framework result; the code of each is its ErrorKind. An ErrorKind
    /// that is an HTTP error status (400-599) gives that status, any other gives 500.
    /// </summary>
    public void Merge(BusinessResult businessResult)
    {
        if (businessResult is null)
            return;
        foreach (var error in businessResult.AllErrors())
        {
            var status = error.ErrorKind is >= 400 and < 600 ? (HttpStatusCode)error.ErrorKind : HttpStatusCode.InternalServerError;
            AddError(status, error.Message, error.ErrorKind.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        foreach (var warning in businessResult.AllWarnings())
        {
            AddWarning(warning.Message, warning.ErrorKind.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Takes the errors (status from their <see cref="ErrorType"/>) or the warnings of a
    /// <see cref="Result"/>.
    /// </summary>
    public void Merge(Result result) => Merge(result, false);

    /// <summary>
    /// As <see cref="Merge(Result)"/>; with <paramref name="overrideStatus"/> the status of the
    /// merged errors replaces the current one even when this result already failed.
    /// </summary>
    public void Merge(Result result, bool overrideStatus)
    {
        if (result is null)
            return;
        if (result.IsError)
        {
            if (overrideStatus && result.Errors.Count > 0)
                Status = ToHttpStatus(result.Errors[0].ErrorType);
            foreach (var error in result.Errors)
                AddError(ToHttpStatus(error.ErrorType), error.Message, error.Code);
        }
        else if (result.HasWarnings)
        {
            foreach (var warning in result.Warnings)
                AddWarning(warning.Message, warning.Code);
        }
    }

    /// <summary>
    /// As <see cref="Merge(BusinessResult)"/>; with <paramref name="overrideStatus"/> the status of
    /// the merged errors replaces the current one even when this result already failed.
    /// </summary>
    public void Merge(BusinessResult businessResult, bool overrideStatus)
    {
        var before = Errors.Count;
        Merge(businessResult);
        if (overrideStatus && Errors.Count > before)
        {
            var kind = businessResult.AllErrors()[0].ErrorKind;
            Status = kind is >= 400 and < 600 ? (HttpStatusCode)kind : HttpStatusCode.InternalServerError;
        }
    }

    /// <summary>
    /// The HTTP status of an <see cref="ErrorType"/>: Validation 400, Unauthorized 401, Forbidden
    /// 403, NotFound 404, Conflict 409, Business and UnprocessableEntity 422, Failure 500.
    /// </summary>
    public static HttpStatusCode ToHttpStatus(ErrorType errorType) => errorType switch
    {
        ErrorType.Validation => HttpStatusCode.BadRequest,
        ErrorType.Unauthorized => HttpStatusCode.Unauthorized,
        ErrorType.Forbidden => HttpStatusCode.Forbidden,
        ErrorType.NotFound => HttpStatusCode.NotFound,
        ErrorType.Conflict => HttpStatusCode.Conflict,
        ErrorType.Business => HttpStatusCode.UnprocessableEntity,
        ErrorType.UnprocessableEntity => HttpStatusCode.UnprocessableEntity,
        _ => HttpStatusCode.InternalServerError
    };
}
