/*
 * Uploads and downloads documents on an external document platform whose base address depends on
 * the environment. Before a platform call, SaveFileAsync and GetFileAsync fetch a platform token
 * from a separate API using AccessToken and ClientId, and SaveFileAsync also fetches a grouping
 * Guid for the account. Both values are cached in public properties. Setting ClientId, UserLogin
 * or AccessToken to a new value clears both, so the next call fetches them again. Downloads read
 * the document metadata first, then pull the file bytes from the URL that metadata returns.
 */
namespace Lanlavik.PV.Common
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Lanlavik.PV.Common.PVEnvironment.Helper;
    using Lanlavik.Progiciel.Data.Documents.Entities;
    using Newtonsoft.Json;

    public sealed class PfdClient : IDisposable
    {
        /// <summary>
        /// Created in the constructor and shared by every request of this instance. Dispose sets it
        /// to null.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Base address of the token and account API, resolved on first use by GetPfdTokenAsync or
        /// GetAccount and reused afterwards. Paths are appended to it directly, with no separator
        /// added.
        /// </summary>
        private Uri _uriAuth;
        private string _clientId;
        private string _userLogin;
        private string _accessToken;
        private const string _urlBaseTest = "https://api-qa.docs-platform.example";
        private const string _urlBaseProd = "https://api.docs-platform.example";
        private const string _urlBasePreProd = "https://api-preprod.docs-platform.example";
        /// <summary>
        /// Fixed at construction: production is checked first, then pre-production, and any other
        /// environment falls back to the test address.
        /// </summary>
        private readonly Uri _urlBasePfd;
        private bool _disposed;

        public PfdClient()
        {
            _httpClient = new HttpClient();
            // This limit applies to every request, including the file download in
            // GetAttachmenAsync.
            _httpClient.Timeout = TimeSpan.FromSeconds(60);
            if (EnvironmentHelper.IsProdEnvironment)
            {
                _urlBasePfd = new Uri(_urlBaseProd);
            }
            else if (EnvironmentHelper.IsPreProdEnvironment)
            {
                _urlBasePfd = new Uri(_urlBasePreProd);
            }
            else
            {
                _urlBasePfd = new Uri(_urlBaseTest);
            }
        }

        /// <summary>
        /// Runs with disposing false, so it only drops the reference and marks the instance
        /// disposed without disposing the HttpClient.
        /// </summary>
        ~PfdClient() => Dispose(false);

        /// <summary>
        /// Cached platform token. When it is null or empty, the next SaveFileAsync or GetFileAsync
        /// fetches a new one.
        /// </summary>
        public string PfdToken { get; set; }

        public string ClientId
        {
            get => _clientId;
            set
            {
                // Assigning the same value returns early, so the cached token and grouping survive
                // a repeated assignment.
                if (_clientId == value)
                {
                    return;
                }

                _clientId = value;
                PfdToken = null;
                GroupingId = null;
            }
        }

        /// <summary>
        /// Grouping of the ClientId's account. Only SaveFileAsync fills it when empty; GetFileAsync
        /// never reads it.
        /// </summary>
        public Guid? GroupingId { get; set; }

        public string UserLogin
        {
            get => _userLogin;
            set
            {
                if (_userLogin == value)
                {
                    return;
                }

                _userLogin = value;
                PfdToken = null;
                GroupingId = null;
            }
        }

        public string AccessToken
        {
            get => _accessToken;
            set
            {
                if (_accessToken == value)
                {
                    return;
                }

                _accessToken = value;
                PfdToken = null;
                GroupingId = null;
            }
        }

        private void Dispose(bool disposing)
        {
            // A second call, whether from Dispose or the finalizer, does nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _httpClient.Dispose();
            }

            _httpClient = null;
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Asks the token API for a platform token, authorised with the caller's AccessToken, for
        /// the current ClientId.
        /// </summary>
        private async Task<string> GetPfdTokenAsync()
        {
            _uriAuth ??= ApiClientHelper.GetBaseUrl();

            using var request = new HttpRequestMessage(
                HttpMethod.Post,
                new Uri($"{_uriAuth}{"mobility/v1/documents/token/generate/"}{ClientId}", UriKind.Absolute));
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Bearer",
                AccessToken);

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            // The body is read before the status check, so on a failure status
            // EnsureSuccessStatusCode throws and the body is discarded.
            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            // The body is a JSON string literal, e.g. "\"abc\"" yields abc.
            return JsonConvert.DeserializeObject<string>(responseBody);
        }

        public async Task<string> SaveFileAsync(
            PfdData data,
            Stream stream)
        {
            if (string.IsNullOrEmpty(PfdToken))
            {
                PfdToken = await GetPfdTokenAsync().ConfigureAwait(false);
            }

            // The account lookup happens only for uploads and only once per grouping reset.
            if (!GroupingId.HasValue)
            {
                var accountId = await GetAccount().ConfigureAwait(false);
                GroupingId = accountId;
            }

            var uriBuilder = new UriBuilder(_urlBasePfd);
            string[] paths = ["is-pfd", "api", "documents", "v1", "client", ClientId, "grouping", GroupingId.ToString(), "document"];
            // Each segment has leading and trailing slashes trimmed before joining, e.g. ClientId
            // "/42/" gives is-pfd/api/documents/v1/client/42/grouping/<guid>/document.
            uriBuilder.Path = string.Join("/", paths.Select(s => s.Trim('/')));

            var dataToSend = new AddDocumentMetadata()
            {
                DisplayName = data.DisplayName,
                TechnicalName = data.TechnicalName,
                Extension = data.Extension,
                MimeType = data.MimeType,
                SizeInBytes = (ulong)data.SizeInByte,
            };

            // The metadata part is the JSON of dataToSend, built from the caller's PfdData.
            using var metadataContent = new StringContent(JsonConvert.SerializeObject(dataToSend));
            // The stream is read from its current position when the request is sent. It is
            // disposed together with streamContent when the method returns.
            using var streamContent = new StreamContent(stream);
            // Parse throws if MimeType is not a valid media type, before any request is sent.
            streamContent.Headers.ContentType = MediaTypeHeaderValue.Parse(dataToSend.MimeType);
            // Two form fields: "metadata" carries the JSON, and "file" carries the bytes with
            // TechnicalName as the file name.
            using var multipartContent = new MultipartFormDataContent
            {
                { metadataContent, "metadata" },
                { streamContent, "file", dataToSend.TechnicalName },
            };

            using var request = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri)
            {
                Content = multipartContent,
            };
            // Platform calls use the cached platform token, not AccessToken.
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Bearer",
                PfdToken);

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // The response body is returned as raw text without parsing.
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public async Task<Tuple<PfdData, Stream>> GetFileAsync(
            string plateformId)
        {
            if (string.IsNullOrEmpty(PfdToken))
            {
                PfdToken = await GetPfdTokenAsync().ConfigureAwait(false);
            }

            var uriBuilder = new UriBuilder(_urlBasePfd);
            // Documents are addressed by client and platform reference, with the same segment
            // trimming as in SaveFileAsync.
            string[] paths = ["is-pfd", "api", "documents", "v1", "client", ClientId, "reference", plateformId];
            uriBuilder.Path = string.Join("/", paths.Select(s => s.Trim('/')));

            using var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);

            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Bearer",
                PfdToken);

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var getResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            var jsonSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            };
            // With NullValueHandling.Ignore, JSON nulls leave properties at their defaults, e.g. a
            // null sizeInBytes stays 0 instead of failing deserialization.
            var result = JsonConvert.DeserializeObject<PfdGetResponse>(getResponse, jsonSettings);

            var data = new PfdData()
            {
                DisplayName = result.DisplayName,
                TechnicalName = result.TechnicalName,
                Extension = result.Extension,
                MimeType = result.MimeType,
                SizeInByte = result.SizeInBytes,
            };

            // The file is fetched from the URL in the metadata, through a second request that
            // carries no Authorization header.
            var fileContent = await GetAttachmenAsync(result.Url).ConfigureAwait(false);
            return new Tuple<PfdData, Stream>(data, fileContent);
        }

        private async Task<Guid> GetAccount()
        {
            _uriAuth ??= ApiClientHelper.GetBaseUrl();

            using var request = new HttpRequestMessage(
                HttpMethod.Get,
                new Uri($"{_uriAuth}{"mobility/v1/documents/account/"}{ClientId}", UriKind.Absolute));
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Bearer",
                AccessToken);

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The Guid constructor throws FormatException if the returned string is not a Guid.
            return new Guid(JsonConvert.DeserializeObject<string>(responseBody));
        }

        private async Task<Stream> GetAttachmenAsync(string url)
        {
            // The whole file is buffered in memory, so the returned stream stays valid after the
            // response is disposed. The caller owns it.
            var ms = new MemoryStream();
            using (var response = await _httpClient.GetAsync(url).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                stream.CopyTo(ms);
                // Rewinding lets the caller read the buffered file from its first byte.
                ms.Position = 0;
                return ms;
            }
        }

        /// <summary>
        /// Shape of the metadata JSON returned by the platform. Only the name, extension, MIME type
        /// and size fields are copied into PfdData, and Url drives the download.
        /// </summary>
        private class PfdGetResponse
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("createdOn")]
            public DateTime CreatedOn { get; set; }

            [JsonProperty("expiredOn")]
            public DateTime ExpiredOn { get; set; }

            [JsonProperty("updatedOn")]
            public DateTime UpdatedOn { get; set; }

            [JsonProperty("displayName")]
            public string DisplayName { get; set; }

            [JsonProperty("technicalName")]
            public string TechnicalName { get; set; }

            [JsonProperty("extension")]
            public string Extension { get; set; }

            [JsonProperty("sizeInBytes")]
            public long SizeInBytes { get; set; }

            [JsonProperty("mimeType")]
            public string MimeType { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("isExternal")]
            public bool IsExternal { get; set; }
        }
    }
}
