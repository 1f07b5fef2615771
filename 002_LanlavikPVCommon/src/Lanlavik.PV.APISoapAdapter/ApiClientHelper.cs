using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>JSON calls of the internal APIs through an HttpClient, with the addresses and authentication of a side.</summary>
    public class ApiClientHelper
    {
        private readonly IHttpRequestHelper _httpRequestHelper;
        private readonly HttpClient _httpClient;

        public ApiClientHelper(IHttpRequestHelper httpRequestHelper, HttpClient httpClient)
        {
            _httpRequestHelper = httpRequestHelper ?? throw new ArgumentNullException(nameof(httpRequestHelper));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>GET {api}/{relativePath}: the answer read as T, or the error the API gave (the message of its first
        /// error, else the status) with a default T; with <paramref name="notFoundAsNone"/>, a 404 is a default T and no error.</summary>
        public async Task<(T value, string error)> GetAsync<T>(string apiUrlKey, string relativePath, bool notFoundAsNone = false)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_httpRequestHelper.GetApiUrl(apiUrlKey), relativePath));
            _httpRequestHelper.Authorize(request);
            using HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            if (notFoundAsNone && response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return (default, null);
            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return (string.IsNullOrEmpty(content) ? default : JsonConvert.DeserializeObject<T>(content), null);

            return (default, ReadError(content, response));
        }

        /// <summary>POST or DELETE {api}/{relativePath} (with <paramref name="body"/> as JSON when given): whether the API
        /// accepted it, or the error it gave.</summary>
        public async Task<(bool success, string error)> SendAsync(HttpMethod method, string apiUrlKey, string relativePath, object body = null)
        {
            using var request = new HttpRequestMessage(method, new Uri(_httpRequestHelper.GetApiUrl(apiUrlKey), relativePath));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
            _httpRequestHelper.Authorize(request);
            using HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return (true, null);
            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (false, ReadError(content, response));
        }

        /// <summary>The message of the API's first error, else the status.</summary>
        private static string ReadError(string content, HttpResponseMessage response)
        {
            string error = null;
            try
            {
                error = (string)JObject.Parse(content).SelectToken("errors[0].message");
            }
            catch (JsonException)
            {
            }
            return error ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
        }
    }
}
