using System.Net.Http.Json;
using System.Text.Json;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Infrastructure.HttpResponses
{
    /// <summary>
    /// Calls whose answer is read as a result: the JSON body on success, the errors it carries
    /// otherwise (see <see cref="HttpResponseExtensions.HandleHttpResponse{T}"/>).
    /// </summary>
    public static class HttpClientResultExtensions
    {
        public static async Task<Result<T>> GetJsonWithResultOrErrorsAsync<T>(this HttpClient httpClient, string url, CancellationToken cancellationToken = default)
        {
            using HttpResponseMessage response = await httpClient.GetAsync(url, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return await HttpResponseExtensions.GetErrorMessageFromResponse(response);

            // Read as HandleHttpResponse reads, case-insensitively, but for value types too.
            T? value = await response.Content.ReadFromJsonAsync<T>(JsonSerializerOptions.Web, cancellationToken);
            return value is null ? Error.NullValue : Result.Success(value);
        }
    }
}
