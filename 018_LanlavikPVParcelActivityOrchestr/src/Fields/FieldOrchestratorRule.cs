/*
 * Checks whether the current caller may perform a field operation by asking the rights endpoint on
 * the host that served the current request. The HTTP method picks the right kind, error code and
 * message. A negative answer becomes a forbidden error on the returned result.
 */
using System.Net.Http;
using Lanlavik.PV.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields;

public class FieldOrchestratorRule : IFieldOrchestratorRule
{
    private readonly IConfiguration _configuration;
    private readonly IApiRequest _apiRequest;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public FieldOrchestratorRule(IConfiguration configuration, IApiRequest apiRequest, IHttpContextAccessor httpContextAccessor)
    {
        _configuration = configuration;
        _apiRequest = apiRequest;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Built from the current request's scheme, host and path base, so it only works inside an HTTP
    /// request; with no HttpContext the null-forgiving access throws.
    /// </summary>
    public string BaseUrl => $"{_httpContextAccessor.HttpContext!.Request.Scheme}://{_httpContextAccessor.HttpContext!.Request.Host}{_httpContextAccessor.HttpContext!.Request.PathBase}";

    public async Task<ApiBusinessResult<bool>> CallHasRightAsync(HttpMethod method)
    {
        // These are the defaults for the POST and default branches; POST replaces only the code.
        var errorCode = "FIELD_OPERATION_FORBIDDEN";
        var errorMessage = "The account you are accessing does not have sufficient permissions to perform this operation.";
        RightKind rightKind;

        switch (method.Method)
        {
            case "POST":
                rightKind = RightKind.Delete;
                errorCode = "FIELD_CREATION_FORBIDDEN";
                break;
            case "DELETE":
                rightKind = RightKind.Delete;
                errorCode = "FIELD_DELETE_FORBIDDEN";
                errorMessage = "This user is not permitted to delete field.";
                break;
            case "PUT":
                rightKind = RightKind.Update;
                errorCode = "FIELD_PUT_FORBIDDEN";
                errorMessage = "This user is not permitted to update field.";
                break;
            // GET and any other method check read-only rights and keep the generic code and
            // message.
            default:
                rightKind = RightKind.ReadOnly;
                break;
        }

        // The rights path segment comes from the Urls:Right:Right setting, and the right kind is
        // sent as its integer value.
        var urlHasRight = $"{BaseUrl}/{_configuration["Urls:Right:Right"]}/has-right?rightId=4&rightKind={(int)rightKind}&isRightKindOnly=true";
        var hasRightResult = await _apiRequest.GetAsync<bool>(urlHasRight);
        // A false answer keeps the same result object but adds a forbidden error to it.
        if (!hasRightResult.Result)
        {
            hasRightResult.AddForbidden(errorMessage, errorCode);
        }

        return hasRightResult;
    }
}
