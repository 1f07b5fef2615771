/*
 * Fetches a resource from an internal API and turns its JSON envelope into the shared Result<T>.
 * The body is read as ResultAPI<T>. On a success status, the value and its warnings are carried
 * over. On an error status, each API error is mapped to an Error whose kind depends on the status
 * code. A null response, or a body that deserializes to null, gives a failure holding
 * Error.NullValue.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using System.Text.Json;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Helper class for API internal results, providing methods to process API responses.
/// </summary>
public static class ApiInternalResult
{
    /// <summary>
    /// ResultAPI's JsonProperty attributes come from Newtonsoft.Json, which System.Text.Json
    /// ignores, so case-insensitive matching is what maps keys such as "result" and "errors" onto
    /// its properties.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Get the internal API result and process it.
    /// </summary>
    /// <param name="httpClient">The HTTP client to use for the request</param>
    /// <param name="uri">The URI to call</param>
    /// <typeparam name="T">The type of the expected result</typeparam>
    /// <returns></returns>
    public static async Task<Result<T>> GetJsonWithResultOrErrorsAsync<T>(HttpClient httpClient, string uri)
    {
        // Utilise ResponseHeadersRead pour ne pas bufferiser le corps avant lecture complète
        var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
        if (response is not null)
        {
            // A body that is not valid JSON makes Deserialize throw a JsonException, which this
            // method does not catch.
            var resultOut = JsonSerializer.Deserialize<ResultAPI<T>>(
                await response.Content.ReadAsStringAsync(), _jsonSerializerOptions);
            if (resultOut is not null)
            {
                if (response.IsSuccessStatusCode)
                {
                    var warnings = new List<Shared.ErrorHandler.Warning>();
                    foreach (var warning in resultOut.Warnings)
                    {
                        warnings.Add(Shared.ErrorHandler.Warning.Create(warning.Code, warning.Message));
                    }
                    // The single "result" value wins and "results" is only a fallback; if both are
                    // missing, the success carries null.
                    return Result.Success(resultOut.Result ?? resultOut.Results, warnings);
                }
                else
                {
                    var errors = new List<Shared.ErrorHandler.Error>();
                    foreach (var error in resultOut.Errors)
                    {
                        // Only 404, 401, 403 and 422 produce an error, so for example a 500
                        // response returns a failure with an empty error list.
                        switch (response.StatusCode)
                        {
                            case System.Net.HttpStatusCode.NotFound:
                                errors.Add(Shared.ErrorHandler.Error.NotFound(error.Code, error.Message));
                                break;

                            case System.Net.HttpStatusCode.Unauthorized:
                                errors.Add(Shared.ErrorHandler.Error.Unauthorized(error.Code, error.Message));
                                break;

                            case System.Net.HttpStatusCode.Forbidden:
                                errors.Add(Shared.ErrorHandler.Error.Forbidden(error.Code, error.Message));
                                break;

                            case System.Net.HttpStatusCode.UnprocessableEntity:
                                errors.Add(Shared.ErrorHandler.Error.Business(error.Code, error.Message));
                                break;

                            default:
                                break;
                        }
                    }
                    return Result.Failure<T>(errors);
                }
            }
        }
        // Reached when the body is the JSON literal null, for example.
        return Result.Failure<T>(new List<Shared.ErrorHandler.Error> { Shared.ErrorHandler.Error.NullValue });
    }
}
