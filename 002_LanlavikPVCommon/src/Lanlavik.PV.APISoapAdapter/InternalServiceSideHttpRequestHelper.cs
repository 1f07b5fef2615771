using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>Calls of the internal APIs made by the server's services: the addresses come from the service's settings
    /// (the keys under "Urls", filled by the service start), the bearer token is the one of the call being served.</summary>
    public class InternalServiceSideHttpRequestHelper : IHttpRequestHelper
    {
        private static readonly AsyncLocal<string> _currentAccessToken = new AsyncLocal<string>();

        /// <summary>API addresses by settings key under "Urls" (for example "ACL:AuthenticatedUser").</summary>
        public static IDictionary<string, string> ApiUrls { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The bearer token of the call being served; the host sets it for each call.</summary>
        public static string CurrentAccessToken
        {
            get => _currentAccessToken.Value;
            set => _currentAccessToken.Value = value;
        }

        public Uri GetApiUrl(string apiUrlKey)
        {
            if (!ApiUrls.TryGetValue(apiUrlKey, out string url) || string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException($"The setting Urls:{apiUrlKey} is not set.");
            return new Uri(url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/");
        }

        public void Authorize(HttpRequestMessage request)
        {
            if (!string.IsNullOrEmpty(CurrentAccessToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CurrentAccessToken);
        }
    }
}
