/*
 * Each verb only builds its send call and hands it to SendAsync, which creates the named client
 * for that one call and turns the outcome into a single ApiBusinessResult. A transport failure, an
 * enveloped body, a bare body, an unreadable body or a failing status each end up as a result,
 * errors, warnings or pagination metadata rather than as an exception.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Lanlavik.PV.Shared;

/// <summary>
/// <see cref="IApiRequest"/> over the "internalApi" HTTP client (which passes on the caller's
/// Authorization and caller-domain headers). An answer shaped as an <see cref="ApiBusinessResult"/>
/// ({ result, errors, warnings, metadata }) is read as such; any other body is the value itself. A
/// failing status without errors in its body gives one error with that status.
/// </summary>
public sealed class ApiRequest(IHttpClientFactory httpClientFactory) : IApiRequest
{
    /// <summary>
    /// Only GET lets the caller choose the options used to read the answer. Passing null, as the
    /// other verbs always do, falls back to JsonSerializerOptions.Web.
    /// </summary>
    public Task<ApiBusinessResult<T>> GetAsync<T>(string url, JsonSerializerOptions? jsonSerializerOptions = null)
        => SendAsync<T>(client => client.GetAsync(url), jsonSerializerOptions);

    public Task<ApiBusinessResult<T>> PostAsync<T>(string url, object? body)
        => SendAsync<T>(client => client.PostAsJsonAsync(url, body, JsonSerializerOptions.Web), null);

    public Task<ApiBusinessResult<T>> PutAsync<T>(string url, object? body)
        => SendAsync<T>(client => client.PutAsJsonAsync(url, body, JsonSerializerOptions.Web), null);

    /// <summary>
    /// The answer is read as a Guid, so a success body that is a bare JSON string holding a GUID
    /// becomes the result.
    /// </summary>
    public Task<ApiBusinessResult<Guid>> DeleteAsync(string url)
        => SendAsync<Guid>(client => client.DeleteAsync(url), null);

    private async Task<ApiBusinessResult<T>> SendAsync<T>(Func<HttpClient, Task<HttpResponseMessage>> send, JsonSerializerOptions? options)
    {
        options ??= JsonSerializerOptions.Web;
        var apiResult = new ApiBusinessResult<T>();
        using var client = httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        HttpResponseMessage response;
        try
        {
            // Only HttpRequestException is caught here. A timeout surfaces as
            // TaskCanceledException and leaves this method.
            response = await send(client);
        }
        catch (HttpRequestException ex)
        {
            apiResult.AddError(HttpStatusCode.ServiceUnavailable, ex.Message, ((int)HttpStatusCode.ServiceUnavailable).ToString(System.Globalization.CultureInfo.InvariantCulture));
            return apiResult;
        }

        using (response)
        {
            var content = await response.Content.ReadAsStringAsync();
            if (!string.IsNullOrWhiteSpace(content))
            {
                try
                {
                    using var document = JsonDocument.Parse(content);
                    var root = document.RootElement;
                    // A body counts as an envelope when it is an object with a result or errors
                    // property, matched ignoring case. For example {"Result":5} is an envelope,
                    // while {"id":1} is deserialised whole as T.
                    if (root.ValueKind == JsonValueKind.Object && (Has(root, "result") || Has(root, "errors")))
                    {
                        if (TryGet(root, "result", out var result))
                            apiResult.Result = result.Deserialize<T>(options);
                        foreach (var error in Violations(root, "errors", options))
                            apiResult.AddError(response.IsSuccessStatusCode ? HttpStatusCode.InternalServerError : response.StatusCode, error.Message, error.Code);
                        foreach (var warning in Violations(root, "warnings", options))
                            apiResult.AddWarning(warning.Message, warning.Code);
                        if (TryGet(root, "metadata", out var metadata) && metadata.ValueKind == JsonValueKind.Object
                            && TryGet(metadata, "limit", out var limit) && TryGet(metadata, "page", out var page) && TryGet(metadata, "total", out var total))
                            apiResult.AddPaginationMetadata(limit.GetInt32(), page.GetInt32(), total.GetInt32());
                    }
                    else if (response.IsSuccessStatusCode)
                    {
                        apiResult.Result = root.Deserialize<T>(options);
                    }
                }
                catch (JsonException ex)
                {
                    // This catches malformed text, and also a body or result whose shape does not
                    // fit T, since Deserialize throws JsonException too.
                    apiResult.AddError(HttpStatusCode.InternalServerError, $"The answer could not be read: {ex.Message}", "INVALID_RESPONSE");
                }
            }

            // The status is added as an error only while the result still reports success. A 404
            // with an empty body gives one error coded "404", while a 404 whose envelope lists
            // errors keeps just those.
            if (!response.IsSuccessStatusCode && apiResult.IsSuccess)
                apiResult.AddError(response.StatusCode, response.ReasonPhrase ?? response.StatusCode.ToString(), ((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        return apiResult;
    }

    private static bool Has(JsonElement element, string name) => TryGet(element, name, out _);

    /// <summary>
    /// Scans the properties in order and returns the first whose name matches ignoring case. The
    /// element must be a JSON object.
    /// </summary>
    private static bool TryGet(JsonElement element, string name, out JsonElement value)
    {
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }
        value = default;
        return false;
    }

    /// <summary>
    /// A missing or non-array member gives no violations. A code is taken as its string or, for
    /// other kinds, its raw JSON (42 gives "42"), and ToList reads every item while the document is
    /// still open.
    /// </summary>
    private static IEnumerable<ApiBusinessViolation> Violations(JsonElement root, string name, JsonSerializerOptions options)
        => TryGet(root, name, out var items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray().Select(item => new ApiBusinessViolation
            {
                Code = TryGet(item, "code", out var code) ? (code.ValueKind == JsonValueKind.String ? code.GetString() ?? "" : code.GetRawText()) : "",
                Message = TryGet(item, "message", out var message) ? message.GetString() ?? "" : ""
            }).ToList()
            : [];
}
